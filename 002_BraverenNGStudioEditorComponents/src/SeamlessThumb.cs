/*
 * A draggable Thumb on a Canvas whose X, Y and ThumbSize are percentages of the canvas size; a
 * change to any of them repositions it through ResetPlace. A drag turns mouse movement into
 * percent offsets and sends the new position, keyed by Tag, to the SeamlessTransitionModel,
 * passing true during the drag and false on completion, with Model.Changing set for the duration.
 * A wheel turn while no drag is in progress resizes it by 5 in either direction. The cursor
 * switches between the open-hand and closed-hand resources.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class SeamlessThumb : Thumb
    {
		public static readonly DependencyProperty XProperty =
			DependencyProperty.Register("X", typeof(double), typeof(SeamlessThumb), new PropertyMetadata(0.0, OnPositionChanged));
		public static readonly DependencyProperty YProperty =
			DependencyProperty.Register("Y", typeof(double), typeof(SeamlessThumb), new PropertyMetadata(0.0, OnPositionChanged));
		public static readonly DependencyProperty ThumbSizeProperty =
			DependencyProperty.Register("ThumbSize", typeof(double), typeof(SeamlessThumb), new PropertyMetadata(0.0, OnPositionChanged));
		
		private Cursor _closeHandCursor;
		private Cursor _openHandCursor;

		public SeamlessThumb()
        {
			this.Loaded += new RoutedEventHandler(OnLoaded);
            DragStarted += ThumbDragStarted;
            DragDelta += ThumbDrag;
			DragCompleted += ThumbDragCompleted;

			// Both cursors are loaded from pack resources once per instance, and the open hand is
			// shown first.
			Uri uri = new Uri(@"pack://application:,,,/X_MovieEditorComponents;component/Preview/Cursor/closedhand.cur");
			System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(uri);
			_closeHandCursor = new Cursor(info.Stream);
			uri = new Uri(@"pack://application:,,,/X_MovieEditorComponents;component/Preview/Cursor/openhand.cur");
			info = Application.GetResourceStream(uri);
			_openHandCursor = new Cursor(info.Stream);
			this.Cursor = _openHandCursor;
			this.MouseWheel += SeamlessThumb_MouseWheel;
        }

		/// <summary>
		/// Null unless the DataContext is a SeamlessTransitionView.
		/// </summary>
		SeamlessTransitionModel Model
		{
			get
			{
				SeamlessTransitionView view = this.DataContext as SeamlessTransitionView;
				return view == null ? null : view.Model as SeamlessTransitionModel;
			}
		}

        public double X
        {
			get { return (double)GetValue(XProperty); }
			set { SetValue(XProperty, value); }
        }

        public double Y
        {
			get { return (double)GetValue(YProperty); }
			set { SetValue(YProperty, value); }
        }

		public double ThumbSize
		{
			get { return (double)GetValue(ThumbSizeProperty);}
			set { SetValue(ThumbSizeProperty, value); }
		}

		private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var thumb = d as SeamlessThumb;
			if(thumb != null) 
					thumb.ResetPlace();
		}

		/// <summary>
		/// Last mouse position in canvas coordinates. Each drag delta is measured from it and it is
		/// then reset, so offsets are applied step by step.
		/// </summary>
		Point PStart;
		/// <summary>
		/// True only while mouse capture succeeded during a drag; it blocks wheel resizing.
		/// </summary>
		bool _isMouseDown;
        /// <summary>
        /// Centres the thumb on (X, Y). With an 800x450 canvas, ThumbSize 20 and X = Y = 50, the
        /// size is 160x90, Left is 400 - 80 = 320 and Top is 225 - 45 = 180. It does nothing
        /// outside a Canvas or while the canvas width is 0, so OnLoaded runs it again.
        /// </summary>
        public void ResetPlace()
		{
			var canvas = this.Parent as Canvas;
			if (canvas == null || canvas.ActualWidth == 0)
				return;

			//设置宽高
			this.Width = canvas.ActualWidth * ThumbSize / 100;
			this.Height = canvas.ActualHeight * ThumbSize / 100;

			Canvas.SetLeft(this, X * canvas.ActualWidth / 100 - Width / 2);
			Canvas.SetTop(this, Y * canvas.ActualHeight / 100 - Height / 2);

			Canvas.SetRight(this, X * canvas.ActualWidth / 100 + Width / 2);
			Canvas.SetBottom(this, Y * canvas.ActualHeight / 100 + Height / 2);
		}

		public void OnLoaded(object sender, RoutedEventArgs e)
		{
            ResetPlace();
		}

		private void ThumbDragStarted(object sender, DragStartedEventArgs e)
		{
			// Changing stays true until the drag completes.
			if(Model != null)
				Model.Changing = true;
			PStart = Mouse.GetPosition(this.Parent as Canvas);
			bool ret = Mouse.Capture(this);
			if(ret)
			{
				_isMouseDown = true;
			}
		}

        void ThumbDrag(object sender, DragDeltaEventArgs e)
        {
            Canvas canvas = this.Parent as Canvas;
			Point pNow = Mouse.GetPosition(this.Parent as Canvas);
			// A pointer position of exactly (0, 0) is skipped.
			if (pNow.X == 0 && pNow.Y == 0)
				return;
			// Offsets are fractions of the canvas, scaled by 100 below. For example, a 40-pixel
			// move on an 800-pixel canvas gives 0.05, so X + 5 is sent. The new value goes to the
			// model, not to X.
			double offsetX = (pNow.X - PStart.X) / canvas.ActualWidth;
			double offsetY = (pNow.Y - PStart.Y) / canvas.ActualHeight;
			Model.SetPosition(this.Tag as String, X + 100*offsetX, Y + 100*offsetY, true);
			PStart = Mouse.GetPosition(this.Parent as Canvas);
			this.Cursor = _closeHandCursor;
        }

		private void ThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			Canvas canvas = this.Parent as Canvas;
			Point pNow = Mouse.GetPosition(this.Parent as Canvas);
			// The remaining movement since the last drag step is sent with false.
			double offsetX = (pNow.X - PStart.X) / canvas.ActualWidth;
			double offsetY = (pNow.Y - PStart.Y) / canvas.ActualHeight;
			Model.SetPosition(this.Tag as String, X + 100*offsetX, Y + 100*offsetY, false);
			if (Model != null)
				Model.Changing = false;
			this.ReleaseMouseCapture();
			_isMouseDown = false;
			this.Cursor = _openHandCursor;
		}

		private void SeamlessThumb_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// A downward wheel sends -5 and an upward wheel sends +5; a zero delta does nothing.
			if (!_isMouseDown)
			{
				if (e.Delta < 0)
				{
					Model.SetSize(this.Tag as String, -5);
				}
				else if (e.Delta > 0)
				{
					Model.SetSize(this.Tag as String, 5);
				}
			}
		}

		protected override void OnLostMouseCapture(MouseEventArgs e)
		{
			base.OnLostMouseCapture(e);
		}
    }
}
