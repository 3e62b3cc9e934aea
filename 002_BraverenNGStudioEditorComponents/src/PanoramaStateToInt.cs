/*
 * WPF value converter that turns a panorama or player state into 0 or 1 for int-typed bindings. It
 * supports one direction only, since ConvertBack throws.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.Windows.Data;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.PinnacleServices;
    using Braveren.NGStudio.Api;

    public class PanoramaStateToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than int throws, so it can only bind to int properties.
            if (targetType != typeof(int))
            {
                throw new InvalidOperationException("The target must be a int!");
            }

            // PanoramaStates.Editing gives 1 and PlayerStates.TimelinePlaying gives 1. Other
            // states of either type, and null or values of any other type, give 0.
            if (value is PanoramaStates)
            {
                PanoramaStates state = (PanoramaStates)value;
                switch (state)
                {
                    case PanoramaStates.Editing:
                        return 1;
                    default:
                        return 0;
                }
            }
            else if (value is PlayerStates)
            {
                PlayerStates state = (PlayerStates)value;
                return (state == PlayerStates.TimelinePlaying) ? 1 : 0;
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

}
