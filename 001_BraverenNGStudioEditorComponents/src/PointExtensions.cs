using System.Windows;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// GeometricProcessingHelper's point measures as extensions of Point, as the pan-and-zoom
    /// frames call them.
    /// </summary>
    public static class PointExtensions
    {
        public static Point GetCenter(this Point tl, Point br)
        {
            return GeometricProcessingHelper.GetCenter(tl, br);
        }

        public static double GetGreaterD1Distance(this Point p1, Point p2)
        {
            return GeometricProcessingHelper.GetGreaterD1Distance(p1, p2);
        }
    }
}
