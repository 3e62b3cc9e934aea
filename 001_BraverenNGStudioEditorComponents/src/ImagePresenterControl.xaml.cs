using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Shows the image presenter's display image where the model places it, and in split view the
    /// before image over its left half.
    /// </summary>
    public partial class ImagePresenterControl : UserControl
    {
        public ImagePresenterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The canvas is what the model's pan-and-zoom fits the image into.
        /// </summary>
        private void ImageCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ImagePresenterModel lModel = ViewModelContext.DataContext as ImagePresenterModel;
            if (lModel != null && lModel.PnZ != null)
                lModel.PnZ.CanvasSize = e.NewSize;
        }

        private void SplitImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SplitImage.Clip = new RectangleGeometry(new Rect(0, 0, e.NewSize.Width / 2, e.NewSize.Height));
        }
    }
}
