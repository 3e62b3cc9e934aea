/*
 * Plain data holders for panorama views: an angle made of pan, tilt and field of view, and
 * playback settings made of a linear flag and a duration.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PanoramaAngle
    {
        public double Pan;
        public double Tilt;
        public double Fov;

        public PanoramaAngle()
        {
            // The parameterless constructor sets all three values to zero.
            Pan = 0;
            Tilt = 0;
            Fov = 0;
        }

        public PanoramaAngle(double pan, double tilt, double fov)
        {
            Pan = pan;
            Tilt = tilt;
            Fov = fov;
        }
    }

    public class PanoramaSettings
    {
        public bool Linear { get; set; }

        public double Duration { get; set; }
    }
}
