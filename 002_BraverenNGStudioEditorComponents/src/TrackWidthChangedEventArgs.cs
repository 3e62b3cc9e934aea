using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Raised by the timeline when the width of its track headers or of its track area changes.
    /// </summary>
    public class TrackWidthChangedEventArgs : RoutedEventArgs
    {
        public TrackWidthChangedEventArgs(RoutedEvent routedEvent, double width)
            : base(routedEvent)
        {
            Width = width;
        }

        public double Width { get; private set; }
    }

    public delegate void TrackWidthChangedEventHandler(object sender, TrackWidthChangedEventArgs e);
}
