/*
 * A scene list that wraps each scene in a SceneListBoxItem. It deletes the selected scenes, either
 * on the Delete key or from a context menu item, through the ScenesList bound as ItemsSource.
 */
#region Using directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaction logic for ScenesViewControl.xaml
    /// </summary>
    public partial class ScenesViewControl : ScenesViewControlBase
    {
        public ScenesViewControl()
        {
            InitializeComponent();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SceneListBoxItem();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The base runs first, so the list's own key handling applies before Delete is
            // checked.
            base.OnKeyDown(e);
            if ((ItemsSource != null) && (e.Key == Key.Delete))
            {
                (ItemsSource as ScenesList).DeleteSelectedScenes();
                // Marked handled so Delete does not bubble on to parent elements.
                e.Handled = true;
            }
        }

        private void scenesDeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // With no ItemsSource the click does nothing and stays unhandled.
            if (ItemsSource != null)
            {
                (ItemsSource as ScenesList).DeleteSelectedScenes();
                e.Handled = true;
            }
        }
    }
}
