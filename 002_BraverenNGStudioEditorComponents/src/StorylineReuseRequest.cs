/*
 * Extends a reuse request with a storyline clip index and a gap flag, both set once in the
 * constructor.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class StorylineReuseRequest : ReuseRequest, IStorylineReuseRequest
    {
        #region IStorylineReuseRequest
        public UInt32 StorylineClipIndex
        {
            get;
            private set;
        }

        public bool IsGap
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// The two track indexes go to the base class, where they become ClipIndex and
        /// SearchClipIndex.
        /// </summary>
        public StorylineReuseRequest(UInt32 trackClipIndex, UInt32 trackSearchClipIndex, UInt32 storylineClipIndex, bool isGap) :
            base(trackClipIndex, trackSearchClipIndex)
        {
            StorylineClipIndex = storylineClipIndex;
            IsGap = isGap;
        }

        /// <summary>
        /// Extends the base text, giving for example "Index: 3, SearchIndex: 7, StorylineIndex: 2,
        /// IsGap: False".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Index: {0}, SearchIndex: {1}, StorylineIndex: {2}, IsGap: {3}",
                ClipIndex, SearchClipIndex, StorylineClipIndex, IsGap);
        }
    }
}
