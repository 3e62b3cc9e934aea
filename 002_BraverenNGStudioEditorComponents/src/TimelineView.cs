using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// The timeline: the view TimelineViewFactory builds for a TimelineModel, over
	/// TimelineViewControl. It is also the timeline's (bottom) pin of the storyline connector.
	/// </summary>
	public class TimelineView : View, IPublicInterface, IViewRangeConnectionPin<MTime>
	{
		/// <summary>
		/// Null once Shutdown has run.
		/// </summary>
		private TimelineViewControl _UserControl;

		// The connected range, and its ends as screen points on the timeline's top edge
		private MTime _connectionStartValue;
		private MTime _connectionEndValue;
		private Point _connectionStart;
		private Point _connectionEnd;

		// Indicates whether the points follow the timeline's layout
		private bool _isConnected = false;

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
				Disconnect();
				_UserControl.Shutdown();
				_UserControl.DataContext = null;
				_UserControl = null;
			}
			base.Shutdown();
		}
	
		////////////////////////////////////////////
		// IViewRangeConnectionPin<MTime>, as the storyline view implements it

		private BasicTimelineControl Timeline
		{
			get { return _UserControl.basicTimelineControl; }
		}

		/// <summary>
		/// The screen point of the connected range's start.
		/// </summary>
		public Point ConnectionStart
		{
			get { return _connectionStart; }
			private set
			{
				if (!_connectionStart.Equals(value))
				{
					_connectionStart = value;
					OnPropertyChanged("ConnectionStart");
				}
			}
		}

		/// <summary>
		/// The screen point of the connected range's end.
		/// </summary>
		public Point ConnectionEnd
		{
			get { return _connectionEnd; }
			private set
			{
				if (!_connectionEnd.Equals(value))
				{
					_connectionEnd = value;
					OnPropertyChanged("ConnectionEnd");
				}
			}
		}

		private void NotifyConnectionChanged()
		{
			ConnectionStart = TranslateValue(_connectionStartValue);
			ConnectionEnd = TranslateValue(_connectionEndValue);
		}

		private void OnTimelineLayoutUpdated(object sender, EventArgs e)
		{
			NotifyConnectionChanged();
		}

		/// <summary>
		/// The first range makes the points follow the timeline's layout (scrolling and zooming
		/// lay it out again); later calls only refresh the points.
		/// </summary>
		public void SetConnectionRange(MTime startValue, MTime endValue)
		{
			_connectionStartValue = startValue;
			_connectionEndValue = endValue;
			if (!_isConnected)
			{
				_isConnected = true;
				Timeline.LayoutUpdated += OnTimelineLayoutUpdated;
			}
			NotifyConnectionChanged();
		}

		public void Disconnect()
		{
			_isConnected = false;
			// After Shutdown the control is gone and nothing is hooked any more.
			if (_UserControl != null)
			{
				Timeline.LayoutUpdated -= OnTimelineLayoutUpdated;
			}
		}

		/// <summary>
		/// The timeline scrolls at once through its model's visible start, so it is always ready.
		/// </summary>
		public bool CheckSyncReady(Action syncReadyCallback)
		{
			return true;
		}

		/// <summary>
		/// Scrolls the timeline so that the time lands at the screen point's X: the visible start
		/// moves by the time between the value and the time now drawn at that X.
		/// </summary>
		public void SyncValue(MTime value, Point p)
		{
			if (Timeline.IsVisible && TranslateValue(value).X != p.X)
			{
				((TimelineModel)_UserControl.SequenceModel).VisibleStartTime += (double)value - Timeline.GetTimeFromX(Timeline.PointFromScreen(p).X);
			}
			if (_isConnected)
			{
				NotifyConnectionChanged();
			}
		}

		private Point TranslateValue(MTime value)
		{
			bool bOutOfView;
			return TranslateValue(value, out bOutOfView);
		}

		/// <summary>
		/// The screen point of the time on the timeline's top edge; a hidden timeline gives a
		/// default point, out of view.
		/// </summary>
		public Point TranslateValue(MTime value, out bool bOutOfView)
		{
			bOutOfView = true;

			if (!Timeline.IsVisible)
			{
				return new Point();
			}

			bOutOfView = Timeline.VisibleStartTime > (double)value || Timeline.VisibleEndTime < (double)value;

			// Whole pixels, so sub-pixel changes don't move the points.
			return Timeline.PointToScreen(new Point(Math.Truncate(Timeline.GetXFromTime(value)), 0));
		}
	}
}
