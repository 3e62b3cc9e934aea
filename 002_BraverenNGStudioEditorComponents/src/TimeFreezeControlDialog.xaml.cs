/*
 * Shows a modal dialog for entering a duration and returns that duration aligned to the frame
 * step. GetDuration creates the window, centers it on the pointer over the main window, and seeds
 * the time control with the given duration and frame rate. After ShowDialog returns, it reads the
 * entered time. The OK and Cancel handlers set DialogResult, which closes the window and decides
 * whether a value is returned.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimeFreezeControlDialog.xaml
    /// </summary>
    public partial class TimeFreezeControlDialog : BraverenWindow
    {
        public TimeFreezeControlDialog()
        {
            InitializeComponent();
        }

        public static MTime GetDuration(MTime duration, double FrameRate)
        {
            var dlg = new TimeFreezeControlDialog();
            // The pointer position relative to the main window is converted through
            // Screen.PointToNormalizedScreen before it is used as the dialog's center.
            Point pos = Screen.PointToNormalizedScreen(Application.Current.MainWindow, Mouse.GetPosition(Application.Current.MainWindow));
            dlg.Owner = Application.Current.MainWindow;
            // Subtracting half the width and half the height places the dialog's center under the
            // pointer.
            dlg.Left = pos.X - dlg.Width/2;
            dlg.Top = pos.Y - dlg.Height/2;
            dlg.timeControl.Time = duration;
            dlg.timeControl.FrameRate = FrameRate;
            if (dlg.ShowDialog() == true)
            {
                if (dlg.timeControl.Time > new MTime(0.0))
                {
                    var newDuration = new MTime((double)dlg.timeControl.Time);
                    // Aligns to a step of one frame's duration, for example 0.04 seconds at 25
                    // fps.
                    newDuration.Align(1.0/FrameRate);
                    return newDuration;
                }
                else if (dlg.timeControl.Time == new MTime(0.0))
                {
                    // An entry of zero becomes one frame, so an accepted dialog never yields a
                    // zero-length duration.
                    var newDuration = new MTime(1.0 / FrameRate);
                    newDuration.Align(1.0 / FrameRate);            //frame align just to make sure
                    return newDuration;
                }            
            }
            // Reached on Cancel, when the window is closed without a result, or when a negative
            // time is entered.
            return MTime.Unassigned;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        private void BraverenWindow_Closing(object sender, CancelEventArgs e)
        {
            
        }
    }
}
