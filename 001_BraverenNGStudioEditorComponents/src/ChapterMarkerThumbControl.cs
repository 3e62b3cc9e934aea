/*
 * Thumb for a chapter marker. A mouse press tells the bound MarkersListItem to select its
 * associated anchors, and there is no dragging. Key presses and releases, and the pointer entering
 * or leaving, record hover state and route through SetCursorToModifiers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.PinnacleServices.AgentLib;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class ChapterMarkerThumbControl: MarkerThumbControlBase 
    {
		private Boolean bMouseIn = false;
		private MTime DragTimeOffset = new MTime(0);
        private int iDragMarkerIdx = -1;
		private MarkersListItem mli_clone = null;

		/// <summary>
		/// Neither calls the base handler nor marks the event handled, so the press still bubbles
		/// to ancestors.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (this.DataContext != null && this.DataContext is MarkersListItem)
			{
				MarkersListItem mli = this.DataContext as MarkersListItem;
				mli.SelectAssociatedAnchors();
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
		}
    }
}
