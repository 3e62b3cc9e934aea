/*
 * Code-behind for a Grid-based trim editor transport control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TrimEditorTransportControl : Grid
    {
        public TrimEditorTransportControl()
        {
            InitializeComponent();
        }
    }
}
