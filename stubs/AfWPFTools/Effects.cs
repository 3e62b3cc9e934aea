// Stand-in for the host application's WPF framework: the visual tree search, as the effect
// editor's controls call it.
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public static class VisualTree
    {
        /// <summary>The nearest visual ancestor of type T, starting with the element itself.</summary>
        public static T FindParent<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = VisualTreeHelper.GetParent(element);
            return element as T;
        }

        /// <summary>The first visual descendant (depth first) of type T.</summary>
        public static T FindChild<T>(DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; element != null && i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                T found = child as T ?? FindChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The first visual descendant (depth first) with the given name.</summary>
        public static DependencyObject FindChild(DependencyObject element, string name)
        {
            for (int i = 0; element != null && i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                FrameworkElement named = child as FrameworkElement;
                if (named != null && named.Name == name)
                    return child;
                DependencyObject found = FindChild(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
