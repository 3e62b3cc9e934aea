using System;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Constant timeline related clip views GUIDs.
    /// </summary>
    public static class ClipViewGuids
    {
        /// <summary>
        /// Timeline view
        /// </summary>
        public const String TIMELINEVIEW = "TimelineView";

        /// <summary>
        /// Timeline simulation view.
        /// </summary>
        public const String TIMELINESIMULATIONVIEW = "TimelineSimulationView";

        /// <summary>
        /// Storyline view.
        /// </summary>
        public const String STORYLINEVIEW = "StorylineView";

        /// <summary>
        /// Navigator view.
        /// </summary>
        public const String NAVIGATORVIEW = "NavigatorView";

        /// <summary>
        /// Key frames view.
        /// </summary>
        public const String KEYFRAMESVIEW = "KeyframesView";
    }
}
