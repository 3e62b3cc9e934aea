/*
 * Combines several bound values into one bool for WPF multi-binding. With AndOperation set, the
 * result is true only when every value is true; otherwise it is true when any value is true. An
 * empty array gives false in both modes, and ConvertBack is not supported, so the binding can only
 * flow one way.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class BoolMultiConverter : IMultiValueConverter
    {
        public bool AndOperation { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("Designed to convert to bool but not to " + targetType.Name);

            if (values == null)
                throw new ArgumentNullException("values");

            // Any entry that is not a bool, including null, makes the whole result null rather
            // than false.
            if (values.OfType<bool>().Count() != values.Length)
                return null;
            
            if (AndOperation)
            {
                return values.Length > 0 && !values.Cast<bool>().Contains(false);
            }
            else
            {
                return values.Length > 0 && values.Cast<bool>().Contains(true);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
