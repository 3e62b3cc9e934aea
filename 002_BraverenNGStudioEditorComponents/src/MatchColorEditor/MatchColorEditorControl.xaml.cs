using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents.MatchColorEditor
{
    /// <summary>
    /// Interaction logic for MatchColorEditorControl.xaml: the inputs' thumbnails, the reference
    /// and target previews and the editor's bottom bar.
    /// </summary>
    public partial class MatchColorEditorControl : UserControl
    {
        public MatchColorEditorControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ViewProperty =
            DependencyProperty.Register("View", typeof(IView), typeof(MatchColorEditorControl), new FrameworkPropertyMetadata(null));

        public IView View
        {
            get { return (IView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }
    }
}
