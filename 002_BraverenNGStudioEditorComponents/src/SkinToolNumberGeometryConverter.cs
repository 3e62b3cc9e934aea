/*
 * Looks up a numbered geometry resource for a button by its 1-based position among the visible
 * children of its parent StackPanel. A collapsed button, a non-Button first value, or a button
 * whose parent is not a StackPanel gets null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class SkinToolNumberGeometryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0) return null;

            Button selfButton = values[0] as Button;
            if (selfButton == null || selfButton.Visibility == Visibility.Collapsed) return null;

            StackPanel buttonsStackPanel = selfButton.Parent as StackPanel;
            if (buttonsStackPanel == null || buttonsStackPanel.Children == null) return null;

            int geometryIndex = 1;
            // Counts the non-collapsed siblings that come before the button. For example, with
            // children A, B (collapsed) and C, button C gets index 2 and the key
            // "SkinToolNumber2Geometry".
            for (int i = 0; i < buttonsStackPanel.Children.Count; i++)
            {
                if (buttonsStackPanel.Children[i] == selfButton)
                    break;

                if (buttonsStackPanel.Children[i].Visibility != Visibility.Collapsed)
                    geometryIndex++;
            }

            // FindResource throws if the application has no resource under the built key, for
            // example when more visible buttons exist than numbered geometries.
            return System.Windows.Application.Current.FindResource(
                string.Format("SkinToolNumber{0}Geometry", geometryIndex));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
