using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Braveren.AppFramework;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// This draws the rendering state areas of the timeline for each slice in simple graphics and
    /// uses a binding that has to be set in the implemented classes once the player is assigned.
    /// This control is only intended to be used either for the point or range in time of the SliceInfo
    /// array member so use it according.
    /// </summary>
    public class SliceInfoControl : BasicScrollControl
    {
        #region Dependency Properties
        /// <summary>
        ///  Dependency property for Rendered Color
        /// </summary>
        public static readonly DependencyProperty RenderedBrushProperty =
            DependencyProperty.Register("RenderedBrush", typeof(Brush), typeof(SliceInfoControl),
                                                                new UIPropertyMetadata(Brushes.LightGreen));

        /// <summary>
        ///  Dependency property for Unrendered Brush (color)
        /// </summary>
        public static readonly DependencyProperty UnrenderedBrushProperty =
            DependencyProperty.Register("UnrenderedBrush", typeof(Brush), typeof(SliceInfoControl),
                                                                new UIPropertyMetadata(Brushes.Green));

        /// <summary>
        /// Dependency property for Render Fail Brush (color)
        /// </summary>
        public static readonly DependencyProperty RenderFailBrushProperty =
            DependencyProperty.Register("RenderFailBrush", typeof(Brush), typeof(SliceInfoControl),
                                                                new UIPropertyMetadata(Brushes.Red));

        /// <summary>
        /// Dependency property for IPlayer assignment to enable the SliceInfo property to get data
        /// </summary>
        public static readonly DependencyProperty PlayerProperty =
            DependencyProperty.Register("Player", typeof(IPlayer), typeof(SliceInfoControl),
                                                new FrameworkPropertyMetadata(null,
                                                               FrameworkPropertyMetadataOptions.None,
                                                               new PropertyChangedCallback(OnPlayerChanged)));
        #endregion

        #region Codebehind Properites
        IRuntime _rt;
        #endregion

        public SliceInfoControl()
        {
            // Not hit-testable, so clicks fall through to the elements beneath this overlay.
            IsHitTestVisible = false;

            // In order to have the clipping logic work we need to be able to clip.
            ClipToBounds = true;
            // A null runtime is tolerated; OnRender then draws nothing.
            _rt = PublicInterface.Get<IRuntime>();
        }

        public Brush RenderedBrush
        {
            get
            {
                return (Brush)GetValue(RenderedBrushProperty);
            }
            set
            {
                SetValue(RenderedBrushProperty, value);
            }
        }

        public Brush UnrenderedBrush
        {
            get
            {
                return (Brush)GetValue(UnrenderedBrushProperty);
            }
            set
            {
                SetValue(UnrenderedBrushProperty, value);
            }
        }

        public Brush RenderFailBrush
        {
            get
            {
                return (Brush)GetValue(RenderFailBrushProperty);
            }
            set
            {
                SetValue(RenderFailBrushProperty, value);
            }
        }

        public IPlayer Player
        {
            get
            {
                return (IPlayer)GetValue(PlayerProperty);
            }
            set
            {
                SetValue(PlayerProperty, value);
            }
        }

        private static void OnPlayerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as SliceInfoControl)).OnPlayerChanged(e);
        }

        /// <summary>
        /// Detach from the old player before attaching the new one so a replaced player no longer
        /// triggers redraws; redraw even when the new value is null so the old slices are no longer
        /// drawn.
        /// </summary>
        private void OnPlayerChanged(DependencyPropertyChangedEventArgs e)
        {
            // Take off the old data
            if (e.OldValue != null)
                (e.OldValue as IPlayer).PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnPlayerPropertyChanged);

            // Add on the (possibly null) new data
            if (e.NewValue != null)
                (e.NewValue as IPlayer).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnPlayerPropertyChanged);

            UpdateVisual();
        }

        private void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // only redraw when the slice data changes and the control is showing
            if (e.PropertyName == "SliceInfo" && IsLoaded && (Visibility == Visibility.Visible))
            {
                UpdateVisual();
            }
        }

        protected override void OnTimeSpanChanged()
        {
            UpdateVisual();
        }

        protected override void OnStartTimeChanged()
        {
            UpdateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            UpdateVisual();
        }

        /// <summary>
        /// InvalidateVisual only schedules a later OnRender rather than drawing now.
        /// </summary>
        private void UpdateVisual()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Clamps an X position to the range 0 to ActualWidth.
        /// </summary>
        private double MinMaxRange(double x)
        {
            return Math.Min(Math.Max(x, 0), this.ActualWidth);
        }
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (ActualHeight <= 0 || ActualWidth <= 0)
            {
                return;
            }

            if (_rt == null)
            {
                return;
            }

            // The yellow-state checks below only apply when RenderYellow is positive.
            bool yellowsupported = _rt.RenderYellow > 0;

            if (Player == null)
            {
                return;
            }

            // Slices are fetched from time 0 up to the end of the view; anything drawn past the
            // control's edges is cut off by ClipToBounds.
            foreach (SliceInfo slice in Player.GetSliceInfo((MTime)0.0, (MTime)(VisibleStartTime + VisibleTimespan)))
            {
                // Open-ended slices whose end is positive infinity are not drawn.
                if(!slice.End.IsPInfinity)
                {
                    double x = GetXFromTime((double)slice.End);
                    double x2 = GetXFromTime((double)slice.Start);
                    
                    // Failure or missing media wins over progress: the whole slice gets the fail
                    // brush, unclamped and left to clipping; Max(0, ...) keeps the width
                    // non-negative when the end maps left of the start.
                    if (slice.RenderFailed || slice.MissingMedia)
                    {
                        // draw the fail color as a background
                        dc.DrawRectangle(RenderFailBrush, null, new Rect(x2, 0, Math.Max(0, x - x2), this.ActualHeight));
                    }
                    else if (slice.InProcess && slice.Progress < 100 ||
                            ((yellowsupported && (slice.Yellow || slice.RedRendered)) && !slice.YellowRendered))
                    {
                        // x2: left edge of the slice
                        // x: right edge of the slice
                        // prog: the boundary between the rendered and unrendered sections according to the progress
                        double prog = x2 + (slice.Progress / 100.0) * (x - x2);

                        // ensure that the rectangles are within the boundaries of this control
                        prog = MinMaxRange(prog);
                        // prog was computed from the unclamped edges, so the split stays
                        // proportional for slices partly out of view: x2 = 100, x = 300, Progress
                        // 25 gives 150.
                        x = MinMaxRange(x);
                        x2 = MinMaxRange(x2);

                        // The rendered part runs from the left edge to prog and the unrendered
                        // part from prog to the right edge; Max(0, ...) covers Progress outside 0
                        // to 100.
                        dc.DrawRectangle(RenderedBrush, null, new Rect(x2, 0, Math.Max(0, prog - x2), this.ActualHeight));
                        dc.DrawRectangle(UnrenderedBrush, null, new Rect(prog, 0, Math.Max(0, x - prog), this.ActualHeight));
                    }
                }
            }
        }
    }
}
