/*
 * Grid-derived transport control whose only code loads its XAML layout through
 * InitializeComponent; everything it shows is declared in that markup.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TFPEditorTransportControl.xaml
    /// </summary>
    public partial class TFPEditorTransportControl : Grid
    {
        public TFPEditorTransportControl()
        {
            InitializeComponent();
        }
    }
}
