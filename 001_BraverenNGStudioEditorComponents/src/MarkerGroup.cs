namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// A group of markers. The timeline names it (TimelineModel.TracksModesAndMarkers.cs) but calls none of its
    /// members yet.
    /// </summary>
    public class MarkerGroup
    {
    }
}
