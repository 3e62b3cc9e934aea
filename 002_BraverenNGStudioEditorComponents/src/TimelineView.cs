using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// The timeline: the view TimelineViewFactory builds for a TimelineModel, over
	/// TimelineViewControl.
	/// </summary>
	public class TimelineView : View, IPublicInterface
	{
		/// <summary>
		/// Null once Shutdown has run.
		/// </summary>
		private TimelineViewControl _UserControl;

		public TimelineView(IModel model)
		{
			_UserControl = new TimelineViewControl(model);
		}

		public override string ViewName
		{
			get { return "Timeline"; }
		}

		public override IModel Model
		{
			set
			{
				base.Model = value;
				_UserControl.DataContext = Model;
			}
		}

		public override FrameworkElement UIElement
		{
			get { return _UserControl; }
		}

		/// <summary>
		/// The control lets go of the model and shuts its timeline down before the base shutdown.
		/// </summary>
		public override void Shutdown()
		{
			if (_UserControl != null)
			{
				_UserControl.Shutdown();
				_UserControl.DataContext = null;
				_UserControl = null;
			}
			base.Shutdown();
		}
	}
}
