// Stand-in for the host's editor-component assemblies as the mask editor calls them: namespaces
// it imports and takes nothing from (each holds a marker type so that its using directive
// resolves), the float window that undocks a view, and the editable effect name.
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

namespace Braveren.NGStudio.EditorComponents.Util
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>The editable name of an effect or shape in the editors' lists; it raises EffectNameChangedEvent when edited.</summary>
    public class EffectNameControl : Control
    {
        public static readonly RoutedEvent EffectNameChangedEvent =
            EventManager.RegisterRoutedEvent("EffectNameChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EffectNameControl));

        /// <summary>The name as the user typed it.</summary>
        public string EditText { get; set; }
    }
}
