/*
 * User control for the transport preview whose code only loads its XAML content.
 * TransportViewPreview creates it and sets its DataContext.
 */
using System.Windows.Controls;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Interaktionslogik für TransportViewPreview.xaml
    /// </summary>
    public partial class TransportControlPreview : UserControl
    {
        public TransportControlPreview()
        {
            InitializeComponent();
        }
    }
}
