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

    public class ScrubberControl : Control
    {
        public bool IsDragging { get; set; }
    }

    public class InspectorItemComboSlider : Control { }

    public static class MouseUtil
    {
        /// <summary>The mouse position relative to the element.</summary>
        public static Point GetPosition(System.Windows.Media.Visual visual)
        {
            return System.Windows.Input.Mouse.GetPosition(visual as IInputElement);
        }
    }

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
    /// <summary>Compares doubles within the rounding error of double arithmetic.</summary>
    public static class DoubleUtil
    {
        const double Epsilon = 2.2204460492503131e-016;

        public static bool AreClose(this double value1, double value2)
        {
            if (value1 == value2)
                return true;
            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            double delta = value1 - value2;
            return -eps < delta && eps > delta;
        }

        public static bool IsOne(this double value)
        {
            return Math.Abs(value - 1.0) < 10.0 * Epsilon;
        }

        public static bool IsZero(this double value)
        {
            return Math.Abs(value) < 10.0 * Epsilon;
        }
    }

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

    /// <summary>Measures a scope for the host's performance log; the stand-in measures nothing.</summary>
    public class GBMess : IDisposable
    {
        public GBMess(string user, string scope) { }

        public void Dispose() { }
    }
}

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
    public delegate void SurroundChangingHandler();

    public class SurroundControl : Control
    {
        public event SurroundChangingHandler PannerPositionStartChanging;
        public event SurroundChangingHandler PannerPositionStopChanging;
        public event SurroundChangingHandler LfeValueStartChanging;
        public event SurroundChangingHandler LfeValueStopChanging;
    }
}

namespace Braveren.AppFramework.Mwf { public class MwfPlaceholder { } }
namespace Braveren.AppFramework.Mwf.Command { public class CommandPlaceholder { } }
namespace Braveren.AFFExtend { public class AFFExtendPlaceholder { } }
namespace Braveren.AFFExtend.Utility { public class UtilityPlaceholder { } }
