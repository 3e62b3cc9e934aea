using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The control of a preview view: the player inlay with the no-preview message under it, the
    /// transport ruler and the transport, each bound to the view's nested view.
    /// </summary>
    public partial class GenericPreviewControl : UserControl
    {
        public GenericPreviewControl()
        {
            InitializeComponent();
        }
    }
}
