using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The items panel of a keyframe line: each keyframe stands centred on the x of its time within
    /// the visible span, the map KeyframesLineControlBase.OnButtonUp reads a click back with.
    /// </summary>
    public class KeyframesLinePanel : Panel
    {
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(KeyframesLinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(KeyframesLinePanel), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>Start of the visible time span, in seconds.</summary>
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>Length of the visible time span, in seconds.</summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                height = System.Math.Max(height, child.DesiredSize.Height);
            }
            // The line takes the width it is given; without a bound it asks for none.
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                KeyframeListItem key = (child as ContentControl) != null ? (child as ContentControl).Content as KeyframeListItem : null;
                // A span of zero or less places every key at the start.
                double x = (key != null && VisibleTimespan > 0) ? (key.Time.Seconds - VisibleStartTime) / VisibleTimespan * finalSize.Width : 0;
                child.Arrange(new Rect(x - child.DesiredSize.Width / 2, 0, child.DesiredSize.Width, finalSize.Height));
            }
            return finalSize;
        }
    }
}
