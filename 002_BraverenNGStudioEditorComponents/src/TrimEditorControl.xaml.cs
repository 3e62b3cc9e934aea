/*
 * A Grid-based control with no state of its own. Its constructor only builds the layout declared
 * in the matching XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WpfSampleComponents;
using Braveren.NGStudio.EditorComponents.EditorUtilsTools;
using Braveren.NGStudio.EditorComponents.MediaBrowserComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Base;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TrimEditorControl : Grid
    {
        public TrimEditorControl()
        {
            InitializeComponent();
        }
    }
}
