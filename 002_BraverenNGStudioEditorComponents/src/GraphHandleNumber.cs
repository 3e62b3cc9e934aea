namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// None is zero; the four corners run clockwise from top left, then the rotate handle. A
    /// vector shape's point handles follow Graph_VectorAdd, the last of these.
    /// </summary>
    public enum GraphHandleNumber : int
    {
        None,
        Graph_TopLeft,
        Graph_TopRight,
        Graph_BottomRight,
        Graph_BottomLeft,
        Graph_Rotate,
        Graph_VectorAdd = Graph_Rotate
    }
}
