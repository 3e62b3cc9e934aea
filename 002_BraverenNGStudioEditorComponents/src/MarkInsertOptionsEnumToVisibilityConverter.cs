/*
 * Shows or collapses an element according to whether the bound enum value shares any bit with the
 * enum member named by the converter parameter; conversion back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    [ValueConversion(typeof(Enum), typeof(Visibility))]
    public class MarkInsertOptionsEnumToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !typeof(Enum).IsAssignableFrom(value.GetType()))
            {
                return DependencyProperty.UnsetValue;
            }
            if (parameter == null || !(parameter is string))
            {
                return DependencyProperty.UnsetValue;
            }

            // Enum.Parse throws when the parameter names no member of the value's enum type.
            object option = Enum.Parse(value.GetType(), parameter as string);
            
            // Any shared bit counts: a value of 5 and an option of 4 AND to 4, giving Visible; an
            // option of 0 always collapses.
            return ((int)value & (int)option) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
