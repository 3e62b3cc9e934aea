#region Using directives

using System;
using System.Windows;
using System.Windows.Data;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// This converter converts boolean to valid combo index.
    /// </summary>
    [ValueConversion(typeof (bool), typeof (int))]
    public class BooleanToHiddenStateConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Memebers

        /// <summary>
        /// Convert method to convert from boolean to an index
        /// </summary>
        /// <param name="value">
        /// The boolean to be converted
        /// </param>
        /// <param name="parameter">
        /// not used
        /// </param>
        /// <param name="culture">
        /// The culture
        /// </param>
        /// <param name="targetType">
        /// The target type
        /// </param>
        /// <returns>
        /// The converted index
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing or non-bool value yields UnsetValue, so the binding falls back to its
            // default.
            if (value == null || value.GetType() != typeof(bool))
                return DependencyProperty.UnsetValue;

            // Maps true to index 0 and false to index 1.
            return ((bool)value) ? 0 : 1;
        }

        /// <summary>
        /// Back conversion is not supported
        /// </summary>
        /// <param name="value">
        /// not used
        /// </param>
        /// <param name="parameter">
        /// not used
        /// </param>
        /// <param name="culture">
        /// not used
        /// </param>
        /// <param name="targetType">
        /// not used
        /// </param>
        /// <returns>
        /// Always DependencyProperty.UnsetValue
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Nothing is written back to the source.
            return DependencyProperty.UnsetValue;
        }
        #endregion IValueConverter Memebers
    }
}
