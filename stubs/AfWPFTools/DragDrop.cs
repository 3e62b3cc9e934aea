// Stand-in for the host application's WPF framework: drag and drop helpers, the
// visual tree search and the drag feedback, with only the members the components call.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    [Flags]
    public enum DropFlags { None = 0, Copy = 1, Media = 2, File = 4, Text = 8, Storyline = 16, InsertBefore = 32, InsertAfter = 64, DropOnTarget = 128 }

    [Flags]
    public enum DragFlags { None = 0, AllowCopy = 1, AllowMove = 2 }

    /// <summary>Reads and writes the formats of drag-and-drop and clipboard data.</summary>
    public static class DataObjectHelper
    {
        /// <summary>The data in the given format; null when the data is no data object or holds none.</summary>
        public static object GetData(object data, string format)
        {
            IDataObject dataObject = data as IDataObject;
            return dataObject != null && dataObject.GetDataPresent(format) ? dataObject.GetData(format) : null;
        }

        /// <summary>Puts the value in the data in the format.</summary>
        public static void SetData(DataObject data, string format, object value)
        {
            data.SetData(format, value);
        }

        /// <summary>Puts the value in the data without making it serializable.</summary>
        public static void SetDataNonSerialized(DataObject data, string format, object value)
        {
            data.SetData(format, value, false);
        }
    }

    public static class VisualTree
    {
        /// <summary>The nearest visual ancestor of type T, starting with the element itself.</summary>
        public static T FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = VisualTreeHelper.GetParent(element);
            return element as T;
        }

        /// <summary>The nearest visual ancestor assignable to T, starting with the element itself.</summary>
        public static T FindAssignableParent<T>(this DependencyObject element) where T : class
        {
            return FindAssignableParent(element, typeof(T)) as T;
        }

        /// <summary>The nearest visual ancestor assignable to the type, starting with the element itself.</summary>
        public static DependencyObject FindAssignableParent(DependencyObject element, Type type)
        {
            while (element != null && !type.IsInstanceOfType(element))
                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element;
        }

        /// <summary>The first visual descendant (depth first) assignable to T.</summary>
        public static T FindAssignableChild<T>(DependencyObject element) where T : class
        {
            for (int i = 0; element != null && i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? FindAssignableChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The first visual descendant (depth first) of type T.</summary>
        public static T FindChild<T>(DependencyObject element) where T : DependencyObject
        {
            return FindAssignableChild<T>(element);
        }

        /// <summary>
        /// The element or its nearest ancestor of the type (the visual parent, else the logical one,
        /// as for a popup's content), looked for below the nearest element of the stop type only;
        /// null when there is none.
        /// </summary>
        public static DependencyObject FindAncestorOrSelf(DependencyObject element, Type type, Type stopType)
        {
            while (element != null && !type.IsInstanceOfType(element))
            {
                if (stopType.IsInstanceOfType(element))
                    return null;
                DependencyObject parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }
            return element;
        }

        public static T FindAncestorOrSelf<T, TStop>(DependencyObject element) where T : DependencyObject
        {
            return FindAncestorOrSelf(element, typeof(T), typeof(TStop)) as T;
        }

        /// <summary>The first visual descendant (depth first) with the given name.</summary>
        public static FrameworkElement FindChild(this DependencyObject element, string name)
        {
            for (int i = 0; element != null && i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                FrameworkElement named = child as FrameworkElement;
                if (named != null && named.Name == name)
                    return named;
                FrameworkElement found = FindChild(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class BraverenPassiveListBoxItem : ListBoxItem { }

    /// <summary>The picture of the dragged element that follows the mouse.</summary>
    public class DragFeedbackControl : FrameworkElement
    {
        /// <summary>The most elements a feedback of several elements shows.</summary>
        public const int PreferredMaximumNumberOfUIElements = 5;

        public DragFeedbackControl(UIElement element) { }

        /// <summary>A picture of several dragged elements, in the given number of rows.</summary>
        public DragFeedbackControl(System.Collections.Generic.IList<UIElement> elements, int rows) { }

        public DragFeedbackControl(System.Collections.Generic.IList<UIElement> elements, int rows, bool showCount) { }
    }
}
