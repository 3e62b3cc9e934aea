// Stand-in for the host application's WPF framework: list box, drag and drop, clipboard helpers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public class BraverenListBox : ListBox
    {
        public BraverenListBox() { }

        /// <summary>A list box that may or may not select its items by mouse.</summary>
        public BraverenListBox(bool isSelectable) { }

        public DropFlags AllowDropFlags { get; set; }
        public DragFlags AllowDragFlags { get; set; }

        protected virtual void OnCanDrop(object sender, DropEventArgs e) { }
        protected virtual void OnDropped(object sender, DropEventArgs e) { }
    }

    public class DragManager
    {
        public const double DefaultDragFeedbackOpacity = 0.7;

        public DragManager() { }

        /// <summary>Starts drags from the element.</summary>
        public DragManager(UIElement element) { }

        /// <summary>Asked while any drag runs whether it goes on.</summary>
        public static event QueryContinueDragEventHandler QueryContinueDrag;

        /// <summary>Told when any drag ended.</summary>
        public static event EventHandler<DraggingEventArgs> DragEnded;

        /// <summary>The feedback of the running drag, as its source made it.</summary>
        public static UIElement AttachedDragFeedback { get; set; }

        /// <summary>A feedback shown instead of the attached one, and where the mouse holds it.</summary>
        public static UIElement DragFeedbackOverride { get; set; }
        public static Point? DragFeedbackOverrideOffset { get; set; }

        public event EventHandler<CanDragEventArgs> CanDrag;
        public event DraggingEventHandler BeginDrag;
        public event EventHandler<DraggingEventArgs> EndDrag;
        public double DragFeedbackOpacity { get; set; }
    }

    public class DropManager
    {
        public DropManager() { }

        /// <summary>Takes drops on the element.</summary>
        public DropManager(UIElement element) { }

        public bool IsShowingDropFeedback { get; set; }
        public DropFlags AllowDropFlags { get; set; }
        public event EventHandler<DropEventArgs> DragOver;
        public event EventHandler<DropEventArgs> DragLeave;
        public event EventHandler<DropEventArgs> CanDrop;
        public event EventHandler<DropEventArgs> CanDropRepeated;
        public event EventHandler<DropEventArgs> Dropped;
    }

    public class CanDragEventArgs : EventArgs
    {
        public bool CanDrag { get; set; }
        public MouseButtonEventArgs MouseButtonEventArgs { get; set; }
        public bool WantNoDragEvent { get; set; }
        public bool Handled { get; set; }
    }

    public class DraggingEventArgs : EventArgs
    {
        public MouseEventArgs MouseEventArgs { get; set; }
        /// <summary>The item the drag started on.</summary>
        public object RelatedSource { get; set; }
        public Point StartPoint { get; set; }
        public IDataObject DataObject { get; set; }
        public UIElement DragFeedback { get; set; }
        public Point DragFeedbackOffset { get; set; }
        public double DragFeedbackOpacity { get; set; }
        public DragDropEffects AllowedEffects { get; set; }
    }

    public class DropEventArgs : EventArgs
    {
        public DragEventArgs DragEventArgs { get; set; }
        public bool Handled { get; set; }

        /// <summary>Whether the data was dragged from the element it is dropped on.</summary>
        public bool IsSelfDrop { get; set; }
        /// <summary>Where the data goes relative to RelatedTarget, the item it was dropped on.</summary>
        public DropFlags DropFlags { get; set; }
        public object RelatedTarget { get; set; }
    }
}

namespace Braveren.AppFramework.WPF
{
    public class InspectorRegisterContainerList { }
}

namespace Braveren.AppFramework.WPF.CommandSystem
{
    public class CommandSystemPlaceholder { }
}
