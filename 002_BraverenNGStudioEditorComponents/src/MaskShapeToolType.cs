/*
 * Mask shape tool choices; None is zero and the others count up from one in order.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum MaskShapeToolType
    {
        None,
        Rectangle,
        Circle,
        Vector,
        Brush,
        Gradient,
        Dropper,
        Text,
        Magic,
        Import,
        Eraser,
    }
}
