namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Where a mask shape (or the shape group) stands: its offset, its scale and its rotation in
    /// degrees, as MaskDrawingCanvas reads them from the selected graph.
    /// </summary>
    public class MaskShapeProperty
    {
        public MaskShapeProperty(double offsetX, double offsetY, double scaleX, double scaleY, double rotateDegree)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            ScaleX = scaleX;
            ScaleY = scaleY;
            RotateDegree = rotateDegree;
        }

        public double OffsetX { get; private set; }
        public double OffsetY { get; private set; }
        public double ScaleX { get; private set; }
        public double ScaleY { get; private set; }
        public double RotateDegree { get; private set; }
    }
}
