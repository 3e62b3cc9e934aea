using System;
using System.Windows;
using System.Windows.Data;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    [ValueConversion(typeof(double), typeof(MTime))]
    public class DoubleToMTimeConverter : IValueConverter
    {
        // convert data from double to time
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // convert double to time
            return new MTime((double)value);
        }

        // convert time back into a double
        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Round trip returns seconds, so MTime constructed from seconds should give back the
            // same Seconds.
            return ((MTime)value).Seconds;
        }
    }
}
