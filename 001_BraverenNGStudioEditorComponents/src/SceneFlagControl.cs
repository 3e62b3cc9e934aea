using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The flag at the start of a scene; a press on it starts a drag of the scene's start.
    /// </summary>
    public class SceneFlagControl : ContentControl
    {
    }
}
