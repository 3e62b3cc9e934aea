// Stand-in for the host's pan-and-zoom calculator (X_EditorComponentsUtil): fits the content
// into the canvas, centred, as the image presenter uses it.
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class PanAndZoomCalculator : INotifyPropertyChanged, Braveren.NGStudio.Api.IPanAndZoomCalculator
    {
        Size _canvasSize = Size.Empty;
        Size _originalContentSize = Size.Empty;
        Rect _contentRect = Rect.Empty;
        double _zoomFactor = 1.0;

        public event PropertyChangedEventHandler PropertyChanged;

        public ZoomModes ZoomMode { get; set; }

        public Thickness FitMargin { get; set; }

        public Size CanvasSize
        {
            get { return _canvasSize; }
            set { _canvasSize = value; Recalculate(); }
        }

        public Size OriginalContentSize
        {
            get { return _originalContentSize; }
            set
            {
                _originalContentSize = value;
                OnPropertyChanged("OriginalContentSize");
                Recalculate();
            }
        }

        public double ZoomFactor { get { return _zoomFactor; } }

        /// <summary>The content, scaled by ZoomFactor, in canvas coordinates.</summary>
        public Rect ContentRect { get { return _contentRect; } }

        /// <summary>The part of the content the canvas shows, in unscaled content coordinates.</summary>
        public Rect DisplayedContentRect
        {
            get
            {
                Rect shown = Rect.Intersect(new Rect(_canvasSize), _contentRect);
                if (shown.IsEmpty)
                    return shown;
                return new Rect((shown.X - _contentRect.X) / _zoomFactor, (shown.Y - _contentRect.Y) / _zoomFactor,
                    shown.Width / _zoomFactor, shown.Height / _zoomFactor);
            }
        }

        void Recalculate()
        {
            if (_canvasSize.IsEmpty || _originalContentSize.IsEmpty || _originalContentSize.Width == 0 || _originalContentSize.Height == 0)
            {
                _zoomFactor = 1.0;
                _contentRect = Rect.Empty;
            }
            else
            {
                _zoomFactor = Math.Min(_canvasSize.Width / _originalContentSize.Width, _canvasSize.Height / _originalContentSize.Height);
                Size scaled = new Size(_originalContentSize.Width * _zoomFactor, _originalContentSize.Height * _zoomFactor);
                _contentRect = new Rect(new Point((_canvasSize.Width - scaled.Width) / 2, (_canvasSize.Height - scaled.Height) / 2), scaled);
            }
            OnPropertyChanged("ContentRect");
        }

        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
