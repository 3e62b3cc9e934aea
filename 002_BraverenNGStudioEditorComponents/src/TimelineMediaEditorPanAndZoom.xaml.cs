/*
 * Code-behind whose start and end buttons ask the TimelineMediaEditorModel in the DataContext to
 * select its first or last frame.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelineMediaEditorPanAndZoom.xaml
    /// </summary>
    public partial class TimelineMediaEditorPanAndZoom : UserControl
    {
        public TimelineMediaEditorPanAndZoom()
        {
            InitializeComponent();
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // A null DataContext or one of any other type makes the click do nothing; the end
            // button behaves the same way.
            TimelineMediaEditorModel tmem = this.DataContext as TimelineMediaEditorModel;
            if (tmem != null)
            {
                tmem.SelectFirstFrame();
            }
        }

        private void EndBtn_Click(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel tmem = this.DataContext as TimelineMediaEditorModel;
            if(tmem != null)
            {
                tmem.SelectLastFrame();
            }
        }
    }
}
