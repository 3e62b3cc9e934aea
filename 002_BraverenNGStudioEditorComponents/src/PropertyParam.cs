namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The picture-in-picture values of a clip's properties effect at one time, in percent
    /// (position, size, crop of each side) and degrees (rotation).
    /// </summary>
    public class PropertyParam
    {
        public double PositionX;
        public double PositionY;
        public double SizeX;
        public double SizeY;
        public double Rotation;
        public double CorpLeft;
        public double CorpTop;
        public double CorpRight;
        public double CorpBottom;
    }
}
