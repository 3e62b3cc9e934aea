/*
 * Carries the arguments for adding a filter on the storyline: an insert index and a data object,
 * both fixed at construction and exposed read-only.
 */
using System;

using System.Windows;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionStorylineAddFilterParameter : EditActionParameterBase
    {
        private UInt32 _insertStorylineIndex;
        private IDataObject _data;
        public UInt32 InsertStorylineIndex
        {
            get { return _insertStorylineIndex; }
        }

        public IDataObject Data
        {
            get { return _data; }
        }

        /// <summary>
        /// The storylineClipIndex argument becomes InsertStorylineIndex; neither value is checked.
        /// </summary>
        public EditActionStorylineAddFilterParameter(UInt32 storylineClipIndex, IDataObject data)
        {
            _insertStorylineIndex = storylineClipIndex;
            _data = data;
        }
    }
}
