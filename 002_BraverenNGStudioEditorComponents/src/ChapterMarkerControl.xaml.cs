using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for ChapterMarkerControl.xaml: the chapter track of a ChapterMarkerModel,
    /// laid out over the timeline's visible range.
    /// </summary>
    public partial class ChapterMarkerControl : UserControl
    {
        public ChapterMarkerControl(IModel model)
        {
            // The model is assigned before InitializeComponent, so bindings created from the XAML
            // see it from the start.
            DataContext = model;
            InitializeComponent();
        }
    }
}
