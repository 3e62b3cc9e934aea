/*
 * Shows a timeline for the model passed in and opens a resolution dialog on request. The model
 * becomes the DataContext, and ResolutionEditMode is bound to the model's property of that name.
 * When the value turns true, the dialog runs. A changed video format is applied as an edit action,
 * and the model's flag is then reset to false. Shutdown detaches the inner timeline control from
 * the model before shutting it down.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.WPF.Controls;
using Braveren.NGStudio.EditorComponents.Common;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for TimelineViewControl.xaml
	/// </summary>
	public partial class TimelineViewControl : UserControl
	{
		static public readonly DependencyProperty ResolutionEditModeProperty = DependencyProperty.Register("ResolutionEditMode", typeof(bool), typeof(TimelineViewControl),
				new UIPropertyMetadata(false, OnResolutionModeChanged));

		#region Life Cycle

		public TimelineViewControl(IModel model)
		{
			// Set before InitializeComponent so bindings declared in the XAML find the model as
			// soon as they are created.
			this.DataContext = model;

			this.InitializeComponent();

			// Forward ResolutionEditModeProperty from any model implementing IResolutionSettings to TimelineViewControl. 
			this.SetBinding(TimelineViewControl.ResolutionEditModeProperty, new Binding("ResolutionEditMode"));
		}

		#endregion  Life Cycle

		#region Public functions

		public void Shutdown()
		{
			// Bindings are cleared and the DataContext nulled before the inner Shutdown, so the
			// inner control no longer reads from the model.
			System.Windows.Data.BindingOperations.ClearAllBindings(this.basicTimelineControl);
			this.basicTimelineControl.DataContext = null;
			this.basicTimelineControl.Shutdown();
		}

		#endregion //Public functions

		#region Properties

		public SequenceModel SequenceModel
		{
			get
			{
				// Direct cast throws if the DataContext is not a SequenceModel, even though the
				// constructor accepts any IModel.
				return (SequenceModel)this.DataContext;
			}
		}

		/// <summary>
		/// ResolutionEditMode
		/// </summary>
		public bool ResolutionEditMode
		{
			get
			{
				return (bool)GetValue(ResolutionEditModeProperty);
			}
			set
			{
				SetValue(ResolutionEditModeProperty, value);
			}//set
		}
		#endregion Properties

		private static void OnResolutionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as TimelineViewControl).OnResolutionModeChanged(e);
		}

		private void OnResolutionModeChanged(DependencyPropertyChangedEventArgs e)
		{
			bool editmode = (bool)e.NewValue;

			// Only the change to true opens the dialog. A change back to false does nothing.
			if (editmode != (bool)e.OldValue)
			{
				if (editmode)
				{
					bool VideoFormatChanged = false;
					VideoFormat newVideoFormat = ResolutionControlDialog.RunDialog(this.SequenceModel.VideoFormat, this.SequenceModel, ref VideoFormatChanged);

					if (VideoFormatChanged)
					{
						SequenceModel.DoEditAction(Api.EditActions.SET_VIDEO_FORMAT, Api.EditActionType.DoIt,
											new EditActionParameterVideoFormat(newVideoFormat, true));
					}
					// Resetting the flag comes back through the binding as true→false, which the
					// handler ignores, so the next true opens the dialog again.
					if (SequenceModel as IResolutionSettings != null)
					{
						(SequenceModel as IResolutionSettings).ResolutionEditMode = false;
					}
				}
			}
		}        
	}
}
