/*
 * Link target choice; None is -1, so Group is 0 and Shape is 1.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum LinkAssetMode
    {
        None = -1,
        Group,
        Shape,
    }
}
