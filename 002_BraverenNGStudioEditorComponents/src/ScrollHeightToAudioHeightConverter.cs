/*
 * Subtracts a fixed 28 from a bound double height, so 200 becomes 172. No lower bound is applied,
 * so heights under 28 come out negative.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    // convert double height to double audio height
    public class ScrollHeightToAudioHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is double))
            {
                // This fallback returns a boxed int 0, not a double.
                return 0;
            }

            return (double)value - 28;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
