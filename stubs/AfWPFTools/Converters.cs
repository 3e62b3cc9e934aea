// Stand-in for the host application's WPF framework: value converters the components reuse.
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>Shows seconds as h:mm:ss, with frames (":ff") when the parameter gives a frame rate.</summary>
    public class ValueConverterSecondsToTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double seconds = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (double.IsNaN(seconds) || double.IsInfinity(seconds))
                return string.Empty;
            string sign = seconds < 0 ? "-" : "";
            seconds = Math.Abs(seconds);
            TimeSpan span = TimeSpan.FromSeconds(Math.Floor(seconds));
            string text = string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}:{3:00}", sign, (int)span.TotalHours, span.Minutes, span.Seconds);
            double rate = parameter == null ? 0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            if (rate > 0)
                text += string.Format(CultureInfo.InvariantCulture, ":{0:00}", Math.Floor((seconds - Math.Floor(seconds)) * rate));
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
