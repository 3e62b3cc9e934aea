/*
 * A timeline strip that turns the mouse's x position into a time inside the visible window,
 * VisibleStartTime to VisibleStartTime+VisibleTimespan, and runs SeekCommand with that time as a
 * string while the left button is held. Mouse down starts a scrub. Mouse moves seek directly, but
 * near either edge they hand seeking to a 0.08 s DispatcherTimer so the view keeps moving, and
 * mouse up ends the scrub. OnRender draws nothing; it recomputes VisibleTimespan from
 * ScaleOverride and VisibleStartTime from PlayerPos, so every property marked AffectsRender
 * re-runs that layout. StartPos and EndPos bound every seek and the visible window, and changing
 * either of them resets the scale.
 */
namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents {
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;

	using System.Windows.Threading;


	public class ClipTLGrid : Grid {
		public static readonly DependencyProperty VisibleStartTimeProperty =
			DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(ClipTLGrid), new 
				FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.AffectsRender, OnStartTimeChanged));
		public double VisibleStartTime {
			get {
				return (double)this.GetValue(VisibleStartTimeProperty);
			}
			set {
				this.SetValue(VisibleStartTimeProperty, value);
			}
		}
		public static void OnStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		}

		public static readonly DependencyProperty VisibleTimespanProperty =
			DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(ClipTLGrid), new
				FrameworkPropertyMetadata(10D, FrameworkPropertyMetadataOptions.AffectsRender));
		public double VisibleTimespan {
			get { return (double)GetValue(VisibleTimespanProperty);}
			set { 
				SetValue(VisibleTimespanProperty, value); 
			}
		}

		public static readonly DependencyProperty PlayerPosProperty =
			 DependencyProperty.Register("PlayerPos", typeof(double), typeof(ClipTLGrid), new
				 FrameworkPropertyMetadata(10D, FrameworkPropertyMetadataOptions.AffectsRender));
		public double PlayerPos {
			get { return (double)GetValue(PlayerPosProperty);}
			set { SetValue(PlayerPosProperty, value); }
		}

		public static readonly DependencyProperty StartPosProperty =
			 DependencyProperty.Register("StartPos", typeof(double), typeof(ClipTLGrid), new
				 FrameworkPropertyMetadata(10D, FrameworkPropertyMetadataOptions.AffectsRender, OnTimingRangeChanged));
		public double StartPos {
			get { return (double)GetValue(StartPosProperty); }
			set { SetValue(StartPosProperty, value); }
		}

		public static readonly DependencyProperty EndPosProperty =
			DependencyProperty.Register("EndPos", typeof(double), typeof(ClipTLGrid), new
				FrameworkPropertyMetadata(10D, FrameworkPropertyMetadataOptions.AffectsRender, OnTimingRangeChanged));     
		public double EndPos {
			get { return (double)GetValue(EndPosProperty); }
			set { SetValue(EndPosProperty, value); }
		}
		/// <summary>
		/// Any change to StartPos or EndPos makes the next render refit the window to the new
		/// range.
		/// </summary>
		public static void OnTimingRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as ClipTLGrid).ResetScale();
		}

		/// <summary>
		/// Scale used by the previous render; OnRender compares the clamped ScaleOverride with it
		/// to detect a zoom.
		/// </summary>
		private double _LastScale = 10;

		public static readonly DependencyProperty ScaleOverrideProperty =
			DependencyProperty.Register("ScaleOverride", typeof(double), typeof(ClipTLGrid), new 
				FrameworkPropertyMetadata(20D, FrameworkPropertyMetadataOptions.AffectsRender, OnScaleOverrideChanged));
		public double ScaleOverride {
			get {
				return (double)this.GetValue(ScaleOverrideProperty);
			}
			set {
				this.SetValue(ScaleOverrideProperty, value);
			}
		}
		/// <summary>
		/// The new value is also stored in _LastScale, so OnRender only treats it as a zoom when
		/// clamping to the range changes it. _DefaultScale becomes the cap that ResetScale uses.
		/// </summary>
		public static void OnScaleOverrideChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as ClipTLGrid)._DefaultScale = (d as ClipTLGrid)._LastScale = (d as ClipTLGrid).ScaleOverride;
		}

		public static readonly DependencyProperty ScaleOverride2Property =
			DependencyProperty.Register("ScaleOverride2", typeof(double), typeof(ClipTLGrid), new
				FrameworkPropertyMetadata(20D, FrameworkPropertyMetadataOptions.AffectsRender, OnScaleOverride2Changed));
		public double ScaleOverride2 {
			get {
				return (double)this.GetValue(ScaleOverride2Property);
			}
			set {
				this.SetValue(ScaleOverride2Property, value);
			}
		}
		/// <summary>
		/// Forwards to ScaleOverride, which then runs its own handler.
		/// </summary>
		public static void OnScaleOverride2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as ClipTLGrid).ScaleOverride = (d as ClipTLGrid).ScaleOverride2;
		}


		public static readonly DependencyProperty VisibleStartTime2Property =
			DependencyProperty.Register("VisibleStartTime2", typeof(double), typeof(ClipTLGrid), new
				FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.AffectsRender, VisibleStartTime2Changed));

		public double VisibleStartTime2 {
			get {
				return (double)this.GetValue(VisibleStartTime2Property);
			}
			set {
				this.SetValue(VisibleStartTime2Property, value);
			}
		}

		/// <summary>
		/// Forwards to VisibleStartTime.
		/// </summary>
		public static void VisibleStartTime2Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			(d as ClipTLGrid).VisibleStartTime = (d as ClipTLGrid).VisibleStartTime2;
		}

		
		// Is Playing Section
		public static readonly DependencyProperty IsPlayingProperty = 
			DependencyProperty.Register("IsPlaying", typeof(bool), typeof(ClipTLGrid), new 
				FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnIsPlayingChangedStat));

		public bool IsPlaying {
			get { return (bool)GetValue(IsPlayingProperty); }
			set {SetValue(IsPlayingProperty, value);}
		}

		// Is Scrolling Section
		public static readonly DependencyProperty IsScrollingProperty =
			DependencyProperty.Register("IsScrolling", typeof(bool), typeof(ClipTLGrid), new 
				FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

		public bool IsScrolling {
			get { return (bool)GetValue(IsScrollingProperty); }
			set { SetValue(IsScrollingProperty, value); }
		}

		// Is Scrubbing Section
		public static readonly DependencyProperty IsScrubbingProperty =
			DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(ClipTLGrid), new 
				FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

		public bool IsScrubbing {
			get { return (bool)GetValue(IsScrubbingProperty); }
			set { SetValue(IsScrubbingProperty, value); }
		}

		// Seek Command
		public static readonly DependencyProperty SeekCommandProperty = DependencyProperty.Register("SeekCommand", typeof(ICommand), typeof(ClipTLGrid));
		public ICommand SeekCommand {
			get { return (ICommand)this.GetValue(SeekCommandProperty); }
			set { this.SetValue(SeekCommandProperty, value); }
		}

		// Scroll Border Section
		public static readonly DependencyProperty ScrollBorderProperty =
			DependencyProperty.Register("ScrollBorder", typeof(double), typeof(ClipTLGrid), new 
				FrameworkPropertyMetadata(0.09, FrameworkPropertyMetadataOptions.None, OnScrollBorderChanged));

		/// <summary>
		/// Width of each edge zone as a fraction of ActualWidth; the default 0.09 on a 400-pixel
		/// grid gives the outer 36 pixels on each side.
		/// </summary>
		public double ScrollBorder {
			get { return (double)GetValue(ScrollBorderProperty); }
			set { SetValue(ScrollBorderProperty, value); }
		}

		public static void OnScrollBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {

		}
		
		private DispatcherTimer _Timer;
		/// <summary>
		/// Number of timer ticks that OnTimerChange ignores before it seeks.
		/// </summary>
		private int _TimerSkipCnt;
		private bool _bResetScale;

		/// <summary>
		/// The timer is created stopped; OnMouseMove starts it only while scrubbing near an edge.
		/// </summary>
		public ClipTLGrid() {
			_Timer = new DispatcherTimer(TimeSpan.FromSeconds(0.08),DispatcherPriority.Normal, OnTimerChange, this.Dispatcher);
			_Timer.Stop();
		}

		private bool _bScaling;
		/// <summary>
		/// Set on mouse down so that the next render applies the new start even when IsScrolling is
		/// true; OnRender clears it.
		/// </summary>
		private bool _bSeek;
		/// <summary>
		/// Zoom anchor: the time that should stay at pixel _FixPixel while the scale changes.
		/// </summary>
		private double _FixTime, _FixPixel;

		private Cursor _cursor;
		/// <summary>
		/// Mouse capture keeps moves and the button release coming to this grid after the pointer
		/// leaves it. The direct call with a zero skip count seeks to the clicked spot at once. The
		/// count of 3 then makes a timer started soon after wait three ticks, about 0.24 s, before
		/// its first seek.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
			this.CaptureMouse();
			_cursor = this.Cursor;
			this.Cursor = Cursors.ScrollWE;
			IsScrubbing = true;
			IsScrolling = false;
			_bSeek = true;
			_TimerSkipCnt = 0;
			OnTimerChange(this, new EventArgs());
			_TimerSkipCnt=3;
		}

		/// <summary>
		/// Uses up any pending skip ticks first, then does nothing unless a scrub is under way and
		/// SeekCommand is set.
		/// </summary>
		protected void OnTimerChange(object sender, EventArgs e) {
			if (_TimerSkipCnt > 0) {
				_TimerSkipCnt--;
				return;
			}
			if (!this.IsScrubbing) {
				return;
			}
			if (SeekCommand==null) {
				return;
			}
				
			double mousePos = Mouse.GetPosition(this).X;
			// Linear pixel-to-time map: with a start of 5 s, a span of 10 s and a width of 400,
			// x=100 gives 5 + 100*10/400 = 7.5 s.
			double mouseTime = VisibleStartTime + mousePos * VisibleTimespan / ActualWidth;
			if (mouseTime < StartPos) {
				mouseTime = StartPos;
			}
			if (mouseTime > EndPos) {
				mouseTime = EndPos;
			}

			// Once clamped to either end there is nothing further to scroll toward, so the timer
			// stops.
			if (mouseTime == StartPos || mouseTime == EndPos) {
				_Timer.Stop();
			}

			// A RoutedCommand is executed with this grid as its target so routing starts here; any
			// other command gets only the time string.
			if (SeekCommand is RoutedCommand) {
				(SeekCommand as RoutedCommand).Execute(mouseTime.ToString(), this);
			} else {
				SeekCommand.Execute(mouseTime.ToString());
			}
		}

		/// <summary>
		/// Upper bound on the timespan that a reset picks; -1 means no bound. It is overwritten
		/// whenever ScaleOverride changes.
		/// </summary>
		private double _DefaultScale=-1;

		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e) {
			base.OnMouseMove(e);
			if (SeekCommand == null) {
				return;
			}
			if (IsScrubbing) {
				double mousePos = Mouse.GetPosition(this).X;
				double mouseTime = VisibleStartTime + mousePos * VisibleTimespan / ActualWidth;
				if (mouseTime < StartPos) {
					mouseTime = StartPos;
				}
				if (mouseTime > EndPos) {
					mouseTime = EndPos;
				}
				// While the timer runs, it does the seeking, so moves do not seek a second time.
				if (!_Timer.IsEnabled) {
					if (SeekCommand is RoutedCommand) {
						(SeekCommand as RoutedCommand).Execute(mouseTime.ToString(), this);
					} else {
						SeekCommand.Execute(mouseTime.ToString());
					}
				}


				// and finally check scroll status
				if (VisibleTimespan < EndPos - StartPos) {
					if (mousePos < ActualWidth * ScrollBorder && VisibleStartTime > StartPos ||
					mousePos > ActualWidth * (1 - ScrollBorder) && VisibleStartTime + VisibleTimespan < EndPos) {
						if (!_Timer.IsEnabled) {
							_Timer.Start();
						}
						return;
					}
				}
				_Timer.Stop();
			}
		}

		/// <summary>
		/// Runs for a release of any button; it ends the scrub and restores the cursor saved on
		/// mouse down.
		/// </summary>
		protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e) {
			_Timer.Stop();

			this.ReleaseMouseCapture();
			this.Cursor = this._cursor;
			_Timer.Stop();
			IsScrubbing = false;
		}
		/// <summary>
		/// Deferred: the refit happens in the next OnRender.
		/// </summary>
		public void ResetScale() {
			_bResetScale = true;
			InvalidateVisual();
		}

		public static readonly DependencyProperty DisableRangeOperationsProperty =
			DependencyProperty.Register("DisableRangeOperations", typeof(bool), typeof(ClipTLGrid), new
				FrameworkPropertyMetadata(false));

		public bool DisableRangeOperations {
			get {
				return (bool)GetValue(DisableRangeOperationsProperty);
			}
			set {
				SetValue(DisableRangeOperationsProperty, value);
			}
		}

		/// <summary>
		/// Returns before any layout when DisableRangeOperations is set, leaving the window as it
		/// is.
		/// </summary>
		protected override void OnRender(System.Windows.Media.DrawingContext dc) {
			if (DisableRangeOperations) {
				return;
			}

			if (_bResetScale) {
				// Refit: the span is the full range, capped by _DefaultScale when that is
				// positive, and at least 0.01. For example, a range of 0..60 with _DefaultScale 20
				// gives 20 s starting at 0, and a range of 0..8 gives 8 s. Setting ScaleOverride
				// here also runs its handler.
				ScaleOverride = VisibleTimespan = Math.Max(0.01,(_DefaultScale>0) ? Math.Min(_DefaultScale,EndPos - StartPos): EndPos - StartPos);
				VisibleStartTime = StartPos;
				_bResetScale = false;
			} else {
				// Clamps the requested scale to between 0.01 and the length of the range.
				double scale = Math.Max(0.01, ScaleOverride);
				if (scale > EndPos - StartPos) {
					scale = Math.Max(0.01, EndPos - StartPos);
				}
				if (scale != _LastScale) {
					// The anchor is chosen once, when a zoom begins; _bScaling stays true until a
					// render where the scale no longer changes.
					if (!_bScaling) {
						_FixTime = PlayerPos;
						// Anchors on the player's pixel. If that pixel is left of the view, or
						// VisibleTimespan exceeds ActualWidth, the centre is anchored instead, and
						// its time works out to VisibleStartTime + VisibleTimespan/2.
						_FixPixel = (PlayerPos - VisibleStartTime) / VisibleTimespan
							* ActualWidth;

						if (_FixPixel < 0 || VisibleTimespan > ActualWidth) {
							_FixPixel = ActualWidth / 2;
							_FixTime = (_FixPixel + (VisibleStartTime / VisibleTimespan * ActualWidth)) / ActualWidth * VisibleTimespan;
						}

						// NaN arises, for example, when VisibleTimespan is 0 and PlayerPos equals
						// VisibleStartTime (0/0); in that case no anchoring is done.
						_bScaling = !double.IsNaN(_FixPixel);
					}
					_LastScale = scale;
				} else {
					_bScaling = false;
				}
				double newStart;
				if (_bScaling) {
					/* this is the critical part if _FixPixel is in the range of  tmLST and tmLEnd
							new
							tmLST = _FixTime * pix / actWid - (_FixPixel * scale/actWidth), tmLEnd = tmLST + scale */
				
					newStart = _FixTime / scale * ActualWidth - _FixPixel;
					// Together these two lines give newStart = _FixTime -
					// _FixPixel*scale/ActualWidth, which keeps _FixTime at _FixPixel. For example,
					// _FixTime 20, _FixPixel 100, width 400 and scale 8 give 20 - 2 = 18.
					newStart = newStart * scale / ActualWidth;
				} else {
					newStart = VisibleStartTime;
				}

				// The player's pixel in the new window, measured with the previous
				// VisibleTimespan.
				double playerPixels = (PlayerPos - newStart) / VisibleTimespan * ActualWidth;

				// When not scrubbing, a player past a zone makes the view jump: past the left zone
				// it lands 90% of the way across, past the right zone 10% across, leaving playback
				// room to run. While scrubbing, the player is held right at the zone's edge
				// instead, so the view creeps.
				if (!IsScrubbing) {
					if (playerPixels < ActualWidth * ScrollBorder) {
						newStart = PlayerPos - VisibleTimespan * 0.9;
					}
					if (playerPixels > ActualWidth * (1 - ScrollBorder)) {
						newStart = PlayerPos - VisibleTimespan * 0.1;
					}
				} else {
					if (playerPixels < ActualWidth * ScrollBorder) {
						newStart = PlayerPos - VisibleTimespan * ScrollBorder;
					}
					if (playerPixels > ActualWidth * (1 - ScrollBorder)) {
						newStart = PlayerPos - VisibleTimespan * (1.0 - ScrollBorder);
					}
				}
				// Keeps the window inside the range; the StartPos check comes last, so it wins.
				if ((newStart + scale) > EndPos) {
					newStart = EndPos - scale;
				}
				if (newStart < StartPos) {
					newStart = StartPos;
				}
				// The new start applies only during playback or scrubbing with IsScrolling false,
				// or right after a mouse down; the span always applies.
				if ((IsPlaying || IsScrubbing) && !IsScrolling || _bSeek) {
					VisibleStartTime = newStart;
				}
				VisibleTimespan = scale;
				_bSeek = false;
			}
		}

		/// <summary>
		/// A switch from not playing to playing clears IsScrolling, so the view follows the player
		/// again.
		/// </summary>
		private static void OnIsPlayingChangedStat(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			ClipTLGrid g = d as ClipTLGrid;
			if ((bool)e.NewValue && !(bool)e.OldValue) {
				g.IsScrolling = false;
			}
		}
	}
}
