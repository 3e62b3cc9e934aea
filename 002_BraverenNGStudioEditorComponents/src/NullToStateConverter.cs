/*
 * Maps a bound value to an integer state: 0 for null, 1 for anything else, for one-way bindings
 * only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class NullToStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? 0 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back to the source is not supported.
            throw new NotSupportedException();
        }
    }
}
