using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The control of the media editor's preview (its DataContext is the TimelineEditorPreviewView):
    /// the player inlay with the picture-in-picture frames and the properties effect's pivot over
    /// it, the transport ruler and the transport. A double click reports the point on the picture,
    /// the pivot is dragged onto a new place (simulated while moving, committed on release).
    /// </summary>
    public partial class TimelineEditorPreviewControl : UserControl
    {
        public TimelineEditorPreviewControl()
        {
            InitializeComponent();
        }

        private TimelineEditorPreviewView View
        {
            get { return DataContext as TimelineEditorPreviewView; }
        }

        /// <summary>The picture-in-picture canvas calls this with a null sender for its double clicks.</summary>
        public void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (View != null)
            {
                View.OnPreviewDoubleClick(e.GetPosition(pipCanvas), pipCanvas.ContentRect);
            }
        }

        private void pivotCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (View != null)
            {
                View.OnPreviewLeftMouseUp(e.GetPosition(pivotCanvas), pivotCanvas.ActualWidth, pivotCanvas.ActualHeight);
            }
        }

        private void pivotPoint_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pivotPoint.CaptureMouse();
            e.Handled = true;
        }

        private void pivotPoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (pivotPoint.IsMouseCaptured && View != null)
            {
                View.SetPropertyByAction(View.GetPivotPointActions(e.GetPosition(pivotCanvas)), false);
            }
        }

        private void pivotPoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!pivotPoint.IsMouseCaptured)
                return;

            pivotPoint.ReleaseMouseCapture();
            if (View != null)
            {
                View.SetPropertyByAction(View.GetPivotPointActions(e.GetPosition(pivotCanvas)), true);
                View.RefreshPivotPoint();
            }
            e.Handled = true;
        }
    }
}
