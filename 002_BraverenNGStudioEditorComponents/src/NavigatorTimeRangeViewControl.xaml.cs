/*
 * User control for the navigator time range, built around a given model.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for NavigatorTimeRangeView.xaml
    /// </summary>
    public partial class NavigatorTimeRangeViewControl : UserControl
    {
        public NavigatorTimeRangeViewControl(IModel model)
        {
            // Assigned before InitializeComponent, so the model is already the data context when
            // the XAML content loads.
            DataContext = model;
            InitializeComponent();
        }
    }
}
