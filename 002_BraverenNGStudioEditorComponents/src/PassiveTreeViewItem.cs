/*
 * Provides a TreeView whose item containers, at every nesting level, are PassiveTreeViewItem. Each
 * one overrides the left button press with an empty body, so the base TreeViewItem handling that
 * selects and focuses an item on click is skipped.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class PassiveTreeViewItem : TreeViewItem
    {

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Child items are built the same way, so nested items are passive as well.
        /// </summary>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new PassiveTreeViewItem();
        }
    }

    public class PassiveTreeView : TreeView
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new PassiveTreeViewItem();
        }
    }
}
