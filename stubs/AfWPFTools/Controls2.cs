// Stand-in for the host application's WPF framework: list box, drag and drop, clipboard helpers.
using System;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class BraverenListBox : ListBox { }
    public class DragManager { }
    public class DropManager { }
    public class CanDragEventArgs : EventArgs { }
    public class DraggingEventArgs : EventArgs { }
    public class DropEventArgs : EventArgs { }
    public class ValuePropertyBase
    {
        public string Hint { get; set; }
    }
}

namespace Braveren.AppFramework.WPF.CommandSystem
{
    public class InspectorRegisterContainerList { }
}
