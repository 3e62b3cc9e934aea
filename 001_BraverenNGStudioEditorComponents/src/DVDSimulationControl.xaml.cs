/*
 * User control whose code-behind does nothing beyond loading its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public partial class DVDSimulationControl : UserControl
    {
        public DVDSimulationControl()
        {
            InitializeComponent();
        }
    }
}
