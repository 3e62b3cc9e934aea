// Stand-in for the host's editor-component assemblies as the mask editor calls them: namespaces
// it imports and takes nothing from (each holds a marker type so that its using directive
// resolves) and the float window that undocks a view.
namespace Braveren.NGStudio.EditorComponents.EffectEditor { public class EffectEditorPlaceholder { } }

namespace Braveren.NGStudio.EditorComponents.Util
{
    using System.Windows.Controls;

    /// <summary>A panel that lays its children out along a time axis.</summary>
    public class TimelinePanel : Panel
    {
    }
}

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>An item that a TimelinePanel places at its start time.</summary>
    public class TimelineItem : System.Windows.Controls.ContentControl
    {
    }
}

namespace Braveren.NGStudio.EditorComponents.Util.FloatWindow
{
    /// <summary>The window a view floats in when it is undocked.</summary>
    public static class FloatWindow
    {
        public static void OpenUndockWindow(Braveren.AppFramework.WPF.View view)
        {
        }
    }
}
