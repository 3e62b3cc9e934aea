namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Values are fixed from zero so they can be stored or bound as tab indices.
    /// </summary>
    public enum CurMaskTabType : int
    {
        Create = 0,
        MaskType = 1,
        Shape = 2,
        Effect = 3,
        Content = 4,
        Property3D = 5,
    }
}
