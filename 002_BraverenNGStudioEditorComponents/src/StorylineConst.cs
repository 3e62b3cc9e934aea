/*
 * Holds INVALID_INDEX, set to uint.MaxValue (4294967295), the largest unsigned index.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public static class StorylineConst
    {
        public const uint INVALID_INDEX = uint.MaxValue;
    }
}
