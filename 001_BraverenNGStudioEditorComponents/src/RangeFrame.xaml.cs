/*
 * Draws a strip whose inner rectangle marks the player's visible time window inside a larger
 * visible time range, scaled to the control's width. The time values are dependency properties
 * registered with AffectsRender, so changing any of them re-runs OnRender, which sets the
 * rectangle's left margin and width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for RangeFrame.xaml
    /// </summary>
    public partial class RangeFrame : UserControl
    {
        #region dependency properties
        /// <summary>
        /// Start of the whole visible range, in the same time unit as the other properties, with
        /// default 0.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register(
            "VisibleStartTime",
            typeof(double),
            typeof(RangeFrame),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Length of the whole visible range, with default 10. A value of 0 makes OnRender return
        /// early, leaving the rectangle where it was.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register(
            "VisibleTimespan",
            typeof(double),
            typeof(RangeFrame),
            new FrameworkPropertyMetadata(
                10.0,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Start of the player's window, placed relative to VisibleStartTime, so a start earlier
        /// than VisibleStartTime gives a negative left margin.
        /// </summary>
        public static readonly DependencyProperty PlayerVisibleStartTimeProperty =
            DependencyProperty.Register(
            "PlayerVisibleStartTime",
            typeof(double),
            typeof(RangeFrame),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Length of the player's window, which sets the rectangle's width as a fraction of
        /// VisibleTimespan.
        /// </summary>
        public static readonly DependencyProperty PlayerVisibleTimespanProperty =
            DependencyProperty.Register(
            "PlayerVisibleTimespan",
            typeof(double),
            typeof(RangeFrame),
            new FrameworkPropertyMetadata(
                10.0,
                FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register(
            "PlayerPos",
            typeof(double),
            typeof(RangeFrame),
            new FrameworkPropertyMetadata(
                10.0,
                FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion
        public RangeFrame()
        {
            InitializeComponent();

            
        }
        /// <summary>
        /// Sizes RangeRect from the current property values and draws nothing on dc itself.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            // Guards the divisions below, which would give infinite or NaN sizes with a zero span.
            if (VisibleTimespan == 0)
                return;

            // The left offset is the player start's distance from the visible start, as a fraction
            // of the span. For example, visible start 2, player start 4, span 10 and width 400
            // give a margin of 80.
            RangeRect.Margin = new Thickness(((PlayerVisibleStartTime - VisibleStartTime) / VisibleTimespan) * this.ActualWidth, 0, 0, 0);
            // Example: PlayerVisibleTimespan 5, span 10 and width 400 give a width of 200, wherever
            // the window starts.
            RangeRect.Width = (PlayerVisibleTimespan / VisibleTimespan) * this.ActualWidth;
        }
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }
        public double PlayerVisibleStartTime
        {
            get { return (double)GetValue(PlayerVisibleStartTimeProperty); }
            set { SetValue(PlayerVisibleStartTimeProperty, value); }
        }
        public double PlayerVisibleTimespan
        {
            get { return (double)GetValue(PlayerVisibleTimespanProperty); }
            set { SetValue(PlayerVisibleTimespanProperty, value); }
        }

        public double PlayerPos
        {
            get { return (double)GetValue(PlayerPosProperty); }
            set { SetValue(PlayerPosProperty, value); }
        }
    }
}
