/*
 * Routed event arguments that name a transition by track index, clip index and transition type;
 * the constructor stores all three and each stays publicly writable.
 */
using System.Windows;

using Braveren.PinnacleServices.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MorphingTransitionEditArgs : RoutedEventArgs
    {
        /// <summary>
        /// The indexes are unsigned and are not checked against any sequence here.
        /// </summary>
        public MorphingTransitionEditArgs(uint trackIndex, uint clipIndex, TransitionType transitionType)
        {
            this.trackIndex = trackIndex;
            this.clipIndex = clipIndex;
            this.transitionType = transitionType;
        }

        public uint trackIndex
        {
            get;
            set;
        }

        public uint clipIndex
        {
            get;
            set;
        }

        public TransitionType transitionType
        {
            get;
            set;
        }
    }
}
