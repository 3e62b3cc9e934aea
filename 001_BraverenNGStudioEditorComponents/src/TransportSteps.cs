namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The order in which TransportView_Controls_CustomPanel hides button groups that do not fit.
    /// </summary>
    internal enum Steps
    {
        InOutMob,
        ViewToggle,
        TimecodeDisplay,
        Repositions,
        StepFrame,
        GoTo,
        Splice,
        RecordOverStopCopyPaste,
        Play
    }
}
