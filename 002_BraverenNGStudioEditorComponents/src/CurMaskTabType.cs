namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Values are fixed from zero so they can be stored or bound as tab indices; None (no tab
    /// open) is -1 so the tabs keep theirs.
    /// </summary>
    public enum CurMaskTabType : int
    {
        None = -1,
        Create = 0,
        MaskType = 1,
        Shape = 2,
        Effect = 3,
        Content = 4,
        Property3D = 5,
    }
}
