using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for StorylineViewControl.xaml: the element of a StorylineView, bound to
    /// the view. Its panel lays out the storyline model's items in a horizontal scroll viewer and
    /// keeps the model's visible range.
    /// </summary>
    internal partial class StorylineViewControl : UserControl
    {
        public StorylineViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The panel of the storyline items, where drags start and drops are placed.
        /// </summary>
        public GenericStorylinePanel Panel
        {
            get { return panel; }
        }
    }
}
