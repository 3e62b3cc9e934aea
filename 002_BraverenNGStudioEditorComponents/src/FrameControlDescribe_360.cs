/*
 * Holds a radius, an eye count and a center-point array preallocated with two entries.
 */
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class FrameControlDescribe_360
    {
        public double Radius;
        public Point[] CenterPoint = new Point[2];
        public int EyeCount;

    }
}
