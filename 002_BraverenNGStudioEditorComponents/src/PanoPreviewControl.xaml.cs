    /*
     * Code-behind for a preview user control: a click on the dual-mode button sets IsDualMode on
     * the bound PanoPreviewModel, and two zoom buttons move ZoomSilder by 10 in either direction,
     * held between 30 and 165.
     */
    using System.Windows;
    using System.Windows.Controls;
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class PanoPreviewControl : UserControl
    {
        public PanoPreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>The button shows in single mode only: it switches the preview back to dual mode.</summary>
        private void DualModeButton_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast gives null when DataContext is null or of another type, and then the
            // click does nothing.
            PanoPreviewModel model = DataContext as PanoPreviewModel;
            if (model != null)
                model.IsDualMode = true;
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            double currValue = ZoomSilder.Value;
            // Steps down by 10 and stops at 30, so 35 becomes 30 rather than 25.
            currValue -= 10f;
            if (currValue < 30f)
                currValue = 30f;

            ZoomSilder.Value = currValue;
        }
        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            double currValue = ZoomSilder.Value;
            // Steps up by 10 and stops at 165, so 160 becomes 165 rather than 170.
            currValue += 10f;
            if (currValue > 165f)
                currValue = 165f;

            ZoomSilder.Value = currValue;
        }
    }
}
