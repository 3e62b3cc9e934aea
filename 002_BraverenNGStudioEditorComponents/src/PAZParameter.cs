namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A pan-and-zoom view: zoom, horizontal and vertical position and rotation, in the order of
    /// the effect's parameters 0 to 3. The default constructor sets all four to zero.
    /// </summary>
    public class PAZParameter
    {
        public double Zoom;
        public double PositionX;
        public double PositionY;
        public double Rotation;

        public PAZParameter()
        {
            Zoom = 0;
            PositionX = 0;
            PositionY = 0;
            Rotation = 0;
        }

        public PAZParameter(double zoom, double positionX, double positionY, double rotation)
        {
            Zoom = zoom;
            PositionX = positionX;
            PositionY = positionY;
            Rotation = rotation;
        }
    }

    /// <summary>
    /// The pan-and-zoom player's settings.
    /// </summary>
    public class PAZSettings
    {
    }

    /// <summary>
    /// Raised when the last keyframe is to follow a change made while playback was paused.
    /// </summary>
    public delegate void PAZSynchronizeLastkeyframeEventHandler();
}
