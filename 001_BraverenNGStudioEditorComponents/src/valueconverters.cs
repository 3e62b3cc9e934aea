/*
 * Binding converters: a bool to an opacity, an MTime to seconds and back, and a label joined with
 * a formatted time.
 */
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents {
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;

	using Braveren.AppFramework.WPF;
	using Braveren.PinnacleServices;

	[ValueConversion(typeof(bool), typeof(double))]
	public class BooleanToOpacityConverter:IValueConverter {
		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			double result = 1;

			// True gives full opacity 1. False, null or a non-bool value instead parses the
			// converter parameter under the binding culture, so a parameter such as "0.4" yields
			// 0.4, and a missing parameter makes double.Parse throw.
			if (value == null || value.GetType() != typeof(bool) || !(bool)value) {
				result = double.Parse(parameter as string, culture);
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			// One-way only: UnsetValue tells the binding that no value is produced.
			return DependencyProperty.UnsetValue;
		}
	}

	/// <summary>
	/// A time as its seconds for a slider, and the slider's seconds back as the time, so that
	/// dragging a position slider sets the model's Position, which seeks.
	/// </summary>
	[ValueConversion(typeof(MTime), typeof(double))]
	public class TimeToSecondsConverter:IValueConverter {
		public object Convert(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			return ((MTime)value).Seconds;
		}

		public object ConvertBack(object value, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			return new MTime((double)value);
		}
	}

	/// <summary>
	/// Converter for formatting Script time cuemarkerucs labels.
	/// </summary>
	public class SecToFrameConverter:IMultiValueConverter {
		public object Convert(object[] values, Type targetType, object parameter,
			System.Globalization.CultureInfo culture) {
			// If any bound source has not produced a value yet, the label is empty instead of
			// throwing on the casts below.
			object nullobj = values.FirstOrDefault(p => p == DependencyProperty.UnsetValue);
			if (nullobj != null) {
				return String.Empty;
			}

			string text = (string)values[0];
			MTime time = (MTime)values[1];
			double seconds = (double)values[2];

			var converter = new ValueConverterSecondsToTime();
			// Expects label text, an MTime and a double, in that order. The double is passed to
			// ValueConverterSecondsToTime as its parameter, and the result follows the text after
			// one space.
			return string.Format("{0} {1}", text, converter.Convert(time.Seconds, typeof(double), seconds, null));
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
			System.Globalization.CultureInfo culture) {
			throw new NotSupportedException();
		}
	}
}
