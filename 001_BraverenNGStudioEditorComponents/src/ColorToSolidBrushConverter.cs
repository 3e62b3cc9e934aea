/*
 * Turns a bound Color into a new SolidColorBrush for one-way bindings; the reverse direction
 * leaves the source untouched by returning Binding.DoNothing.
 */
#region Using directives

using System;
using System.Windows.Data;
using System.Windows.Media;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    [ValueConversion(typeof(Brush), typeof(Color))]
    public class ColorToSolidBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a Color, so the binding source
            // must supply a Color.
            Color lColor = (Color)value;
            Brush lRetBrush = new SolidColorBrush(lColor);
            return lRetBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
        #endregion
    }
}
