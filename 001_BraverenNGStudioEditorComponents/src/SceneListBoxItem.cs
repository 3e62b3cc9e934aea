/*
 * A scene list container that keeps its selection in step with the scene's IsSceneSelected
 * property and takes keyboard focus on mouse presses without stopping them.
 */
#region Using directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class SceneListBoxItem : ListBoxItem
    {
        public SceneListBoxItem()
        {
            DataContextChanged += SceneListBoxItem_DataContextChanged;
        }

        private void SceneListBoxItem_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The old binding is cleared first, so a reused container never writes selection into
            // its previous scene; a null data context leaves IsSelected unbound.
            BindingOperations.ClearBinding(this, IsSelectedProperty);
            if (e.NewValue != null)
            {
                // No Source is set, so the path resolves against the new DataContext; TwoWay lets
                // selection changes in the list reach the scene.
                Binding lBinding = new Binding();
                lBinding.Path = new PropertyPath("IsSceneSelected");
                lBinding.Mode = BindingMode.TwoWay;
                SetBinding(IsSelectedProperty, lBinding);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Focus is set inside the item's focus scope, and the base handler is not called.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this);
            // Left unhandled so the press keeps bubbling to the parent list.
            e.Handled = false;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), this);
            e.Handled = false;
        }
    }
}
