// Stand-in for the host application's WPF framework: list box, drag and drop, clipboard helpers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public class BraverenListBox : ListBox
    {
        public DropFlags AllowDropFlags { get; set; }
        public DragFlags AllowDragFlags { get; set; }
    }

    public class DragManager
    {
        /// <summary>Replaces the drag feedback of every drag while set.</summary>
        public static FrameworkElement DragFeedbackOverride { get; set; }

        /// <summary>Raised while any drag goes on, to ask whether it continues.</summary>
        public static event QueryContinueDragEventHandler QueryContinueDrag;

        public const double DefaultDragFeedbackOpacity = 0.7;

        public event EventHandler<CanDragEventArgs> CanDrag;
        public event EventHandler<DraggingEventArgs> BeginDrag;
        public event EventHandler<DraggingEventArgs> EndDrag;
        public double DragFeedbackOpacity { get; set; }
    }

    public class DropManager
    {
        public event EventHandler<DropEventArgs> CanDrop;
        public event EventHandler<DropEventArgs> CanDropRepeated;
        public event EventHandler<DropEventArgs> Dropped;
    }

    public class CanDragEventArgs : EventArgs
    {
        public bool CanDrag { get; set; }
        public bool Handled { get; set; }
    }

    public class DraggingEventArgs : EventArgs
    {
        public MouseEventArgs MouseEventArgs { get; set; }
        public IDataObject DataObject { get; set; }
        public UIElement DragFeedback { get; set; }
        public Point DragFeedbackOffset { get; set; }
        public double DragFeedbackOpacity { get; set; }
        public DragDropEffects AllowedEffects { get; set; }
    }

    public class DropEventArgs : EventArgs
    {
        public DragEventArgs DragEventArgs { get; set; }
        /// <summary>Whether the data was dragged from the same control.</summary>
        public bool IsSelfDrop { get; set; }
        /// <summary>Where the data goes relative to RelatedTarget, the item it was dropped on.</summary>
        public DropFlags DropFlags { get; set; }
        public object RelatedTarget { get; set; }
    }
}

namespace Braveren.AppFramework.WPF.CommandSystem
{
    public class InspectorRegisterContainerList { }
}
