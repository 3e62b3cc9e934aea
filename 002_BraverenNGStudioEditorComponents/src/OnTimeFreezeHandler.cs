namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Inserts the freeze frame the parameter describes; the timeline's time-freeze action calls
    /// it before it trims the clip.
    /// </summary>
    public delegate void OnTimeFreezeHandler(EditActionParameterTimeFreeze parameter);
}
