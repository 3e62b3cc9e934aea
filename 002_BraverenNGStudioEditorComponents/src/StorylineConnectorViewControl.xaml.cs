using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for StorylineConnectorViewControl.xaml: the element of a
    /// StorylineConnectorView, bound to the view and so to its storyline (top) and timeline
    /// (bottom) pins.
    /// </summary>
    public partial class StorylineConnectorViewControl : UserControl
    {
        public StorylineConnectorViewControl()
        {
            InitializeComponent();
        }
    }
}
