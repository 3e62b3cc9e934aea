/*
 * Base for marker thumbs: a ContentControl with dependency properties for selection, thumb width
 * and offset, plus a tail margin that follows the thumb width. It also gives subclasses a helper
 * that sets or clears this element as the focused element of its focus scope. All properties are
 * registered with no metadata options, so changes do not by themselves invalidate layout or
 * rendering.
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
    public class MarkerThumbControlBase : ContentControl
    {
		public MarkerThumbControlBase() : base()
		{
		}

        // this is necessary, in some cases, to show the focus indication color
        protected void SetFocusState(Boolean setKeyboardFocus) 
        {
            // Focusable is saved and restored, so the caller's setting survives. It is false only
            // while the scope's focused element is being cleared.
            Boolean save = Focusable;
            if(!setKeyboardFocus)
				Focusable = false;
			// true makes this the scope's focused element; false sets it to null.
			FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), setKeyboardFocus ? this : null);
            Focusable = save;
        }

		#region DependencyProperties 
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(MarkerThumbControlBase),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.None, OnIsSelectedChanged));

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool isSelected = (bool)e.NewValue;
        }


        public double ThumbWidth
        {
            get { return (double)GetValue(ThumbWidthProperty); }
            set { SetValue(ThumbWidthProperty, value); }
        }

        public static readonly DependencyProperty ThumbWidthProperty =
            DependencyProperty.Register(
            "ThumbWidth",
            typeof(double),
            typeof(MarkerThumbControlBase),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.None, OnThumbWidthChanged));

		/// <summary>
		/// Mirrors the width into equal left and right margins, so width 8 gives
		/// Thickness(8,0,8,0). A directly set TailMargin is replaced on the next width change.
		/// </summary>
		private static void OnThumbWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue != null)
			{
				double val = (double)e.NewValue;
				Thickness m = new Thickness(val, 0, val, 0);
				(d as MarkerThumbControlBase).TailMargin = m;
			}
        }


        /// <summary>
        /// Has no change callback; it only stores the value.
        /// </summary>
        public double ThumbOffset
        {
            get { return (double)GetValue(ThumbOffsetProperty); }
            set { SetValue(ThumbOffsetProperty, value); }
        }

        public static readonly DependencyProperty ThumbOffsetProperty =
            DependencyProperty.Register(
            "ThumbOffset",
            typeof(double),
            typeof(MarkerThumbControlBase),
            new FrameworkPropertyMetadata(
                0.0,
                FrameworkPropertyMetadataOptions.None,null));

        public Thickness TailMargin
        {
            get { return (Thickness)GetValue(TailMarginProperty); }
            set { SetValue(TailMarginProperty, value); }
        }
        /// <summary>
        /// Stays at zero until ThumbWidth changes from its 0.0 default.
        /// </summary>
        public static readonly DependencyProperty TailMarginProperty =
                    DependencyProperty.Register(
                    "TailMargin",
                    typeof(Thickness),
                    typeof(MarkerThumbControlBase),
                    new FrameworkPropertyMetadata(
                        new System.Windows.Thickness(0, 0, 0,0),
                        FrameworkPropertyMetadataOptions.None, null));

		#endregion

	}
}
