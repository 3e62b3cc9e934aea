/*
 * Pairs a clip index with a search clip index for a reuse request; the setters are protected, so
 * only this class and its subclasses assign them.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ReuseRequest : IReuseRequest
    {
        #region IReuseRequest
        public UInt32 ClipIndex
        {
            get;
            protected set;
        }

        public UInt32 SearchClipIndex
        {
            get;
            protected set;
        }
        #endregion

        public ReuseRequest(UInt32 clipIndex, UInt32 searchClipIndex)
        {
            ClipIndex = clipIndex;
            SearchClipIndex = searchClipIndex;
        }

        /// <summary>
        /// For clip 3 and search index 7 this yields "Index: 3, SearchIndex: 7".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Index: {0}, SearchIndex: {1}", ClipIndex, SearchClipIndex);
        }
    }
}
