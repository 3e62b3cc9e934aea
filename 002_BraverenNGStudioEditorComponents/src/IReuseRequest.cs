/*
 * A request carrying a clip index and a search clip index, both read-only.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IReuseRequest
    {
        uint ClipIndex
        {
            get;
        }
        uint SearchClipIndex
        {
            get;
        }
    }
}
