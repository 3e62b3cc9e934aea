/*
 * Supplies a position-and-duration item and a multi-value converter that maps a freeze position to
 * a pixel offset in proportion to the total duration.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class TimeFreezeDisplayItem
    {
        public double Position
        {
            get;
            set;
        }

        public double Duration
        {
            get;
            set;
        }
    }


    #region Converter

    public class ClipTime2PixelsConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than exactly three doubles yields the boxed int 0 instead of
            // throwing.
            if (values == null || values.Length != 3 || (!(values[0] is double)) || (!(values[1] is double)) || (!(values[2] is double)))
            {
                return 0;
            }

            double freezePosition = (double)values[0];
            double toalDuration = (double)values[1];
            double pixelLength = (double)values[2];

            // Position 2 of a total of 10 across 500 pixels gives 100; a total of zero gives
            // Infinity or NaN by double division.
            return (freezePosition / toalDuration) * pixelLength;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
#endregion
