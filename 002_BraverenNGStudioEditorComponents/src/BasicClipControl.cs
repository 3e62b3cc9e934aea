using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// The clip control of the timeline view ("TimelineView"): it draws its clip and tells the
	/// timeline which part of the clip is under the mouse - an edge to roll or stretch, a fade
	/// handle in the upper half, or a transition (the clip's overlap with a neighbour).
	/// </summary>
	public class BasicClipControl : BasicControl, ITimelineClipControl, IBasicClipInternalAreaInfo, IBasicClipScrollInfo
	{
		/// <summary>
		/// Width in pixels of the grab zone at an edge of the clip or of a transition.
		/// </summary>
		private const double EDGE_PIXELS = 6;

		private bool _isOverLeftTransition;
		private bool _isOverRightTransition;
		private bool _isOverLeftTransitionDragArea;
		private bool _isOverRightTransitionDragArea;

		public BasicClipControl()
		{
			IsWantRefreshHandler = true;
		}

		#region IBasicClipScrollInfo

		public double VisibleStartTime { get; set; }

		public double VisibleTimespan { get; set; }

		public double ScrubberTime { get; set; }

		#endregion

		#region Refresh and rendering

		public override void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
		{
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			ITrack track = Track;
			if (track != null && ClipIndex < track.GetClipCount())
			{
				RenderFull(dc, new Rect(RenderSize), ClipIndex);
			}
		}

		#endregion

		#region IBasicClipInternalAreaInfo

		/// <summary>
		/// The widths in pixels of the clip's incoming and outgoing overlaps (its transitions); 0
		/// without a track or before layout.
		/// </summary>
		private void GetOverlapWidths(out double inWidth, out double outWidth)
		{
			inWidth = 0;
			outWidth = 0;
			ITrack track = Track;
			if (track == null || ClipIndex >= track.GetClipCount())
				return;
			double overlapIn = track.GetOverlapIn(ClipIndex);
			double overlapOut = track.GetOverlapOut(ClipIndex);
			double length = track.GetDuration(ClipIndex) + overlapIn + overlapOut;
			if (length > 0)
			{
				inWidth = overlapIn / length * ActualWidth;
				outWidth = overlapOut / length * ActualWidth;
			}
		}

		/// <summary>
		/// Reads where the mouse is over the clip and keeps what it finds for the properties below.
		/// </summary>
		private Point HitTestMouse(MouseEventArgs e)
		{
			Point p = e.GetPosition(this);
			double inWidth, outWidth;
			GetOverlapWidths(out inWidth, out outWidth);
			_isOverLeftTransition = inWidth > 0 && p.X >= 0 && p.X < inWidth;
			_isOverRightTransition = outWidth > 0 && p.X > ActualWidth - outWidth && p.X <= ActualWidth;
			// The drag area of a transition is its inner edge, where dragging changes its length.
			_isOverLeftTransitionDragArea = inWidth > 0 && Math.Abs(p.X - inWidth) <= EDGE_PIXELS / 2;
			_isOverRightTransitionDragArea = outWidth > 0 && Math.Abs(p.X - (ActualWidth - outWidth)) <= EDGE_PIXELS / 2;
			return p;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			HitTestMouse(e);
			base.OnMouseMove(e);
		}

		/// <summary>
		/// The fade handles sit in the upper half of the clip, at its two ends.
		/// </summary>
		public bool IsMouseInAdjustFadeRegion(MouseEventArgs e)
		{
			Point p = HitTestMouse(e);
			return p.Y < ActualHeight / 2 && (p.X <= EDGE_PIXELS || p.X >= ActualWidth - EDGE_PIXELS);
		}

		/// <summary>
		/// The fade (trim point) area is the upper half of the clip's transitions.
		/// </summary>
		public bool IsMouseInFadeTrimPointSelectionArea(MouseEventArgs e)
		{
			Point p = HitTestMouse(e);
			return p.Y < ActualHeight / 2 && (_isOverLeftTransition || _isOverRightTransition);
		}

		public bool IsMouseOverTransitionArea(MouseEventArgs e)
		{
			HitTestMouse(e);
			return _isOverLeftTransition || _isOverRightTransition;
		}

		/// <summary>
		/// Over the left edge rollingType is 0, over the right edge 1; the clip is this one.
		/// </summary>
		public bool IsMouseOverRollingArea(MouseEventArgs e, ref uint clipIndex, ref int rollingType)
		{
			return IsMouseOverEdge(e, ref clipIndex, ref rollingType);
		}

		/// <summary>
		/// Over the left edge stretchType is 0, over the right edge 1; the clip is this one.
		/// </summary>
		public bool IsMouseOverStretchLine(MouseEventArgs e, ref uint clipIndex, ref int stretchType)
		{
			return IsMouseOverEdge(e, ref clipIndex, ref stretchType);
		}

		private bool IsMouseOverEdge(MouseEventArgs e, ref uint clipIndex, ref int edgeType)
		{
			Point p = HitTestMouse(e);
			if (p.X >= 0 && p.X <= EDGE_PIXELS)
			{
				clipIndex = ClipIndex;
				edgeType = 0;
				return true;
			}
			if (p.X <= ActualWidth && p.X >= ActualWidth - EDGE_PIXELS)
			{
				clipIndex = ClipIndex;
				edgeType = 1;
				return true;
			}
			return false;
		}

		public bool IsOverLeftTransitionDragArea
		{
			get { return _isOverLeftTransitionDragArea; }
		}

		public bool IsOverRightTransitionDragArea
		{
			get { return _isOverRightTransitionDragArea; }
		}

		public bool IsOverTransition
		{
			get { return _isOverLeftTransition || _isOverRightTransition; }
		}

		public bool IsOverLeftTransition
		{
			get { return _isOverLeftTransition; }
		}

		public bool IsOverRightTransition
		{
			get { return _isOverRightTransition; }
		}

		public bool IsMaskClip
		{
			get
			{
				ITrack track = Track;
				return track != null && track.GetTrackType() == TrackType.Mask;
			}
		}

		#endregion

		/// <summary>
		/// Right-clicking the clip opens the clip's context menu, the one the timeline opens over a
		/// clip without a control.
		/// </summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			TimelineModel model = SequenceModel as TimelineModel;
			if (model != null && TrackStructure != null
				&& BasicTimelineControl.OpenClipContextMenu(model, TrackStructure.TrackIndex, ClipIndex))
			{
				e.Handled = true;
				return;
			}
			base.OnContextMenuOpening(e);
		}
	}
}
