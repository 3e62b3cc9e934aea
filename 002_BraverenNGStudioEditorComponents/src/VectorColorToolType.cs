/*
 * Vector color tools: None at zero, then Brush and Eraser.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum VectorColorToolType
    {
        None,
        Brush,
        Eraser
    }
}
