namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
	using System;
	using System.Windows;
	using System.Windows.Media;

	/// <summary>
	/// Custom controls that draws a time ruler
	/// </summary>
	public class ClipRuler : FrameworkElement
	{
		/// <summary>
		/// Dependency property VisibleStartTime.
		/// </summary>
		public static readonly DependencyProperty VisibleStartTimeProperty =
				DependencyProperty.Register("VisibleStartTime", typeof (double), typeof (ClipRuler),
					new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Dependency property VisibleTimespan.
		/// </summary>
		public static readonly DependencyProperty VisibleTimespanProperty =
				DependencyProperty.Register("VisibleTimespan", typeof (double), typeof (ClipRuler),
					new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Dependency property RulerBrush.
		/// </summary>
		public static readonly DependencyProperty RulerBrushProperty =
				DependencyProperty.Register("RulerBrush", typeof (Brush), typeof (ClipRuler),
					new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// Dependency property RulerFont.
		/// </summary>
		public static readonly DependencyProperty RulerFontProperty =
				DependencyProperty.Register("RulerFont", typeof (Typeface), typeof (ClipRuler),
					new FrameworkPropertyMetadata(new Typeface("Verdana"), FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// DrawingContext
		/// </summary>
		private DrawingContext _dc;

		/// <summary>
		/// Gets or sets the VisibleStartTime property. This dependency property
		/// indicates the start time of what is visible on screen.
		/// </summary>
		public double VisibleStartTime
		{
			get { return (double) GetValue(VisibleStartTimeProperty); }
			set { SetValue(VisibleStartTimeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the VisibleTimespan property. This dependency property
		/// indicates the time range visible treansported by the control.
		/// </summary>
		public double VisibleTimespan
		{
			get { return (double) GetValue(VisibleTimespanProperty); }
			set { SetValue(VisibleTimespanProperty, value); }
		}

		/// <summary>
		/// Gets or sets the RulerBrush property. This dependency property
		/// indicates the ruler's Brush.
		/// </summary>
		public Brush RulerBrush
		{
			get { return (Brush) GetValue(RulerBrushProperty); }
			set { SetValue(RulerBrushProperty, value); }
		}

		/// <summary>
		/// Gets or sets the RulerFont property. This dependency property
		/// indicates the ruler's Font.
		/// </summary>
		public Typeface RulerFont
		{
			get { return (Typeface) GetValue(RulerFontProperty); }
			set { SetValue(RulerFontProperty, value); }
		}

		/// <summary>
		/// Pen used for drawing
		/// </summary>
		private Pen _pen;

		private void DrawLine(double x1, double y1, double x2, double y2)
		{
			_dc.DrawLine(_pen, new Point(x1, y1), new Point(x2, y2));
		}

		private void DrawTimecode(double Seconds, double x, double y)
		{
			// Seconds are rounded to whole seconds and then scaled to 100 ns ticks; for example
			// 12.6 becomes 13 seconds, shown as 00:00:13.
			var ts = new TimeSpan((long) (Math.Round(Seconds, 0)*10000000d));
			// A fixed culture keeps the timecode format independent of the user's locale.
			var t = new FormattedText(ts.ToString(),
			                          System.Globalization.CultureInfo.GetCultureInfo("en-us"),
			                          FlowDirection.LeftToRight, RulerFont, 8.0, RulerBrush);

			// Half the text width is subtracted so the label sits centred on its tick.
			_dc.DrawText(t, new Point(x - (t.Width/2), y));
		}

		protected override void OnRender(DrawingContext dc)
		{
			// Nothing is drawn for unreal ruler values (a start past 1440 hours) or a control under
			// one pixel wide.
			if (VisibleStartTime > 1440 * 3600 || ActualWidth < 1)
				return;

			// The context is kept in a field only so the drawing helpers can reach it during this
			// render pass.
			_dc = dc;

			// Store a pen for drawing - will be reused all the time
			_pen = new Pen(RulerBrush, 1);

			// OnPaint relies on _dc and _pen, which are set just above, so it must only run from
			// OnRender.
			OnPaint();
		}

		/// <summary>
		/// Called by OnRender.
		/// </summary>
		protected void OnPaint()
		{
			// Calculate ticks
			double tickHeightShort = ActualHeight/4.0;
			// Long ticks are twice as tall as short ones; their height is also compared later to
			// decide where labels go.
			double tickHeightLong = ActualHeight/2.0;

			// Range of one second as default
			double dTick = 1;

			// Calculate step range
			while ((dTick/VisibleTimespan*ActualWidth) < 5)
			{
				// The step grows in powers of ten until ticks are at least 5 px apart; for example
				// a 1000 s span on 500 px gives 1 s = 0.5 px, then 10 s = 5 px, so the loop stops
				// at 10. A zero or negative span keeps the product below 5 and never ends.
				dTick = dTick*10;
			}

			// Start at one second before visible starttime
			double dStart = VisibleStartTime - (20/ActualWidth*VisibleTimespan);

			// Get stepupCount
			dStart = (Math.Round(dStart/dTick, 0))*dTick;

			// There is no loop condition; the loop ends only through the width check inside it.
			for (double dCurPos = dStart;; dCurPos += dTick)
			{
				// Calculate X-Pos
				double dX = ((dCurPos - VisibleStartTime)/VisibleTimespan)*ActualWidth;

				// Drawing continues 20 px past the right edge, matching the 20 px margin before
				// the left edge, so edge ticks and labels appear partly visible.
				if (dX > (ActualWidth + 20))
				{
					// A non-positive dTick or VisibleTimespan would stop dX from growing, so this
					// break would never be reached.
					break;
				}

				// Decides the tickheight
				double dHeight = ((dCurPos/dTick%10) == 0 ? tickHeightLong : tickHeightShort);

				// Draw single ticks
				DrawLine(dX, ActualHeight, dX, ActualHeight - dHeight);

				// Draw timecode at caselTick
				if (dHeight == tickHeightLong)
				{
					// Labels appear only on every tenth step, because the modulo test uses exact
					// floating-point equality and fractional positions count as short ticks.
					DrawTimecode(dCurPos, dX, 0);
				}
			}
		}
	}
}
