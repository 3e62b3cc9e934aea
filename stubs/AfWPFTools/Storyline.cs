// Stand-in for the host application's WPF framework as the navigator, the storyline and the
// chapter markers call it: the selection model and its adorner, the soft scroll viewer, cursors
// and the trace categories, with only the members the components call.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>The items selected in a view, and the rounds of selection changes.</summary>
    public class SelectionModel<T> : Model
    {
        readonly ObservableCollection<T> _selectedItems = new ObservableCollection<T>();

        public event EventHandler SelectionChanged;
        public event EventHandler SelectionChangeEnded;
        public event EventHandler SingleItemReselected;

        public IList<T> SelectedItems { get { return _selectedItems; } }

        public bool IsSelected(T item)
        {
            return _selectedItems.Contains(item);
        }

        public void AddItem(T item)
        {
            if (_selectedItems.Contains(item))
                return;
            _selectedItems.Add(item);
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        public void RemoveItem(T item)
        {
            if (!_selectedItems.Remove(item))
                return;
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>The keys that move the selection of a selection adorner.</summary>
    public enum SelectionAdornerNavigationPoint { Left, Right, Up, Down, First, Last }

    /// <summary>What a selection adorner asks of the view it selects in.</summary>
    public interface ISelectionInfo<TVisual, TItem>
    {
        IEnumerable<TItem> GetItemsInRange(TVisual beginElement, TItem beginItem, TVisual endElement, TItem endItem);
        IEnumerable<TItem> GetAllItems();
        IEnumerable<TItem> GetItemsInRect(Rect rect);
        IEnumerable<TItem> GetSelectableItems(TVisual testElement, HitTestParameters adornedParam, HitTestParameters hitParam);
        void Navigate(TVisual originElement, TItem originItem, SelectionAdornerNavigationPoint nav, object param, out TVisual visual, out TItem item);
    }

    /// <summary>Turns mouse and keys on an element into changes of a selection model.</summary>
    public class SelectionAdorner<TVisual, TItem>
    {
        public SelectionAdorner(FrameworkElement element, ISelectionInfo<TVisual, TItem> info, SelectionModel<TItem> selectionModel) { }

        public bool EnableSelectionChangeEndedAfterDragging { get; set; }
        public bool IsLassoEnabled { get; set; }

        public void Detach() { }
    }

    /// <summary>A cursor kept in the application's resources.</summary>
    public class CursorHelper
    {
        public Cursor Cursor { get; set; }

        /// <summary>Frees a cursor made from a file; the stand-in makes none, so it frees nothing.</summary>
        public static void DeleteCursor(Cursor cursor) { }

        /// <summary>
        /// A cursor drawn from the element, its hot spot at x, y; the host renders it, the
        /// stand-in hands back the cross.
        /// </summary>
        public static Cursor CreateCursor(FrameworkElement element, double hotSpotX, double hotSpotY, bool disposeBitmap)
        {
            return Cursors.Cross;
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>Where the mouse is over an element.</summary>
    public static class MouseUtil
    {
        public static Point GetPosition(Visual relativeTo)
        {
            return Mouse.GetPosition(relativeTo as IInputElement);
        }
    }
}

namespace Braveren.AppFramework.WPF.Converters { public class ConvertersPlaceholder { } }

namespace Braveren.AppFramework.WPF
{
    /// <summary>Compares doubles with the tolerance of layout arithmetic.</summary>
    public static class DoubleUtil
    {
        const double Epsilon = 2.2204460492503131e-016;

        public static bool AreClose(this double value1, double value2)
        {
            if (value1 == value2)
                return true;
            double delta = value1 - value2;
            double tolerance = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * Epsilon;
            return -tolerance < delta && tolerance > delta;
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
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>A control that follows the property changes of the model in its DataContext.</summary>
    public interface IModelChangeTrackerTarget<T> where T : FrameworkElement
    {
        Func<bool> CanDragCallback { get; }
        ModelChangeTracker<T> ChangeTracker { get; }
    }

    /// <summary>Hands the property changes of a control's DataContext model to a handler, whichever model it holds.</summary>
    public class ModelChangeTracker<T> where T : FrameworkElement
    {
        readonly System.ComponentModel.PropertyChangedEventHandler _handler;

        /// <summary>Readies the tracking of the controls of type T.</summary>
        public static void Init() { }

        public ModelChangeTracker(T target, System.ComponentModel.PropertyChangedEventHandler handler)
        {
            _handler = handler;
            target.DataContextChanged += OnDataContextChanged;
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            System.ComponentModel.INotifyPropertyChanged oldModel = e.OldValue as System.ComponentModel.INotifyPropertyChanged;
            if (oldModel != null)
                oldModel.PropertyChanged -= _handler;
            System.ComponentModel.INotifyPropertyChanged newModel = e.NewValue as System.ComponentModel.INotifyPropertyChanged;
            if (newModel != null)
                newModel.PropertyChanged += _handler;
        }
    }

    /// <summary>The scrolling of a panel, which its owner may step in its own units.</summary>
    public class SoftScrollInfo : DependencyObject
    {
        public double HorizontalOffset { get; private set; }

        public void SetHorizontalOffset(double offset)
        {
            HorizontalOffset = Math.Max(0, offset);
        }

        public virtual void LineLeft() { }
        public virtual void LineRight() { }
    }

    /// <summary>A scroll viewer that scrolls smoothly unless asked to jump.</summary>
    public class SoftScrollViewer : ScrollViewer
    {
        public void ScrollToHorizontalOffsetHard(double offset)
        {
            ScrollToHorizontalOffset(offset);
        }
    }
}
