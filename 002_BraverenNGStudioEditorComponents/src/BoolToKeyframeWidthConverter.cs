/*
 * Turns one or two bound flags into a grid column width, where a Star width fills the remaining
 * space and an Auto width sizes to content. A null input, an empty input or a non-bool first value
 * gives Auto.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class BoolToKeyframeWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Count() < 1 || !(values[0] is bool ))
            {
                return new GridLength(1, GridUnitType.Auto);
            }
            bool isVomoEnable = (bool)values[0];
            bool isMaskButtonVisiable;
            isMaskButtonVisiable = false;
            // When only the first flag is bound, the second counts as true. A non-bool second
            // value leaves it false, so the column becomes Star.
            if (values.Count() == 1)
            {
                isMaskButtonVisiable = true;
            }
            else if (values[1] is bool)
            {
                isMaskButtonVisiable = (bool)values[1];
            }
            // Example: (true, true) gives 1*, (false, true) gives Auto, and any input whose second
            // flag is false gives 1*.
            if (isMaskButtonVisiable)
            {
                return isVomoEnable ? new GridLength(1, GridUnitType.Star) : new GridLength(1, GridUnitType.Auto);
            }
            else
            {
                return new GridLength(1, GridUnitType.Star);
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
