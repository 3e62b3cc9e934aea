/*
 * Lays out chapter markers on a horizontal timeline strip. Each ContentControl child whose Content
 * is an IChapterMarkerItem is placed at the x position of its StartTime within the visible window
 * set by VisibleStartTime and VisibleTimespan. Helper methods convert between times and pixel
 * positions or widths for a given panel width, and arrangement uses the time-to-x helper.
 * Measuring returns the full available width and the smallest marker height. Assigning ChapterList
 * subscribes the panel to that collection's ListRefresh event, which re-runs arrangement so the
 * markers follow changes in the list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api.MovieEditor;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ChapterTrackViewCustomPanel : Panel
    {

        public ChapterTrackViewCustomPanel()
        {
        }

        #region DependencyProperties

        public static readonly DependencyProperty IntroVideoMarkerWidthProperty =
           DependencyProperty.Register(
              "IntroVideoMarkerWidth",
              typeof(double),
              typeof(ChapterTrackViewCustomPanel),
              new FrameworkPropertyMetadata(0.0));
      
        public double IntroVideoMarkerWidth
        {
            get { return (double)GetValue(IntroVideoMarkerWidthProperty); }
            set { SetValue(IntroVideoMarkerWidthProperty, value); }
        }

        /// <summary>
        /// This is a plain CLR property, so changing it does not invalidate layout; the new offset
        /// only takes effect on the next arrange pass.
        /// </summary>
        public double ThumbOffset { get; set; }

        /// <summary>
        /// AffectsArrange is enough here, because scrolling the window only moves markers and does
        /// not change their measured sizes.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
        DependencyProperty.Register(
           "VisibleStartTime",
           typeof(double),
           typeof(ChapterTrackViewCustomPanel),
           new FrameworkPropertyMetadata(
              0.0,
               FrameworkPropertyMetadataOptions.AffectsArrange));

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// AffectsMeasure also triggers a new arrange pass, so zooming re-runs both layout passes.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register(
               "VisibleTimespan",
               typeof(double),
               typeof(ChapterTrackViewCustomPanel),
               new FrameworkPropertyMetadata(
                  10.0,
                   FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// PlayerPos and IsScrubbing are registered with no layout options, so changing them never
        /// re-lays out the markers.
        /// </summary>
        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register(
               "PlayerPos",
               typeof(double),
               typeof(ChapterTrackViewCustomPanel),
               new FrameworkPropertyMetadata(
                  0.0,
                   FrameworkPropertyMetadataOptions.None));

        public double PlayerPos
        {
            get { return (double)this.GetValue(PlayerPosProperty); }
            set { this.SetValue(PlayerPosProperty, value); }
        }

        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register(
                    "IsScrubbing",
                    typeof(bool),
                    typeof(ChapterTrackViewCustomPanel),
                    new FrameworkPropertyMetadata(
                        false,
                        FrameworkPropertyMetadataOptions.None));

        public bool IsScrubbing
        {
            get { return (bool)this.GetValue(IsScrubbingProperty); }
            set { this.SetValue(IsScrubbingProperty, value); }
        }

        #endregion


        #region Panel Calculations

        /// <summary>
        /// Helper function for computing the X position for a given time.
        /// </summary>
        internal double GetXFromTime(double time, double dWidth)
        {
            if (VisibleTimespan > 0.0)
            {
                // Example: with a start time of 5, a timespan of 10 and a width of 200, time 8
                // gives (8-5)/10*200 = 60. Times before the visible start give negative x values.
                return ((time - VisibleStartTime) / VisibleTimespan * dWidth);
            }
            else
            {
                return (0.0);
            }
        }


        /// <summary>
        /// Helper function for computing the time from the X position.
        /// </summary>
        public double GetTimeFromX(double x, double dWidth)
        {
            if (dWidth > 0.0)
            {
                // This is the inverse of GetXFromTime: x 60 at width 200 gives 5 + 60*10/200 = 8.
                // The value is passed through an MTime and read back as Seconds.
                PinnacleServices.MTime info = new PinnacleServices.MTime(VisibleStartTime + x * VisibleTimespan / dWidth);
                return info.Seconds;
            }
            else
            {
                return (0.0);
            }
        }

        internal double GetWidthFromTimelength(double time, double dWidth)
        {
            // A zero or negative duration yields a width of 0. Example: a 2-second length at a
            // timespan of 10 and a width of 200 gives 40.
            if (VisibleTimespan > 0.0 && time > 0.0)
            {
                return Math.Max(0.0, (time / VisibleTimespan * dWidth));
            }
            else
            {
                return (0.0);
            }
        }

        internal double GetTimeLengthFromWidth(double width, double dWidth)
        {
            if (dWidth > 0.0)
            {
                // This is the inverse of GetWidthFromTimelength: a width of 40 at a panel width of
                // 200 and a timespan of 10 gives 2.
                return (width / dWidth * VisibleTimespan);
            }
            else
            {
                return (0.0);
            }
        }

        #endregion
        #region Child Panel Widgets

        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);
            //availableSize is both the maximum and the desired length
            if (double.IsInfinity(availableSize.Width))
            {
                // Inside an unconstrained parent, such as a ScrollViewer, an infinite size is
                // replaced with 200 by 100 so that a finite size can be returned.
                availableSize.Width = 200;
            }
            if (double.IsInfinity(availableSize.Height))
            {
                availableSize.Height = 100;
            }
            double dHeight = availableSize.Height;

            // An empty panel reports zero height.
            if (InternalChildren.Count == 0)
            {
                dHeight = 0;
            }

            // The foreach casts each child to ContentControl, so any other kind of child element
            // throws InvalidCastException.
            foreach (ContentControl child in InternalChildren)
            {
                if (child.Content is IChapterMarkerItem)
                {
                    Size widgetSize = new Size(availableSize.Width, availableSize.Height);
                    child.Measure(widgetSize);  //size for border plus thumbnail
                    // The height starts at the available height and shrinks to the shortest
                    // marker. For example, an available height of 100 with markers of 40 and 60
                    // gives 40. Children that are not markers are neither measured nor counted.
                    dHeight = Math.Min(child.DesiredSize.Height, dHeight);
                }
            }

            return new Size(availableSize.Width, dHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            double dMin = double.MaxValue;
            foreach (ContentControl container in InternalChildren)
            {
                if (container.Content is IChapterMarkerItem)
                {
                    IChapterMarkerItem chapterMarker = container.Content as IChapterMarkerItem;
                    // Subtracting ThumbOffset shifts every marker left by the same amount. Markers
                    // outside the visible window get x values off the panel's edges rather than
                    // being skipped.
                    double dx = GetXFromTime((double)chapterMarker.StartTime, finalSize.Width) - ThumbOffset;
                    // Each marker keeps its measured width but is stretched to the panel's full
                    // final height.
                    Rect rect = new Rect(new Point(dx, 0),
                                         new Size(container.DesiredSize.Width,
                                                   finalSize.Height));
                    container.Arrange(rect);
                }
            }

            if (dMin == double.MaxValue || dMin < 0)
            {
                IntroVideoMarkerWidth = 0;
            }
            else
            {
                IntroVideoMarkerWidth = dMin;
            }

            // The panel always claims its whole final size.
            return new Size(finalSize.Width, finalSize.Height);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        #endregion

        public static readonly DependencyProperty ChapterListProperty =
            DependencyProperty.Register("ChapterList",
                typeof(ChapterMarkerCollection),
                typeof(ChapterTrackViewCustomPanel),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnChapterCollectionChanged)));

        public ChapterMarkerCollection ChapterList
        {
            get { return (ChapterMarkerCollection)this.GetValue(ChapterListProperty); }
            set { this.SetValue(ChapterListProperty, value); }
        }

        /// <summary>
        /// The callback is static, so the panel instance is recovered from d. It detaches from the
        /// previous collection before attaching to the new one, so only the current list can
        /// trigger refreshes, and replacing the list does not leave a handler on the old one.
        /// </summary>
        private static void OnChapterCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChapterTrackViewCustomPanel view = d as ChapterTrackViewCustomPanel;

            if (e.OldValue != null)
            {
                (e.OldValue as ChapterMarkerCollection).ListRefresh -= new EventHandler(view.ChapterListRefresh);
            }

            if (e.NewValue != null)
            {
                (e.NewValue as ChapterMarkerCollection).ListRefresh += new EventHandler(view.ChapterListRefresh);
            }
        }

        public void ChapterListRefresh(object sender, EventArgs e)
        {
            // Only arrangement is invalidated, because a list change moves markers but does not
            // re-measure them. A marker whose size changes would need a separate measure
            // invalidation.
            this.InvalidateArrange();
        }
    }
}
