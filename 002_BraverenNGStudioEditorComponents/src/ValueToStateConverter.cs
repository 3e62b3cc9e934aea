using System;
using System.Globalization;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Gives a StateButton its state from a bound value: Active when the value equals the converter
    /// parameter or, with no parameter, when the value is true; Normal otherwise. The conversion
    /// works one way only.
    /// </summary>
    public class ValueToStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a parameter the value is read as a flag.
            bool active = parameter == null ? true.Equals(value) : parameter.Equals(value);
            return active ? StateButton.States.Active : StateButton.States.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
