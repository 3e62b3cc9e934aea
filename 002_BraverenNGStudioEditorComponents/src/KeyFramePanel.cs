using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Shows a ViewKeyFrameList as a level line over the span StartTime..EndTime (value 0 at the
	/// bottom, 1 at the top) and turns the mouse into the list's actions, which its owner turns into
	/// edit actions: dragging a keyframe is Move (with the shift since the press), dragging the line
	/// elsewhere is Adjust, and a click does what the owner answers to the list's
	/// OnAskForFaderKeyType for that position: Add, Adjust, RemoveSingleKeyFrame, or Move (only
	/// dragging allowed there, so the click does nothing). Drag steps are simulated; the release
	/// commits.
	/// </summary>
	public class KeyFramePanel : FrameworkElement
	{
		/// <summary>
		/// Distance in pixels within which the mouse hits a keyframe or starts a drag.
		/// </summary>
		private const double SNAP_PIXELS = 4;
		private const double KEY_RADIUS = 3;

		private ViewKeyFrame _dragKeyFrame;
		private MTime _mouseDownTime;
		private bool _isMouseDown;
		private bool _isDragging;

		public static readonly DependencyProperty KeyFrameListProperty =
			DependencyProperty.Register("KeyFrameList", typeof(ViewKeyFrameList), typeof(KeyFramePanel),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnKeyFrameListChanged));

		public static readonly DependencyProperty StartTimeProperty =
			DependencyProperty.Register("StartTime", typeof(MTime), typeof(KeyFramePanel),
				new FrameworkPropertyMetadata(MTime.Zero, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty EndTimeProperty =
			DependencyProperty.Register("EndTime", typeof(MTime), typeof(KeyFramePanel),
				new FrameworkPropertyMetadata(MTime.Zero, FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty StrokeProperty =
			DependencyProperty.Register("Stroke", typeof(Brush), typeof(KeyFramePanel),
				new FrameworkPropertyMetadata(Brushes.Yellow, FrameworkPropertyMetadataOptions.AffectsRender));

		public ViewKeyFrameList KeyFrameList
		{
			get { return (ViewKeyFrameList)GetValue(KeyFrameListProperty); }
			set { SetValue(KeyFrameListProperty, value); }
		}

		public MTime StartTime
		{
			get { return (MTime)GetValue(StartTimeProperty); }
			set { SetValue(StartTimeProperty, value); }
		}

		public MTime EndTime
		{
			get { return (MTime)GetValue(EndTimeProperty); }
			set { SetValue(EndTimeProperty, value); }
		}

		public Brush Stroke
		{
			get { return (Brush)GetValue(StrokeProperty); }
			set { SetValue(StrokeProperty, value); }
		}

		private static void OnKeyFrameListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			KeyFramePanel panel = (KeyFramePanel)d;
			if (e.OldValue != null)
				((ViewKeyFrameList)e.OldValue).CollectionChanged -= panel.OnKeyFramesChanged;
			if (e.NewValue != null)
				((ViewKeyFrameList)e.NewValue).CollectionChanged += panel.OnKeyFramesChanged;
		}

		private void OnKeyFramesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			InvalidateVisual();
		}

		#region Mapping

		private double Span
		{
			get { return EndTime - StartTime; }
		}

		private double GetX(MTime time)
		{
			return Span > 0 ? (time - StartTime) / Span * ActualWidth : 0;
		}

		private MTime GetTime(double x)
		{
			return ActualWidth > 0 ? StartTime + x * Span / ActualWidth : StartTime;
		}

		private double GetY(double value)
		{
			return (1 - value) * ActualHeight;
		}

		private double GetLevel(double y)
		{
			return ActualHeight > 0 ? Math.Min(1, Math.Max(0, 1 - y / ActualHeight)) : 0;
		}

		private MTime SnapTime
		{
			get { return ActualWidth > 0 ? new MTime(SNAP_PIXELS * Span / ActualWidth) : MTime.Zero; }
		}

		#endregion

		protected override void OnRender(DrawingContext dc)
		{
			ViewKeyFrameList list = KeyFrameList;
			if (list == null || ActualWidth <= 0 || ActualHeight <= 0)
				return;

			Pen pen = new Pen(Stroke, 1);
			// Before the first and after the last keyframe the level stays at that keyframe's value;
			// without keyframes it is the reset value.
			Point last = new Point(0, GetY(list.Count > 0 ? list[0].Value : list.ResetValue));
			foreach (ViewKeyFrame keyFrame in list)
			{
				Point p = new Point(GetX(keyFrame.Time), GetY(keyFrame.Value));
				dc.DrawLine(pen, last, p);
				last = p;
			}
			dc.DrawLine(pen, last, new Point(ActualWidth, last.Y));

			foreach (ViewKeyFrame keyFrame in list)
			{
				dc.DrawEllipse(Stroke, null, new Point(GetX(keyFrame.Time), GetY(keyFrame.Value)), KEY_RADIUS, KEY_RADIUS);
			}
		}

		/// <summary>
		/// The keyframe of the list within snap distance of the point; null for none.
		/// </summary>
		public ViewKeyFrame GetKeyFrameFromMousePosition(Point p)
		{
			ViewKeyFrameList list = KeyFrameList;
			if (list == null)
				return null;

			double snapValue = ActualHeight > 0 ? SNAP_PIXELS / ActualHeight : 0;
			return list.GetKeyFrameFromTimeAndValue(GetTime(p.X), SnapTime, GetLevel(p.Y), snapValue);
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			ViewKeyFrameList list = KeyFrameList;
			if (list == null)
				return;

			Point p = e.GetPosition(this);
			_mouseDownTime = GetTime(p.X);
			double snapValue = ActualHeight > 0 ? SNAP_PIXELS / ActualHeight : 0;
			_dragKeyFrame = list.GetKeyFrameFromTimeAndValue(_mouseDownTime, SnapTime, GetLevel(p.Y), snapValue);
			_isMouseDown = true;
			_isDragging = false;
			CaptureMouse();
			e.Handled = true;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!_isMouseDown)
				return;

			Point p = e.GetPosition(this);
			if (!_isDragging && Math.Abs(GetX(GetTime(p.X)) - GetX(_mouseDownTime)) < SNAP_PIXELS)
				return;

			_isDragging = true;
			RaiseDragAction(p, EditActionType.Simulate);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			if (!_isMouseDown)
				return;

			_isMouseDown = false;
			ReleaseMouseCapture();
			Point p = e.GetPosition(this);
			if (_isDragging)
			{
				_isDragging = false;
				RaiseDragAction(p, EditActionType.DoIt);
			}
			else
			{
				ViewKeyFrameList list = KeyFrameList;
				MTime position = _mouseDownTime;
				ViewKeyFrameListAction action = list.OnAskForFaderKeyType(ref position, SnapTime);
				if (action != ViewKeyFrameListAction.Move)
				{
					list.OnActionEvent(action, position, MTime.Zero, GetLevel(p.Y), EditActionType.DoIt);
				}
			}
			_dragKeyFrame = null;
			e.Handled = true;
		}

		private void RaiseDragAction(Point p, EditActionType actionType)
		{
			ViewKeyFrameList list = KeyFrameList;
			if (list == null)
				return;

			if (_dragKeyFrame != null)
			{
				list.OnActionEvent(ViewKeyFrameListAction.Move, _dragKeyFrame.Time, GetTime(p.X) - _mouseDownTime, GetLevel(p.Y), actionType);
			}
			else
			{
				list.OnActionEvent(ViewKeyFrameListAction.Adjust, GetTime(p.X), MTime.Zero, GetLevel(p.Y), actionType);
			}
		}
	}
}
