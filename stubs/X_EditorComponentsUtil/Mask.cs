// Stand-in for the host's editor-component assemblies as the mask editor calls them: namespaces
// it imports and takes nothing from (each holds a marker type so that its using directive
// resolves) and the float window that undocks a view.
namespace Braveren.NGStudio.EditorComponents.EffectEditor { public class EffectEditorPlaceholder { } }

namespace Braveren.NGStudio.EditorComponents.Util.FloatWindow
{
    /// <summary>The window a view floats in when it is undocked.</summary>
    public static class FloatWindow
    {
        public static void OpenUndockWindow(Braveren.AppFramework.WPF.View view, object placement = null)
        {
        }
    }
}
