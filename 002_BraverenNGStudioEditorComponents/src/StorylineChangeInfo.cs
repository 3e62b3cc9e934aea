/*
 * Collects what changed on a storyline: a track-changed flag, lists of added and removed indexes,
 * and a list of index pairs.
 */
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class StorylineChangeInfo
    {
        public bool IsTrackChanged
        {
            get;
            set;
        }

        public IList<uint> AddedIndexes
        {
            get;
            private set;
        }

        public IList<uint> RemovedIndexes
        {
            get;
            private set;
        }

        public IList<KeyValuePair<uint, uint>> IndexChanges
        {
            get;
            private set;
        }

        /// <summary>
        /// All three lists start empty and cannot be replaced from outside, so callers add to them
        /// in place and never see null.
        /// </summary>
        public StorylineChangeInfo()
        {
            IsTrackChanged = false;
            AddedIndexes = new List<uint>();
            RemovedIndexes = new List<uint>();
            IndexChanges = new List<KeyValuePair<uint, uint>>();
        }
    }
}
