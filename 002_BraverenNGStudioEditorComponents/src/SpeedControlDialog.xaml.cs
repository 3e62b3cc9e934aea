using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public partial class SpeedControlDialog : BraverenWindow
	{
		/// <summary>
		/// The panel takes int indices. In an unchecked cast, a uint above int.MaxValue wraps to a
		/// negative number.
		/// </summary>
		public SpeedControlDialog(uint trackIndex, uint clipIndex) 
		{
			InitializeComponent();

			this.speedControl.TrackIndex = (int) trackIndex;
			this.speedControl.ClipIndex = (int) clipIndex;
		}

		/// <summary>
		/// Shows this module in a modal dialog box
		/// </summary>
		/// <param name="dataContext">Datacontext to pass to the newly created dialog box.
		/// This control will be the datacontext of this module. Specify null to force this control
		/// to inherit the dataContext from the dialog box.</param>
		static public void RunDialog(object dataContext, uint trackIndex, uint clipIndex)
		{
			// ShowDialog blocks until the dialog closes. Owner keeps it above the main window.
			SpeedControlDialog dialog = new SpeedControlDialog(trackIndex, clipIndex);

			dialog.DataContext = dataContext;
			dialog.Owner = Application.Current.MainWindow;

			dialog.ShowDialog();
		}

		void Cancel()
		{
			this.DialogResult = false;
		}
		void DoIt()
		{
			// The effect is applied before DialogResult is set, because setting DialogResult on a
			// modal window closes it.
			this.speedControl.ApplySpeedEffect(EditActionType.DoIt);
			this.DialogResult = true;
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			DoIt();
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Cancel();
		}

		private void resetButton_Click(object sender, RoutedEventArgs e)
		{
			// Resets only the panel. The dialog stays open and nothing is applied until OK.
			this.speedControl.Reset();
		}
	}
}
