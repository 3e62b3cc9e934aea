namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The media editor's model, parent of the previews it opens; its other pieces come with the
    /// media editor (job 20).
    /// </summary>
    public partial class TimelineMediaEditorModel
    {
    }
}
