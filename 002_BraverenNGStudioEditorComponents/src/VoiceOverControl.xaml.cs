using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The voice-over tool's controls; VoiceOverView sets itself as their DataContext.
    /// </summary>
    public partial class VoiceOverControl : UserControl
    {
        public VoiceOverControl()
        {
            InitializeComponent();
        }
    }
}
