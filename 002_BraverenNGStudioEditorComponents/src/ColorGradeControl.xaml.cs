using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The control of the colour-grading preview (its DataContext is the ColorGradeView): the
    /// graded frame, the tooltip shown instead of it outside the clip, and the play button. While
    /// the white balance or an HSL colour is picked, the frame is outlined and takes a cross
    /// cursor; a click on it ends the pick.
    /// </summary>
    public partial class ColorGradeControl : UserControl
    {
        public ColorGradeControl()
        {
            InitializeComponent();
        }

        public void WhiteBalanceSelector()
        {
            SetPicking(true);
        }

        public void HSLColorSelector()
        {
            SetPicking(true);
        }

        /// <summary>Ends a pick: no outline, the usual cursor.</summary>
        public void ResetBorder()
        {
            SetPicking(false);
        }

        private void SetPicking(bool picking)
        {
            previewBorder.BorderThickness = new Thickness(picking ? 2 : 0);
            previewBorder.Cursor = picking ? Cursors.Cross : null;
        }

        private void previewBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ColorGradeView view = DataContext as ColorGradeView;
            if (view == null || !view.IsColorSelect)
                return;

            view.IsColorBasicWhiteBalance = false;
            view.IsHSLAdjust = false;
            ResetBorder();
            e.Handled = true;
        }
    }
}
