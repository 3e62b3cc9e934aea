using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Scenes track list. Its items are the scenes of a ScenesList, laid out by
    /// ScenesViewCustomPanel.
    /// </summary>
    public class ScenesViewControlBase : BraverenListBox
    {
    }
}
