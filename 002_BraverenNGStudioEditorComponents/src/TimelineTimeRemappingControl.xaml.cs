/*
 * Code-behind for a WPF control that shows the speed keyframes of its TimelineMediaEditorModel
 * DataContext as button items on KeyframeTimelinePanel, and lets the user drag an anchor thumb,
 * drag keyframes and use a context menu on them. It follows the model's PropertyChanged and
 * rebuilds the keyframe items whenever SpeedKeyframeList changes, except while a keyframe drag is
 * running. Keyframe drags turn pixel movement into time through the panel's VisibleTimespan /
 * ActualWidth and pass the model times relative to VisibleStartTime. The model then returns the
 * time at which the item is placed. Context menu entries are reached by position 0–4, so their
 * order in the XAML must match these handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for TimelineTimeRemappingControl.xaml
	/// </summary>
	public partial class TimelineTimeRemappingControl : UserControl
	{
		/// <summary>
		/// Keyframe item found under the pointer when the context menu last opened. Null means the
		/// menu opened on empty space, which allows create and paste instead of delete and copy.
		/// </summary>
		private Util.TimelineItem _curItem = null;
		/// <summary>
		/// Pointer position in KeyframeTimelinePanel coordinates at the previous drag step. Each
		/// step measures its movement from here and then moves this to the current position.
		/// </summary>
		private Point _lastPt = new Point();
		/// <summary>
		/// True only between a KeyframeThumb_DragStarted that found an item and the matching
		/// DragCompleted. It stops RefreshKeyframeTimelinePanel from clearing the dragged item and
		/// lets DealKeyframeDrag run.
		/// </summary>
		private bool _isKeyframeDragging = false;

		public TimelineTimeRemappingControl()
		{
			InitializeComponent();
		}


		public bool CanDelete
		{
			get { return _curItem != null; }
		}

		public bool CanCopy
		{
			get { return _curItem != null; }
		}


		public bool CanPaste
		{
			get
			{
				// pos and bMagicTime only satisfy the ref parameters of the model call, and their
				// results are discarded. CanCreate is checked first, so with a keyframe selected
				// the model is never queried.
				double pos = 0.0;
				bool bMagicTime = false;
				TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;
				return CanCreate && model.CanPasteSpeedKeyframe(ref pos, ref bMagicTime);
			}
		}

		public bool CanCreate
		{
			get
			{
				TimelineMediaEditorModel model = this.DataContext as TimelineMediaEditorModel;
				// Creating is allowed only when the menu opened away from any keyframe and the
				// model has speed keyframes enabled.
				return _curItem == null && model.SpeedKeyframesEnabled;
			}
		}

		#region events

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += OnModelPropertyChanged;
			}
			// The anchor item is measured in media frames, like every keyframe item built in
			// AddKeyframe.
			AnchorItem.SetValue(TimelinePanel.DurationTypeProperty, DurationTypeEnum.MediaFrames);
			AnchorTimelinePanel.InvalidateVisual();
			RefreshKeyframeTimelinePanel();
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged -= OnModelPropertyChanged;
			}
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			TimelineMediaEditorModel oldValue = e.OldValue as TimelineMediaEditorModel;
			if (oldValue != null)
			{
				oldValue.PropertyChanged -= OnModelPropertyChanged;
			}

			TimelineMediaEditorModel viewModel = e.NewValue as TimelineMediaEditorModel;
			if (viewModel != null)
			{
				viewModel.PropertyChanged += OnModelPropertyChanged;
			}
			RefreshKeyframeTimelinePanel();
		}

		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			if (viewModel == null)
				return;
			// These strings must match the model's property names exactly, or the view silently
			// stops updating.
			if (e.PropertyName == "SpeedKeyframeList")
			{
				keyframePanel.InvalidateVisual();
				RefreshKeyframeTimelinePanel();
			}
			else if (e.PropertyName == "BasedOnOriginalFrame")
			{
				// Both layouts end the scrubber grid at row 8: it starts at row 1 spanning 8 rows,
				// or at row 0 spanning 9.
				if (viewModel.BasedOnOriginalFrame)
				{
					scrubberGrid.SetValue(Grid.RowProperty, 1);
					scrubberGrid.SetValue(Grid.RowSpanProperty, 8);
				}
				else
				{
					scrubberGrid.SetValue(Grid.RowProperty, 0);
					scrubberGrid.SetValue(Grid.RowSpanProperty, 9);
				}
				scrubberGrid.InvalidateVisual();
			}
		}

		private void RefreshKeyframeTimelinePanel()
		{
			// Clearing the children during a drag would remove the item whose thumb is being
			// dragged.
			if (_isKeyframeDragging)
				return;
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			// The panel is rebuilt from scratch, with one item per ViewKeyFrame in list order. A
			// missing model or an empty list leaves it empty.
			KeyframeTimelinePanel.Children.Clear();
			if (viewModel != null && viewModel.SpeedKeyframeList.Count > 0)
			{
				foreach (ViewKeyFrame item in viewModel.SpeedKeyframeList)
				{
					AddKeyframe(item.Time);
				}
			}
			this.InvalidateVisual();
		}

		private void AddKeyframe(double time)
		{
			Util.TimelineItem timelineItem = new Util.TimelineItem();
			// This duration also sets the hit tolerance used in KeyframeThumb_DragStarted and
			// GetTimelineItem, which is half of it scaled by time per pixel.
			timelineItem.SetValue(TimelinePanel.DurationProperty, 20.0);
			timelineItem.SetValue(TimelinePanel.StartTimeProperty, time);
			timelineItem.SetValue(TimelinePanel.DurationTypeProperty, DurationTypeEnum.MediaFrames);
			timelineItem.IsLeftThumbVisible = false;
			timelineItem.IsRightThumbVisible = false;
			timelineItem.AllowMove = false;
			timelineItem.IsHighlighted = false;
			Button button = new Button();
			Style buttonStyle = FindResource("TimelineKeyframe_Style") as Style;
			button.Style = buttonStyle;
			// DealKeyframeDrag casts the sending Thumb's DataContext to a TimelineItem, so the
			// item is made the button's DataContext here.
			button.DataContext = timelineItem;
			timelineItem.Content = button;
			KeyframeTimelinePanel.Children.Add(timelineItem);
		}

		private void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			// IsAnchorDragging gates the delta and completed handlers. Capturing the mouse keeps
			// move events arriving after the pointer leaves the thumb.
			viewModel.IsAnchorDragging = true;
			Mouse.Capture(sender as IInputElement);
		}

		private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			if (!viewModel.IsAnchorDragging)
				return;
			Point pt = Mouse.GetPosition(AnchorTimelinePanel);
			// The anchor follows the absolute pointer position on the panel rather than summing
			// e.HorizontalChange.
			double time = AnchorTimelinePanel.GetTimeFromX(pt.X, AnchorTimelinePanel.ActualWidth);
			viewModel.AnchorPosition = time;
		}

		private void Thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			if (!viewModel.IsAnchorDragging)
				return;
			viewModel.IsAnchorDragging = false;
			Mouse.Capture(null);
			Point pt = Mouse.GetPosition(AnchorTimelinePanel);
			double time = AnchorTimelinePanel.GetTimeFromX(pt.X, AnchorTimelinePanel.ActualWidth);
			viewModel.AnchorPosition = time;
		}

		private void KeyframeThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			Point mpt = Mouse.GetPosition(KeyframeTimelinePanel);
			double ptTime = KeyframeTimelinePanel.GetTimeFromX(mpt.X, KeyframeTimelinePanel.ActualWidth);
			Util.TimelineItem item = null;
			// Takes the first item whose start time lies within checkRange of the pointer time.
			// For example, VisibleTimespan 1000 over ActualWidth 500 gives 2 per pixel, so a
			// duration of 20 gives checkRange 10 × 2 = 20.
			foreach (var child in KeyframeTimelinePanel.Children)
			{
				if (child is Util.TimelineItem)
				{
					var timelineItem = child as Util.TimelineItem;
					double itemStartTime = (double)(timelineItem.GetValue(TimelinePanel.StartTimeProperty));
					double itemDuration = (double)(timelineItem.GetValue(TimelinePanel.DurationProperty));
					double checkRange = itemDuration / 2.0 * KeyframeTimelinePanel.VisibleTimespan / KeyframeTimelinePanel.ActualWidth;
					if (Math.Abs(itemStartTime - ptTime) < checkRange)
					{
						item = timelineItem;
						break;
					}
				}
			}
			// With no keyframe near the pointer the drag is cancelled. _isKeyframeDragging stays
			// false, so the delta and completed handlers change nothing.
			if (item == null)
			{
				(e.OriginalSource as System.Windows.Controls.Primitives.Thumb).CancelDrag();
				return;
			}
			_lastPt = mpt;
			double originPos = (double)(item.GetValue(TimelinePanel.StartTimeProperty));
			// The model works in times relative to the visible start. For example, a keyframe at
			// 150 with VisibleStartTime 100 gives an origin of 50.
			double origin = originPos - KeyframeTimelinePanel.VisibleStartTime;
			// The flag is set before BeginDragKeyframe, so any list refresh raised from here on is
			// skipped until the drag ends.
			_isKeyframeDragging = true;
			viewModel.BeginDragKeyframe(origin);
			Mouse.Capture(sender as IInputElement);
		}

		private void KeyframeThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
		{
			DealKeyframeDrag(sender, false);
		}

		private void KeyframeThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			// The last step is sent with commit true; clearing the flag afterwards lets the next
			// SpeedKeyframeList change rebuild the panel.
			DealKeyframeDrag(sender, true);
			_isKeyframeDragging = false;
			Mouse.Capture(null);
		}

		private void DealKeyframeDrag(object sender, bool commit)
		{
			if (!_isKeyframeDragging)
				return;
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			Point currentPos = Mouse.GetPosition(KeyframeTimelinePanel);
			// The delta is in time units and is positive when the pointer moved left. For example,
			// _lastPt.X 200 and current X 210 with 1000 over 500 pixels give -20, so the new time
			// is the start time + 20.
			double deltaX = (_lastPt.X - currentPos.X) * KeyframeTimelinePanel.VisibleTimespan / KeyframeTimelinePanel.ActualWidth;
			Util.TimelineItem item = (sender as System.Windows.Controls.Primitives.Thumb).DataContext as Util.TimelineItem;
			double time = (double)item.GetValue(TimelinePanel.StartTimeProperty) - deltaX;
			// The model receives the relative time and may adjust it. Its result is converted back
			// to absolute time before the item is moved.
			double ret = viewModel.DealDrag(time - KeyframeTimelinePanel.VisibleStartTime, commit);
			item.SetValue(TimelinePanel.StartTimeProperty, ret + KeyframeTimelinePanel.VisibleStartTime);
			// Steps are incremental, so the item's start time accumulates each step's movement.
			_lastPt = currentPos;
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			// Before any menu item can be clicked, ContextMenu_Opened has already set the model's
			// SpeedPosition to the clicked keyframe's time or to the pointer time.
			viewModel.ToggleSpeedKeyframeCommand.Execute(null);
		}

		private void OnCutClick(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			// Cut and copy share CopySpeedKeyframe and differ only in this flag.
			viewModel.CopySpeedKeyframe(true);
		}

		private void OnCopyClick(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			viewModel.CopySpeedKeyframe(false);
		}

		private void OnPasteClick(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			viewModel.PasteSpeedKeyframe();
		}

		#endregion

		/// <summary>
		/// This is the same proximity search as KeyframeThumb_DragStarted. It returns the first
		/// match, or null for an empty panel or no match.
		/// </summary>
		private TimelineItem GetTimelineItem(double time)
		{
			if (KeyframeTimelinePanel.Children == null || KeyframeTimelinePanel.Children.Count == 0)
				return null;
			foreach (var child in KeyframeTimelinePanel.Children)
			{
				if (child is TimelineItem)
				{
					var timelineItem = child as TimelineItem;
					double itemStartTime = (double)(timelineItem.GetValue(TimelinePanel.StartTimeProperty));
					double itemDuration = (double)(timelineItem.GetValue(TimelinePanel.DurationProperty));
					double checkRange = itemDuration / 2.0 * KeyframeTimelinePanel.VisibleTimespan / KeyframeTimelinePanel.ActualWidth;
					if (Math.Abs(itemStartTime - time) < checkRange)
					{
						return timelineItem;
					}
				}
			}
			return null;
		}

		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			Point ptPos = Mouse.GetPosition(KeyframeTimelinePanel);
			double time = KeyframeTimelinePanel.GetTimeFromX(ptPos.X, KeyframeTimelinePanel.ActualWidth);
			_curItem = GetTimelineItem(time);
			e.Handled = true;
			if (_curItem != null)
			{
				// On a keyframe, the position snaps to that keyframe's exact time rather than the
				// pointer time.
				viewModel.SpeedPosition = (double)_curItem.GetValue(TimelinePanel.StartTimeProperty);
			}
			else
			{
				viewModel.SpeedPosition = time;
			}
			// Entries 0 and 1 are both enabled by CanDelete, entry 2 by CanCopy and entry 3 by
			// CanPaste. Entry 4 is shown only when CanCreate is true. These must run after
			// _curItem is set.
			SetContextMenuEnabled(0, CanDelete);
			SetContextMenuEnabled(1, CanDelete);
			SetContextMenuEnabled(2, CanCopy);
			SetContextMenuEnabled(3, CanPaste);
			SetContextMenuVisibility(4, CanCreate ? Visibility.Visible : Visibility.Collapsed);
		}

		private MenuItem GetContextMenuItem(int nIndex)
		{
			// Returns null for a missing or empty menu, an index past the end, or an entry that is
			// not a MenuItem; the callers then skip it.
			if (keyframeTimelinePanelGrid.ContextMenu == null || !keyframeTimelinePanelGrid.ContextMenu.HasItems || nIndex >= keyframeTimelinePanelGrid.ContextMenu.Items.Count)
				return null;
			return keyframeTimelinePanelGrid.ContextMenu.Items[nIndex] as MenuItem;
		}

		private void SetContextMenuEnabled(int nIndex, bool value)
		{
			MenuItem item = GetContextMenuItem(nIndex);
			if (item != null)
				item.IsEnabled = value;
		}

		private void SetContextMenuVisibility(int nIndex, Visibility value)
		{
			MenuItem item = GetContextMenuItem(nIndex);
			if (item != null)
				item.Visibility = value;
		}

		private void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			// While the scrubber is dragging, its hit testing is left unchanged so the drag is not
			// broken.
			if (scrubber.IsDragging)
				return;
			// Over a timeline keyframe or a keyframePanel keyframe, the scrubber stops taking hits
			// so clicks reach the keyframe beneath it. Elsewhere hits are restored.
			bool isOverItem = (CheckOverTimelineKeyframe(e) || CheckOverKeyframePanelItem(e));
			if (isOverItem)
			{
				scrubber.IsHitTestVisible = false;
				scrubberGrid.IsHitTestVisible = false;
			}
			else
			{
				scrubber.IsHitTestVisible = true;
				scrubberGrid.IsHitTestVisible = true;
			}
		}

		private bool CheckOverTimelineKeyframe(MouseEventArgs e)
		{
			Point p = Mouse.GetPosition(keyframeTimelinePanelGrid);
			HitTestResult r = VisualTreeHelper.HitTest(keyframeTimelinePanelGrid, p);
			if (r == null || r.VisualHit == null)
				return false;
			// Walks up from the visual that was hit to any enclosing TimelineItem, so a hit on
			// part of a keyframe button counts.
			TimelineItem item = VisualTree.FindParent<TimelineItem>(r.VisualHit);
			if (item != null)
			{
				return true;
			}
			return false;
		}

		private bool CheckOverKeyframePanelItem(MouseEventArgs e)
		{
			Point p = Mouse.GetPosition(keyframePanel);
			ViewKeyFrame item = keyframePanel.GetKeyFrameFromMousePosition(p);
			return item != null;
		}

		#region reset

		//when user double click the slider, the value will be reset
		private void xSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// A double-click during a slider drag is ignored, so the reset does not fight the
			// value being changed.
			if ((sender as SliderRangeBase).IsValueChanging)
			{
				return;
			}
			TimelineMediaEditorModel viewModel = this.DataContext as TimelineMediaEditorModel;
			viewModel.CurSpeedProperty.ResetValueToDefault();
		}

		#endregion

	}

}
