using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The state button the preview transports use for rewind and fast forward.
    /// </summary>
    public class StatePushButton : StateButton
    {
    }
}
