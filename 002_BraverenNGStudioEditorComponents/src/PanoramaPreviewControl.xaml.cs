/*
 * Code-behind for a panorama preview control that passes zoom slider drags to the
 * PanoramaPreviewModel held in DataContext, steps the zoom slider by 10 within 30 to 165, and
 * rebuilds a strip of time-freeze items from the model's player. RefreshTimeFreezes requires
 * DataContext to already hold that model.
 */
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.CoreServices;
using AC = Braveren.NGStudio.AppComponent;
using TLP = Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineModel;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class PanoramaPreviewControl : UserControl
    {
        public PanoramaPreviewControl()
        {
            InitializeComponent();
        }

        #region Zoom/Graph

        /// <summary>
        /// Both drag handlers do nothing while DataContext is not a PanoramaPreviewModel.
        /// </summary>
        private void OnSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            PanoramaPreviewModel vm = this.DataContext as PanoramaPreviewModel;
            if (null != vm)
            {
                vm.OnSliderDragStarted();
            }
        }

        private void OnSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            PanoramaPreviewModel vm = this.DataContext as PanoramaPreviewModel;
            if (null != vm)
            {
                vm.OnSliderDragCompleted();
            }
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
        {
            double zoomDuration = this.ZoomSilder.Value;
            zoomDuration = zoomDuration - 10;
            // Clamped at the low end, so a value of 35 drops to 25 and is raised to 30.
            if (zoomDuration < 30) zoomDuration = 30;
            this.ZoomSilder.Value = zoomDuration;
        }

        private void ZoomInButton_Click(object sender, RoutedEventArgs e)
        {
            double zoomDuration = this.ZoomSilder.Value;
            zoomDuration = zoomDuration + 10;
            // Clamped at the high end, so a value of 160 rises to 170 and is capped at 165.
            if (zoomDuration > 165) zoomDuration = 165;
            this.ZoomSilder.Value = zoomDuration;
        }

        #endregion

        #region TimeFreeze

        public void RefreshTimeFreezes()
        {
            // The panel is cleared first so repeated calls replace the items instead of adding to
            // them, and a null or empty list leaves it empty.
            this.timeFreezePanel.Children.Clear();
            PanoramaPreviewModel vm = this.DataContext as PanoramaPreviewModel;

            List<TimeFreezeItem> timeFreezes = vm.Player.TimeFreezes;
            if (null == timeFreezes || timeFreezes.Count == 0)
            {
                return;
            }
            // Each item starts at its own Start plus the summed durations of the freezes before
            // it, so freezes (Start 5, Duration 2) and (Start 10, Duration 3) are placed at 5 and
            // 12.
            double start = 0;
            TimelineItem item;
            Grid g;
            foreach (TimeFreezeItem i in timeFreezes)
            {
                item = new TimelineItem();
                item.SetValue(TimelinePanel.StartTimeProperty, start + i.Start);
                item.SetValue(TimelinePanel.DurationProperty, i.Duration);
                // Hiding the thumbs and blocking moves keeps these items display-only.
                item.IsLeftThumbVisible = false;
                item.IsRightThumbVisible = false;
                item.AllowMove = false;
                item.IsHighlighted = false;

                g = new Grid();
                g.Background = FindResource("Skin02_GeneralTLClipLackofMeat_Brush") as System.Windows.Media.SolidColorBrush;

                item.Content = g;

                this.timeFreezePanel.Children.Add(item);

                start += i.Duration;
            }
        }

        #endregion
    }
}
