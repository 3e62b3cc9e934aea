using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    [ValueConversion(typeof(Enum), typeof(string))]
    public class MaskTypeEnumToStringConverter : IValueConverter
    {
        // convert an enum to a string
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // make sure the types are castable
            if (value == null || false == typeof(Enum).IsAssignableFrom(value.GetType()))
            {
                // UnsetValue tells the binding there is no value, so the target falls back to its
                // default or FallbackValue.
                return DependencyProperty.UnsetValue;
            }

            // The guard above accepts any enum, so an enum of another type reaching here fails
            // this cast at runtime.
            MaskType MaskType = (MaskType) value;

            switch (MaskType)
            {
                case MaskType.Shape:
                    return StringTranslator.GetString("MaskEditor.Shape");
                case MaskType.Panel:
                    return StringTranslator.GetString("MaskEditor.Panel");
                case MaskType.Object:
                    return StringTranslator.GetString("MaskEditor.Object");
                default:
                    // Mask types without a label, such as None, show as empty text
                    // instead of failing.
                    return string.Empty;
            }
        }

        // convert a string back into the enumeration
        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding through this converter throws when the target
            // changes.
            throw new NotSupportedException();
        }
    }
}
