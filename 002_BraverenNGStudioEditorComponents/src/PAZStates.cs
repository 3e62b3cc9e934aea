namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Playback states of the player.
    /// </summary>
    public enum PAZStates
    {
        Playing,
        Paused,
        Seeking,
        Stopped,
        Closed,
        // The viewer edits a keyframe (the pan-and-zoom control lets the current frame take the whole grab area then).
        Key
    }
}
