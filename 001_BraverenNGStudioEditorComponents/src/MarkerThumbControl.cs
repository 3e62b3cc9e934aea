/*
 * Makes a marker thumb draggable along a time panel. A press selects the bound MarkersListItem and
 * a double click opens its editor. Otherwise the control captures the mouse and snapshots the
 * marker. Moves turn the pointer's X into a time and send uncommitted updates to the parent list;
 * mouse-up or lost capture sends a committed one. If only Shift is held when the drag starts, the
 * drag changes duration instead of position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.PinnacleServices.AgentLib;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class MarkerThumbControl : MarkerThumbControlBase 
    {
		private Boolean bMouseCaptured = false;
		private Boolean bDurationMode = false;
		private Boolean bMouseIn = false;
		private MTime DragTimeOffset = new MTime(0);
        private int iDragMarkerIdx = -1;
		private MarkersListItem mli_clone = null;

		public MarkerThumbControl() : base()
		{
			LostMouseCapture += new MouseEventHandler(MarkerThumbControl_LostMouseCapture);
		}


		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if ( this.DataContext != null && this.DataContext is MarkersListItem )
			{
				MarkersListItem mli = this.DataContext as MarkersListItem;
				
				mli.parent.CommitPos = true;
				mli.Select();

                // Returns before capture, so a double click never starts a drag.
                if (e.ClickCount > 1)
                {
                    mli.DoEdit();
                    e.Handled = true;
                    return;
                }

				// Times come from the parent panel's width, so without a panel, or if CaptureMouse
				// fails, no drag begins.
				if( mli.parent.parent_panel != null)
				if (this.CaptureMouse())
				{
					iDragMarkerIdx = mli.ItemIndex;
					// The parentless snapshot supplies title, comment, colour and the unchanged
					// start or duration for each update.
					mli_clone = new MarkersListItem(null, mli.Title, mli.StartTime, mli.Duration, mli.Comment, mli.MarkerColor, mli.NumberEndLinks, mli.NumberBeginLinks, mli.AssociatedMarkers);
					bDurationMode = Keyboard.Modifiers == ModifierKeys.Shift;
					Point pt = e.GetPosition(mli.parent.parent_panel);
					MTime tm = (MTime)mli.parent.parent_panel.GetTimeFromX(pt.X, mli.parent.parent_panel.ActualWidth);
					// This keeps the grab point. A marker at 10 s pressed where the panel shows 12
					// s gives -2 s, so the pointer at 15 s puts the start at 13 s.
					DragTimeOffset = mli.StartTime - tm;
					bMouseCaptured = true;
					e.Handled = true;
				}
			}
		}


		/// <summary>
		/// Commits at the pointer when capture is taken away mid-drag. After a normal mouse-up the
		/// flag is already clear, so nothing happens.
		/// </summary>
		private void MarkerThumbControl_LostMouseCapture(object sender, MouseEventArgs e)
		{
			if (bMouseCaptured)
			{
				if (this.DataContext != null && this.DataContext is MarkersListItem)
				{
					MarkersListItem mli = this.DataContext as MarkersListItem;
					Point pt = e.GetPosition(mli.parent.parent_panel);
					MTime tm = (MTime)mli.parent.parent_panel.GetTimeFromX(pt.X, mli.parent.parent_panel.ActualWidth);

					mli.parent.CommitPos = true;
					UpdateDragPos(tm, true);
				}

				bMouseCaptured = false;
				e.Handled = true;
			}
		}


		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			if (bMouseCaptured)
			{
				if (this.DataContext != null && this.DataContext is MarkersListItem)
				{
					MarkersListItem mli = this.DataContext as MarkersListItem;
					Point pt = e.GetPosition(mli.parent.parent_panel);
					MTime tm = (MTime)mli.parent.parent_panel.GetTimeFromX(pt.X, mli.parent.parent_panel.ActualWidth);

					mli.parent.CommitPos = true;
					UpdateDragPos(tm, true);
				}
				// Cleared before ReleaseMouseCapture, which raises LostMouseCapture; otherwise the
				// drag would commit twice.
				bMouseCaptured = false;
				this.ReleaseMouseCapture();
				e.Handled = true;
			}
		}


		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			SetCursorToModifiers();
		}


		protected override void OnPreviewKeyUp(KeyEventArgs e)
		{
			base.OnPreviewKeyUp(e);
			SetCursorToModifiers();
		}



		// change the value of the marker based on the modifier dependidng if durationmode
		private void UpdateDragPos(MTime newTime, Boolean bCommit)
		{
			MarkersListItem mli = DataContext as MarkersListItem;

			MTime mtZero = new MTime(0);
			MTime mtVisibleEndTime = (MTime)(mli.parent.parent_panel.VisibleStartTime + mli.parent.parent_panel.VisibleTimespan);

			if (bDurationMode)
			{
				// The start stays fixed, and duration is pointer time minus start, or zero before
				// it. With start 10 s, the pointer at 14 s gives 4 s and at 8 s gives 0.
				mli.parent.SetModifyMarker(iDragMarkerIdx, mli_clone.Title, mli_clone.StartTime, newTime >= mli.StartTime ? newTime - mli.StartTime : mtZero, mli_clone.Comment, mli_clone.MarkerColor, bCommit);
			}
			else
			{
				newTime += DragTimeOffset;
				// The start is clamped between zero and the visible end. With visible start 0 and
				// span 20 s, 23 s becomes 20 s; duration is not counted.
				newTime = newTime > mtVisibleEndTime ? mtVisibleEndTime : newTime < mtZero ? mtZero : newTime;
				mli.parent.SetModifyMarker(iDragMarkerIdx, mli_clone.Title, newTime, mli_clone.Duration, mli_clone.Comment, mli_clone.MarkerColor, bCommit);
			}
		}


		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (bMouseCaptured)
			{
				if (this.DataContext != null && this.DataContext is MarkersListItem)
				{
					MarkersListItem mli = this.DataContext as MarkersListItem;
					Point pt = e.GetPosition(mli.parent.parent_panel);
					MTime tm = (MTime)mli.parent.parent_panel.GetTimeFromX(pt.X, mli.parent.parent_panel.ActualWidth);
					mli.parent.CommitPos = false;
					UpdateDragPos(tm, false);
				}
				e.Handled = true;
			}
		}


		protected override void OnMouseEnter(MouseEventArgs e)
		{
			base.OnMouseEnter(e);
			bMouseIn = true;
			SetCursorToModifiers();
		}


        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            bMouseIn = false;
            SetCursorToModifiers();
        }


		protected void SetCursorToModifiers()
		{
			// Only exactly Shift shows SizeWE; Shift with Ctrl shows the arrow.
			Cursor = bMouseIn && Keyboard.Modifiers == ModifierKeys.Shift ? System.Windows.Input.Cursors.SizeWE : System.Windows.Input.Cursors.Arrow;
		}
    }
}
