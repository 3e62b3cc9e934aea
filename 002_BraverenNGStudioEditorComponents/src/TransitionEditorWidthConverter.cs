/*
 * Multi-value binding converter that sizes a transition editor in proportion to its track, or
 * returns a Visibility instead of a width when a sixth bool value is true.
 */
using System;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TransitionEditorWidthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects the doubles trackWidth, trackOffsetTime, trackDuration, startOffset and
        /// duration; missing or non-double values leave the target unchanged. The width is
        /// (duration−startOffset)/(trackDuration−trackOffsetTime)×trackWidth, so a span of 2 out of
        /// 10 on 500 pixels gives 100. Spans under 0.00001 give 0, or Collapsed in bubble mode.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length < 5)
                return Binding.DoNothing;

            if (!(values[0] is double) || !(values[1] is double) ||
                !(values[2] is double) || !(values[3] is double) || !(values[4] is double))
                return Binding.DoNothing;

            bool isBgShowBubble = false;
            if (values.Length > 5 && values[5] is bool && (bool)values[5] == true)
            {
                isBgShowBubble = true;
            }

            double trackWidth = (double)values[0];
            double trackOffsetTime = (double)values[1];
            double trackDuration = (double)values[2];
            double startOffset = (double)values[3];
            double duration = (double)values[4];

            if (trackDuration - trackOffsetTime < 0.00001 || duration - startOffset < 0.00001)
            {
                if (isBgShowBubble)
                    return System.Windows.Visibility.Collapsed;
                else
                    return 0;
            }

            if (isBgShowBubble)
                return System.Windows.Visibility.Visible;

            return (duration - startOffset) / (trackDuration - trackOffsetTime) * trackWidth;
        }

        /// <summary>
        /// One-way converter: any attempt at back conversion throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
