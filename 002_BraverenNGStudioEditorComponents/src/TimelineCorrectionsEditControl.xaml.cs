/*
 * Code-behind for the timeline corrections editor: on load it opens the first accordion section
 * once per model, and it stops button clicks from going further.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelineCorrectionsEditControl.xaml
    /// </summary>
    public partial class TimelineCorrectionsEditControl : UserControl
    {
        public TimelineCorrectionsEditControl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            TimelineMediaEditorModel tmem = this.DataContext as TimelineMediaEditorModel;
            if (tmem != null)
            {
                // FirstSwitchTime is cleared after use, so later loads of the same model keep the
                // section the user left selected.
                if (tmem.FirstSwitchTime)
                {
                    this.accordin.SelectedIndex = 0;
                    tmem.FirstSwitchTime = false;
                }
            }
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Marking the click handled ends its bubbling here, so ancestor elements don't receive
            // it.
            e.Handled = true;
        }
    }
}
