using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A picture-in-picture frame on the preview: its size and centre, and the size of the whole
    /// picture it was taken from (the 100 percent size).
    /// </summary>
    public class PipRectParam
    {
        public double Width;
        public double Height;
        public double OrigionWidth;
        public double OrigionHeight;
        public Point CenterPoint;

        public PipRectParam()
        {
        }

        public PipRectParam(PipRectParam other)
        {
            Width = other.Width;
            Height = other.Height;
            OrigionWidth = other.OrigionWidth;
            OrigionHeight = other.OrigionHeight;
            CenterPoint = other.CenterPoint;
        }
    }
}
