/*
 * Describes a storyline selection to set: a start index, an optional end index, the index to focus
 * and a selection type. All are fixed at construction, except that derived classes may change
 * FocusedIndex.
 */
using System;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionStorylineSelectionSetParameter : EditActionParameterBase
    {
        private UInt32 _storylineStartIndex;
        /// <summary>
        /// Stays null unless the four-argument constructor is used.
        /// </summary>
        private UInt32? _storylineEndIndex;
        private UInt32 _focusedIndex;
        private SelectionType _selectionType;

        public UInt32 StorylineStartIndex
        {
            get { return _storylineStartIndex; }
        }

        public UInt32? StorylineEndIndex
        {
            get { return _storylineEndIndex; }
        }

        //Setting for the SelectedIndexFocus property on a SelectionModel
        public UInt32 FocusedIndex
        {
            get { return _focusedIndex; }
            protected set { _focusedIndex = value; }
        }

        public SelectionType SelectionType
        {
            get { return _selectionType; }
        }

        /// <summary>
        /// Leaves every field at its default (zeros, a null end index, the default SelectionType)
        /// for derived classes to fill, and FocusedIndex is the only value with a setter they can
        /// reach.
        /// </summary>
        protected EditActionStorylineSelectionSetParameter()
        {
        }

        public EditActionStorylineSelectionSetParameter(UInt32 storylineStartIndex, UInt32 focusedIndex, SelectionType selectionType)
        {
            _storylineStartIndex = storylineStartIndex;
            _focusedIndex = focusedIndex;
            _selectionType = selectionType;
        }

        /// <summary>
        /// Runs the three-argument constructor first, then sets the end index.
        /// </summary>
        public EditActionStorylineSelectionSetParameter(UInt32 storylineStartIndex, UInt32 storylineEndIndex, UInt32 focusedIndex, SelectionType selectionType)
            : this(storylineStartIndex, focusedIndex, selectionType)
        {
            _storylineEndIndex = storylineEndIndex;
        }
    }
}
