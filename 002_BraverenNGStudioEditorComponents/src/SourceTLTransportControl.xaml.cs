/*
 * Code-behind for a user control whose only logic is loading its XAML-defined layout when
 * constructed.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for SourceTLTransportControl.xaml
    /// </summary>
    public partial class SourceTLTransportControl : UserControl
    {
        public SourceTLTransportControl()
        {
            InitializeComponent();
        }
    }
}
