/*
 * Forwards the mask preview control's button clicks and resize events to its DataContext view
 * model. Each handler casts DataContext on every call and silently does nothing when the cast
 * fails, and the mask handlers also skip when MaskModel is null. Floating only needs the
 * IFloatView interface, while all other handlers require a MaskPreviewView.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for MaskPreviewControl.xaml
    /// </summary>
    public partial class MaskPreviewControl : UserControl
    {
        public MaskPreviewControl()
        {
            InitializeComponent();
        }
        private void OnFloatButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Casting to the interface lets any floatable view model be floated, not only a
            // MaskPreviewView.
            IFloatView floatViewModel = this.DataContext as IFloatView;
            if (floatViewModel != null)
                floatViewModel.IsFloat = true;
        }

        private void OnContentGridSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            MaskPreviewView maskPreviewView = this.DataContext as MaskPreviewView;
            if (maskPreviewView != null)
            {
                // Lets the view model recompute the preview size after each size change of the
                // element that raised this event.
                maskPreviewView.RefreshPreviewSize();
            }
        }

        private void OnGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            MaskPreviewView viewModel = this.DataContext as MaskPreviewView;
            if (viewModel != null)
            {
                viewModel.SetTabPanelHeightFromTabControl();
            }
        }

        private void MagicWandInvert_Click(object sender, RoutedEventArgs e)
        {
            MaskPreviewView viewModel = this.DataContext as MaskPreviewView;
            if (viewModel != null && viewModel.MaskModel!=null)
            {
                // Flips the current flag, so a second click restores the previous setting.
                viewModel.MaskModel.IsMagicWandInvertMask = !viewModel.MaskModel.IsMagicWandInvertMask;
            }
        }

        private void BrushInvert_Click(object sender, RoutedEventArgs e)
        {
            MaskPreviewView viewModel = this.DataContext as MaskPreviewView;
            if (viewModel != null && viewModel.MaskModel != null)
            {
                viewModel.MaskModel.IsBrushInvertMask = !viewModel.MaskModel.IsBrushInvertMask;
            }
        }


        private void DrawDoneClick(object sender, RoutedEventArgs e)
        {
            MaskPreviewView viewModel = this.DataContext as MaskPreviewView;
            if (viewModel != null && viewModel.MaskModel != null)
            {
                // Finishing the drawing is left to the mask model; the view model itself only
                // supplies it.
                viewModel.MaskModel.MaskDrawDone();
            }
        }
    }
}
