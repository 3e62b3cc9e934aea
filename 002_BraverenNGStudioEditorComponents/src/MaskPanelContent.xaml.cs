/*
 * Code-behind for a mask panel that passes link asset mode combo box changes to its
 * MaskEditorModel data context.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class MaskPanelContent : UserControl
    {
        public MaskPanelContent()
        {
            InitializeComponent();
        }

        private void linkAssetModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Equal added and removed counts skip an initial selection (nothing removed) and a
            // cleared one (nothing added), so only a swap between items reaches the model.
            if ((this.DataContext as MaskEditorModel) is { } model && e.AddedItems.Count == e.RemovedItems.Count)
            {
                // notify model to modify link asset mode.
                model.ModifyLinkAssetModeIndex(-2, false);
            }
        }
    }
}
