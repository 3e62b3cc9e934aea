/*
 * Records where a drag over the storyline would drop, as a clip index plus two flags, and compares
 * such records field by field so that two separately created Invalid values are equal.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class StorylineDropZoneInfo : IEquatable<StorylineDropZoneInfo>
    {
        public uint StorylineClipIndex;
        public bool IsOverClip = false;
        public bool IsTryToReplace = false;

        /// <summary>
        /// other must not be null, since its fields are read directly.
        /// </summary>
        public bool Equals(StorylineDropZoneInfo other)
        {
            return (StorylineClipIndex == other.StorylineClipIndex) && (IsOverClip == other.IsOverClip) && (IsTryToReplace == other.IsTryToReplace);
        }

        public static StorylineDropZoneInfo Invalid
        {
            get
            {
                // uint.MaxValue marks no clip; both flags keep their false defaults.
                return new StorylineDropZoneInfo() { StorylineClipIndex=uint.MaxValue};
            }
        }
    }
}
