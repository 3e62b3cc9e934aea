/*
 * Supplies ViewKeyframeControl instances for the view id "KeyframesView" and claims no match for
 * any other view id.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class ViewKeyframeControlFactory : IClipControlFactory
    {
        // IClipControlFactory Members

        public MvRanking GetRanking(string viewId)
        {
            // The comparison is exact and case-sensitive, so any other id, including null, ranks
            // None.
            if (viewId == "KeyframesView")
            {
                return MvRanking.Perfect;
            }
            return MvRanking.None;
        }

        public bool IsControlMatchViewId(object control, string viewId)
        {
            if (control is ViewKeyframeControl && viewId == "KeyframesView")
            {
                return true;
            }
            return false;
        }

        public ITimelineClipControl Create() { return new ViewKeyframeControl(); }
    }
}
