/*
 * Reuse request for storylines, adding a storyline clip index and a gap flag.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IStorylineReuseRequest : IReuseRequest
    {
        uint StorylineClipIndex
        {
            get;
        }
        bool IsGap
        {
            get;
        }
    }
}
