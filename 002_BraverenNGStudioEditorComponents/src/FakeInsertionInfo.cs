/*
 * A storyline index and a size, as set on IStorylinePanel.FakeInsertions.
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal struct FakeInsertionInfo
    {
        public uint StorylineIndex;
        public Double Size;
    }
}
