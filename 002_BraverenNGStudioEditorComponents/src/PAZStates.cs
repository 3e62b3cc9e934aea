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
        Closed
    }
}
