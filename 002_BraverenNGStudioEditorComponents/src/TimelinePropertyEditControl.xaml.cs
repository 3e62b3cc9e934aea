/*
 * A user control whose only logic is a button click handler that marks the routed Click event
 * handled.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelinePropertyEditControl.xaml
    /// </summary>
    public partial class TimelinePropertyEditControl : UserControl
    {
        public TimelinePropertyEditControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the event handled stops ancestors from receiving the bubbling Click unless they
        /// listen for handled events.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
    }
}
