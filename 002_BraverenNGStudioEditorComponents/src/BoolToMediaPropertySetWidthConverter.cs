/*
 * Picks a pixel width or a Star width for a grid column from bound widths and visibility flags. It
 * accepts a five-value form that chooses between two widths, and a shorter form of two or more
 * values that takes the width directly. Input matching neither form gives 1*.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class BoolToMediaPropertySetWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double speedWidth;
            bool isSpedButtonVisiable;
            bool isMaskButtonVisiable;
            if (values != null && values.Count() == 5 && values[0] is double && values[1] is double
                && values[2] is bool && values[3] is bool && values[4] is bool)
            {
                // The five-value form is only read when every value has the expected type;
                // otherwise it falls back.
                double tempWidth = (double)values[0];
                double spedWidth = (double)values[1];
                bool isSpeedVisable = (bool)values[2];
                isSpedButtonVisiable = (bool)values[3];
                isMaskButtonVisiable = (bool)values[4];

                // When the speed flag is set, the second width is used, otherwise the first. For
                // example, (120, 80, true, true, true) gives 80 pixels.
                speedWidth = isSpeedVisable ? spedWidth : tempWidth;
                // With the mask flag set, the width stays in pixels only if the fourth value is
                // true, and otherwise the column stretches to 1*. With the mask flag off, the
                // chosen width is always used in pixels.
                if (isMaskButtonVisiable)
                {
                    return isSpedButtonVisiable ? new GridLength(speedWidth, GridUnitType.Pixel) : new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(speedWidth, GridUnitType.Pixel);
                }
            }

            // Any input that failed the five-value check also lands here, provided it starts with
            // a double followed by a bool.
            if (!(values == null || values.Count() < 2 || !(values[1] is bool) || !(values[0] is double)))
            {
                speedWidth = (double)values[0];
                isSpedButtonVisiable = (bool)values[1];
                isMaskButtonVisiable = false;
                // A two-value input counts the mask flag as set. A non-bool third value leaves it
                // false, which forces the pixel width.
                if (values.Count() == 2)
                {
                    isMaskButtonVisiable = true;
                }
                else if (values[2] is bool)
                {
                    isMaskButtonVisiable = (bool)values[2];
                }
                if (isMaskButtonVisiable)
                {
                    return isSpedButtonVisiable ? new GridLength(speedWidth, GridUnitType.Pixel) : new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    return new GridLength(speedWidth, GridUnitType.Pixel);
                }
            }

            return new GridLength(1,GridUnitType.Star);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
