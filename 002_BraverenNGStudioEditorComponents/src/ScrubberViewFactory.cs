using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Builds the insert scrubber of a timeline: the view asked for with the hint "ScrubberView".
	/// </summary>
	public class ScrubberViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			return new ScrubberView(model);
		}

		/// <summary>
		/// Only a TimelineModel (or a subclass) with the hint config "ScrubberView" is served.
		/// </summary>
		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (!typeof(TimelineModel).IsAssignableFrom(model.GetType()))
			{
				return MvRanking.None;
			}
			if (hint.config as string == "ScrubberView")
			{
				return MvRanking.High;
			}
			return MvRanking.None;
		}
	}

	/// <summary>
	/// An InsertScrubberControl that follows the model's insert scrubber time and visible range.
	/// </summary>
	public class ScrubberView : View, IPublicInterface
	{
		private InsertScrubberControl _UserControl;

		public ScrubberView(IModel model)
		{
			_UserControl = new InsertScrubberControl();
			_UserControl.DataContext = model;
			_UserControl.SetBinding(BasicScrollControl.ScrubberTimeProperty, new Binding("InsertScrubberTime"));
			_UserControl.SetBinding(BasicScrollControl.VisibleStartTimeProperty, new Binding("VisibleStartTime"));
			_UserControl.SetBinding(BasicScrollControl.VisibleTimespanProperty, new Binding("VisibleTimespan"));
		}

		public override string ViewName
		{
			get { return "Insert Scrubber"; }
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

		public override void Shutdown()
		{
			if (_UserControl != null)
			{
				_UserControl.DataContext = null;
				BindingOperations.ClearAllBindings(_UserControl);
				_UserControl = null;
			}
			base.Shutdown();
		}
	}
}
