using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    // convert mask types to visibility values
    [ValueConversion(typeof(Enum), typeof(Visibility))]
    public class MaskTypeEnumToVisibilityConverter : IValueConverter
    {
        // convert visibility
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // make sure the types are castable
            if (value == null || false == typeof(Enum).IsAssignableFrom(value.GetType()))
            {
                return DependencyProperty.UnsetValue;
            }

            // Cast fails if a different enum type passes the guard above.
            MaskType mask_type = (MaskType) value;

            // without a parameter, return visible if no mask type is set and collapsed otherwise
            if (parameter == null || false == parameter is string)
            {
                if (mask_type == MaskType.None)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }

            // get the command string from the parameter
            string command = parameter as string;

            // do not show the reverse checkbox if no mask type is set
            if (command == "Reverse")
            {
                if (mask_type == MaskType.None)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            return Visibility.Visible;
        }

        /// <summary>
        /// Visibility cannot map back to a mask type, so only one-way bindings are valid.
        /// </summary>
        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
