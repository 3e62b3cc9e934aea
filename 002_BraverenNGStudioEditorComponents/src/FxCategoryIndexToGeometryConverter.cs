namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Globalization;
    using System.Linq;
	using System.Windows;
	using System.Windows.Data;
    using System.Windows.Media;

	/// <summary>
	/// Converts integer index values to <see cref="Geometry"/> objects.
	/// </summary>
	[ValueConversion(typeof(int), typeof(Geometry))]
    public class FxCategoryIndexToGeometryConverter : IValueConverter
	{
		/// <summary>
		/// Converts the specified value to a <see cref="Geometry"/> object.
		/// </summary>
		/// <param name="value">The value to convert</param>
		/// <param name="targetType">The target type of the conversion</param>
		/// <param name="parameter">The conversion parameter.</param>
		/// <param name="culture">The conversion culture.</param>
		/// <returns>The converted value.</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only Geometry targets are served; any other target type gets null rather than an
			// exception.
			if (typeof(Geometry) != targetType)
			{
				return null;
			}

			// The value must be an int exactly; boxed longs or strings give null.
			if (value.GetType() != typeof(int))
			{
				return null;
			}

			string[] geometry = parameter as string[];
            // An absent or empty name list gives null, which also keeps the modulo below from
            // dividing by zero.
            if (null == geometry || geometry.Count() <= 0)
			{
                return null;
            }

            // The index wraps around the list, so with three names an index of 4 picks the second
            // name (4 % 3 = 1).
            string geometryName = geometry[(int)value % geometry.Count()];

            // The name is looked up in the application resources; a name not found there yields
            // null.
            return Application.Current.Resources[geometryName] ;
        }

		/// <summary>
		/// Converts a value in the opposite direction (not valid for this class).
		/// </summary>
		/// <param name="value">The value to convert</param>
		/// <param name="targetType">The target type of the conversion</param>
		/// <param name="parameter">The conversion parameter.</param>
		/// <param name="culture">The conversion culture.</param>
		/// <returns>null.</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
            return null;
		}

	}
}
