/*
 * Multi-value converter that yields 1 when a tool type equals the CommandParameter of a
 * StateButton and 0 otherwise.
 */
using Braveren.AppFramework.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class VectorColorToolTypeToInt : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Fewer than two values leaves the target unchanged, while an unset value in either
            // slot gives 0 instead.
            if (values == null || values.Length < 2)
            {
                return Binding.DoNothing;
            }

            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            {
                return 0;
            }

            VectorColorToolType VectorColorToolType = (VectorColorToolType)values[0];
            StateButton StateButton = (StateButton)values[1];

            // A null button or parameter gives 0; otherwise the parameter is cast to
            // VectorColorToolType for an equality test.
            if (StateButton != null && StateButton.CommandParameter != null && VectorColorToolType == (VectorColorToolType)StateButton.CommandParameter)
                return 1;
            else
                return 0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
