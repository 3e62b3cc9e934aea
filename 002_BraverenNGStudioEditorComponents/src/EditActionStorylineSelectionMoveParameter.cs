/*
 * Carries the target storyline index for moving the current selection, plus a flag asking for a
 * copy instead of a move; both are set only through the constructors.
 */
using System;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionStorylineSelectionMoveParameter : EditActionParameterBase
    {
        private UInt32 _destinationStorylineIndex;
        private bool _copy;

        public UInt32 DestinationStorylineIndex
        {
            get { return _destinationStorylineIndex; }
        }

        public bool Copy
        {
            get { return _copy; }
        }

        /// <summary>
        /// With this overload Copy keeps its default, false.
        /// </summary>
        public EditActionStorylineSelectionMoveParameter(UInt32 destinationStorylineIndex)
        {
            _destinationStorylineIndex = destinationStorylineIndex;
        }

        /// <summary>
        /// Chains to the one-argument constructor for the index, then sets the flag.
        /// </summary>
        public EditActionStorylineSelectionMoveParameter(UInt32 destinationStorylineIndex, bool copy)
            : this(destinationStorylineIndex)
        {
            _copy = copy;
        }
    }
}
