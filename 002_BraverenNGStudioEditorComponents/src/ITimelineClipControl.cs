namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A clip control that a clip-control factory creates for one view id of the timeline.
    /// </summary>
    public interface ITimelineClipControl : IBasicControlInfo, IBasicClipRenderInfo
    {
    }
}
