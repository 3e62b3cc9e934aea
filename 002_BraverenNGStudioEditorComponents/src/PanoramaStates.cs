/*
 * Panorama player states, with an Editing state after the Closed state.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum PanoramaStates
    {
        Playing,
        Paused,
        Seeking,
        Stopped,
        Closed,
        Editing
    }
}
