/*
 * Code-behind for a WPF control with two thumbs, srcThumb and dstThumb, on a canvas. Loading or
 * resizing the canvas calls ResetPlace on both thumbs. RefreshUnDragArea covers the overlap of the
 * two thumbs' canvas rectangles with unDragArea, or hides it when they don't overlap. The other
 * handlers act only when the DataContext has the expected type: the float button sets IsFloat on
 * an IFloatView, and a grid resize copies the enclosing tab strip's header height into a
 * SeamlessTransitionView.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Seamless图形化界面
    /// </summary>
    public partial class SeamlessTransitionControl : UserControl
    {
        public SeamlessTransitionControl()
        {
            InitializeComponent();
        }

        private void OnFloatButtonClick(object sender, RoutedEventArgs e)
        {
            var floatview = this.DataContext as IFloatView;
            if (floatview != null)
            {
                floatview.IsFloat = true;
            }
        }
        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.srcThumb.ResetPlace();
            this.dstThumb.ResetPlace();
        }
        private void canvas_Loaded(object sender, RoutedEventArgs e)
        {
            this.srcThumb.ResetPlace();
            this.dstThumb.ResetPlace();
        }
        private void GridSizeChanged(object sender, SizeChangedEventArgs e)
        {

            SeamlessTransitionView stv = this.DataContext as SeamlessTransitionView;
            if (stv != null)
            {
                // Walks up the visual tree to the hosting TabControl, then looks up its template
                // part named HeaderPanel; if any lookup fails, TabPanelHeight is left unchanged.
                TabControl tabControl = VisualTree.FindParent<TabControl>(this);
                if (tabControl != null)
                {
                    TabPanel tabPanel = tabControl.Template.FindName("HeaderPanel", tabControl) as TabPanel;
                    if (tabPanel != null)
                        stv.TabPanelHeight = tabPanel.ActualHeight;
                }
            }
        }
        public void RefreshUnDragArea()
        {
            //这里算出来的是与canvas的逻辑坐标，如果左边留出来的空白是15，那么逻辑坐标是0开始的。
            Rect rct_src = new Rect(Canvas.GetLeft(srcThumb), Canvas.GetTop(srcThumb), Canvas.GetRight(srcThumb) - Canvas.GetLeft(srcThumb), Canvas.GetBottom(srcThumb) - Canvas.GetTop(srcThumb));
            Rect rct_dst = new Rect(Canvas.GetLeft(dstThumb), Canvas.GetTop(dstThumb), Canvas.GetRight(dstThumb) - Canvas.GetLeft(dstThumb), Canvas.GetBottom(dstThumb) - Canvas.GetTop(dstThumb));

            // Intersect replaces rct_src with Rect.Empty when the thumbs don't overlap; for
            // example, src edges left 0, top 0, right 100, bottom 50 and dst edges 60, 10, 160, 60
            // give left 60, top 10, width 40, height 40.
            rct_src.Intersect(rct_dst);
            if (rct_src.IsEmpty)
            {
                this.unDragArea.Visibility = Visibility.Hidden;
            }
            else
            {
                this.unDragArea.Visibility = Visibility.Visible;
                this.unDragArea.Width = rct_src.Width;
                this.unDragArea.Height = rct_src.Height;
                Canvas.SetLeft(this.unDragArea, rct_src.Left);
                Canvas.SetTop(this.unDragArea, rct_src.Top);
                Canvas.SetRight(this.unDragArea, rct_src.Right);
                Canvas.SetBottom(this.unDragArea, rct_src.Bottom);
            }
        }


    }
}
