// Stand-in for the host application's WPF framework: the controls the timeline's menus, dialogs
// and toolbar name.
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class InspectorItemComboSliderA : Control { }

    public class PopupToolBar : ItemsControl { }

    public class PopupToolBarItem : ContentControl { }

    public static class Screen
    {
        /// <summary>A point of the window in screen coordinates.</summary>
        public static System.Windows.Point PointToNormalizedScreen(System.Windows.Window window, System.Windows.Point point)
        {
            return window.PointToScreen(point);
        }
    }
}

// Namespaces that the menus import and take nothing from; each holds a marker type so that its
// using directive resolves.
namespace Braveren.AppFramework.WPF.DragDrop { public class DragDropPlaceholder { } }
