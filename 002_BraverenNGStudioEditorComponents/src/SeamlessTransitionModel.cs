using System;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The seamless transition's two areas, the outgoing clip's ("Src") and the incoming clip's
    /// ("Dst"): each a centre (X, Y) and a size, in percent of the preview. The SeamlessThumbs of
    /// SeamlessTransitionControl move them by dragging and size them with the mouse wheel; a
    /// thumb's Tag names its area.
    /// </summary>
    public class SeamlessTransitionModel : Model
    {
        /// <summary>An area keeps at least this size, so its thumb can still be grabbed.</summary>
        private const double MinSize = 5;
        private const double MaxSize = 100;

        private bool _changing;
        private double _srcX = 50;
        private double _srcY = 50;
        private double _srcSize = 50;
        private double _dstX = 50;
        private double _dstY = 50;
        private double _dstSize = 50;

        /// <summary>True while a thumb is being dragged.</summary>
        public bool Changing
        {
            get { return _changing; }
            set
            {
                if (_changing != value)
                {
                    _changing = value;
                    OnPropertyChanged("Changing");
                }
            }
        }

        public double SrcX { get { return _srcX; } }
        public double SrcY { get { return _srcY; } }
        public double SrcSize { get { return _srcSize; } }
        public double DstX { get { return _dstX; } }
        public double DstY { get { return _dstY; } }
        public double DstSize { get { return _dstSize; } }

        /// <summary>
        /// Moves the centre of the named area; it stays on the preview (0 to 100). The thumb calls
        /// this on each drag step with isDragging true and once more at the end with false.
        /// </summary>
        public void SetPosition(string tag, double x, double y, bool isDragging)
        {
            x = Math.Max(0, Math.Min(100, x));
            y = Math.Max(0, Math.Min(100, y));

            if (tag == "Src")
            {
                Set(ref _srcX, x, "SrcX");
                Set(ref _srcY, y, "SrcY");
            }
            else if (tag == "Dst")
            {
                Set(ref _dstX, x, "DstX");
                Set(ref _dstY, y, "DstY");
            }
        }

        /// <summary>Grows (or with a negative step shrinks) the named area, within MinSize and 100.</summary>
        public void SetSize(string tag, double step)
        {
            if (tag == "Src")
                Set(ref _srcSize, Math.Max(MinSize, Math.Min(MaxSize, _srcSize + step)), "SrcSize");
            else if (tag == "Dst")
                Set(ref _dstSize, Math.Max(MinSize, Math.Min(MaxSize, _dstSize + step)), "DstSize");
        }

        private void Set(ref double field, double value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }
}
