/*
 * WPF user control whose code-behind only loads its XAML-defined content on construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for MaskSourcePreview.xaml
    /// </summary>
    public partial class MaskSourcePreview : UserControl
    {
        public MaskSourcePreview()
        {
            // Builds the XAML visual tree; named elements stay null before this call.
            InitializeComponent();
        }
    }
}
