using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.AppFramework.Errors;

using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.TimelineComponents.TimelineNoteEditor;
using Braveren.NGStudio.EditorComponents.UndoRedoCommand;
using Braveren.NGStudio.General.ErrorManager;
using Braveren.NGStudio.General.Log;
using Braveren.NGStudio.UxpPlatform.Interface;
using Braveren.NGStudio.General.Extensions;
using Braveren.NGStudio.General.Util;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Implements the TimelinePanoramaEditControl. Shows the panorama 
	/// settings in an accordion
	/// </summary>
	public partial class TimelinePanoramaEditControl : UserControl
	{
		#region Constructors

		/// <summary>
		/// InitializeComponent must run first; it builds the XAML tree, including the accordion
		/// named accordin.
		/// </summary>
		public TimelinePanoramaEditControl()
		{
			InitializeComponent();
		}
		#endregion Constructors

		#region Event Handlers

		/// <summary>
		/// Click is routed and bubbles; setting Handled stops ancestors such as the accordion
		/// header from also reacting to the button press, so a click on the header button does not
		/// toggle its section.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Mark the click as handled so it does not bubble further.
			e.Handled = true;
		}

		#endregion Event Handlers
	}
}
