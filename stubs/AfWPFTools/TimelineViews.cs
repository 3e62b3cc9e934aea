// Stand-in for the host application's WPF framework (AfWPFTools): the tree view, scrubber, audio
// and value-converter types that the timeline views name, with only the members they call.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    public class BraverenTreeView : TreeView
    {
        /// <summary>What a drag of the tree's items may take, as DragFlags bits.</summary>
        public int AllowDragFlags { get; set; } = (int)(DragFlags.AllowCopy | DragFlags.AllowMove);

        /// <summary>What a drag of the tree's items carries: the item and the list it is in.</summary>
        public class BraverenTreeViewDragData
        {
            public object Item { get; set; }
            public System.Collections.IList NodeItemsSource { get; set; }
        }

        /// <summary>The tree or tree item whose items hold the element's container.</summary>
        public ItemsControl GetParentNode(DependencyObject element)
        {
            DependencyObject parent = element == null ? null : System.Windows.Media.VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is ItemsControl))
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            return parent as ItemsControl ?? this;
        }

        public event EventHandler<CanDragEventArgs> CanDrag;
        public event EventHandler<DraggingEventArgs> BeginDrag;
        public event EventHandler<DropEventArgs> CanDrop;
        public event EventHandler<DropEventArgs> Dropped;
    }

    public class InspectorItemComboSlider : Control { }

    public enum AudioComboKnobClickedArea { Knob }

    public class AudioComboMouseButtonEventArgs : RoutedEventArgs
    {
        public int ClickCount { get; set; }
        public AudioComboKnobClickedArea ClickedArea { get; set; }
    }

    public class InspectorItemMutableAudioComboSliderA : Control
    {
        public void SetEditingState(bool isEditing) { }
    }

    /// <summary>Converts a value property's value to the double shown; the stand-in keeps it.</summary>
    public class ValuePropertyDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>How a scroll bar moves.</summary>
    public enum ScrollState { None, SmallIncrease, SmallDecrease, ViewportIncrease, ViewportDecrease, SetToMinimum, SetToMaximum }
}

namespace Braveren.AppFramework
{
    public delegate void FlushCache(object hint);

    /// <summary>The host's application-wide events, keyed by their delegate type.</summary>
    public static class PublicEvent
    {
        static readonly System.Collections.Generic.Dictionary<Type, Delegate> _handlers = new System.Collections.Generic.Dictionary<Type, Delegate>();

        public static void Attach<T>(T handler) where T : class
        {
            Delegate current;
            _handlers.TryGetValue(typeof(T), out current);
            _handlers[typeof(T)] = Delegate.Combine(current, handler as Delegate);
        }

        public static void Detach<T>(T handler) where T : class
        {
            Delegate current;
            if (_handlers.TryGetValue(typeof(T), out current))
                _handlers[typeof(T)] = Delegate.Remove(current, handler as Delegate);
        }
    }
}

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
    public delegate void SurroundChangingHandler();

    /// <summary>
    /// The surround panner: the pan position (x, y) and the LFE level, both bound two-way; its
    /// events tell when a drag of either starts and stops.
    /// </summary>
    public class SurroundControl : Control
    {
        public static readonly DependencyProperty PannerPositionProperty = DependencyProperty.Register("PannerPosition", typeof(Point), typeof(SurroundControl), new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty LfeValueProperty = DependencyProperty.Register("LfeValue", typeof(double), typeof(SurroundControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Point PannerPosition { get { return (Point)GetValue(PannerPositionProperty); } set { SetValue(PannerPositionProperty, value); } }
        public double LfeValue { get { return (double)GetValue(LfeValueProperty); } set { SetValue(LfeValueProperty, value); } }

        public event SurroundChangingHandler PannerPositionStartChanging;
        public event SurroundChangingHandler PannerPositionStopChanging;
        public event SurroundChangingHandler LfeValueStartChanging;
        public event SurroundChangingHandler LfeValueStopChanging;
    }
}

namespace Braveren.AppFramework.Mwf { public class MwfPlaceholder { } }
namespace Braveren.AppFramework.Mwf.Command { public class CommandPlaceholder { } }
