/*
 * Shows the visible part of a timeline as a box over a navigator strip and turns mouse drags on
 * that box into changes of the timeline model's visible start and timespan. Dragging the box body
 * pans the view, dragging either handle zooms through a ZoomCalculator, and a double click shows
 * the entire movie. Update runs on load, on resize and on every time change; it refreshes the pan
 * cursor and re-publishes RangeMargin, which places the box. When a pan drag presses against a
 * navigator edge, AutoScroll is set and a DispatcherTimer moves the visible start by that step on
 * each tick until AutoScroll goes back to zero. The mouse handlers share the hit position, the
 * start values and the last offsets, so a button-down handler must run before its matching move
 * handler.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Threading;
  using Braveren.AppFramework;
  using Braveren.AppFramework.WPF;
  using Braveren.NGStudio.Api;
  using Braveren.NGStudio.EditorComponents.Util;



  /// <summary>
  /// Interaction logic for BasicNavigatorRangeControl.xaml
  /// </summary>
  public partial class BasicNavigatorRangeControl : BasicSelectionControl, System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// Which drag is in progress: set on button down, and reset on button up or when a move arrives
    /// with the button already released. Only Handle_MouseMove branches on it.
    /// </summary>
    private enum MouseMode
    {
      none = 0,
      rangeScrolling = 1,
      leftZoom = 2,
      rightZoom = 3,
    };

    /// <summary>
    /// At 20 ms the timer ticks about 50 times per second.
    /// </summary>
    private const int SCROLLTIMERINTERVALLMS = 20;
    /// <summary>
    /// Scales the auto-scroll step: a drag 150 px past the hit point scrolls 1/120 of the visible
    /// timespan on each tick.
    /// </summary>
    private const double AUTOSCROLLPIXEL = 150;
    private const double MINTIMESPANPIXEL = 3;

    private DispatcherTimer _autoScrollTimer;
    /// <summary>
    /// Set when AutoScroll drops to zero; the next tick then stops the timer instead of scrolling.
    /// </summary>
    private bool _autoScrollTimerStop = false;

    private System.Windows.Input.Cursor _cursorAutoPan;
    private System.Windows.Input.Cursor _cursorPan;

    private ZoomCalculator _zoomCalculator;
    private bool _autoPanCursorOn;

    private MouseMode _mouseMode = MouseMode.none;
    /// <summary>
    /// Pointer X when the drag started, or when it was last rebased after auto-scroll ended.
    /// </summary>
    private double _mouseHitX;
    private double _mouseStartTime;
    private double _mouseTimeSpan;
    private double _lastdiffX;
    /// <summary>
    /// Handle offset summed over all moves of a zoom drag, each step possibly scaled by an aspect
    /// rate; the calculator receives it in time units.
    /// </summary>
    private double _zoomDiffX;
    /// <summary>
    /// True if the previous pan move was auto-scrolling, so the next normal move knows to rebase
    /// the drag.
    /// </summary>
    private bool _lastAutoScrollMode;

    public BasicNavigatorRangeControl()
    {
      InitializeComponent();
      this.ClipToBounds = true;

      System.Windows.Input.Cursor cursorZoom = (Application.Current.FindResource("Skin02_TimelineNavigatorBoxZoom") as CursorHelper).Cursor;
      _cursorPan = (Application.Current.FindResource("Skin02_TimelineNavigatorBoxMove") as CursorHelper).Cursor;
      _cursorAutoPan = (Application.Current.FindResource("Skin02_TimelineNavigatorBoxAutoMove") as CursorHelper).Cursor;
      leftHandle.Cursor = cursorZoom;
      rightHandle.Cursor = cursorZoom;
      SetPanCursor(_cursorPan);

      Loaded += this.OnLoaded;

      _autoScrollTimer = new DispatcherTimer();
      _autoScrollTimer.Interval = TimeSpan.FromMilliseconds(SCROLLTIMERINTERVALLMS);
      _autoScrollTimer.Tick += this.OnAutoScrollTimerElapsed;

      // Unbounded at first; real boundaries are set each time a handle is pressed.
      _zoomCalculator = new ZoomCalculator(double.NegativeInfinity, double.PositiveInfinity, 0);
    }

    private void SetPanCursor(System.Windows.Input.Cursor cursor)
    {
      moveBorder.Cursor = cursor;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.Update();
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      this.Update();
    }

    protected override void OnStartTimeChanged()
    {
      this.Update();
    }

    protected override void OnTimeSpanChanged()
    {
      this.Update();
    }

    protected override void OnNavigatorStartTimeChanged()
    {
      this.Update();
    }

    protected override void OnNavigatorTimespanChanged()
    {
      this.Update();
    }

    private void Update()
    {
      // The auto-pan cursor shows only when the visible range reaches both navigator edges, that
      // is, when it covers the whole navigator span.
      AutoPanCursorOn = IsAtLeftEdge && IsAtRightEdge;

      // RangeMargin is computed on every read, so this notification is what makes bindings re-read
      // it.
      OnPropertyChanged("RangeMargin");
    }

    private bool AutoPanCursorOn
    {
      get
      {
        return _autoPanCursorOn;
      }
      set
      {
        // The cursor is swapped only on a real change, not on every Update.
        if (_autoPanCursorOn != value)
        {
          _autoPanCursorOn = value;
          if (_autoPanCursorOn)
            SetPanCursor(_cursorAutoPan);
          else
            SetPanCursor(_cursorPan);
        }
      }
    }

    /// <summary>
    /// Get the x position from the given time
    /// </summary>
    /// <param name="time">The time to convert</param>
    /// <returns>The position in pixels scaled</returns>
    public override double GetXFromTime(double time)
    {
      if (SequenceModel == null)
      {
        return 0;
      }
      else
      {
        // Linear map from the navigator span onto the control width: with start 10, span 40 and
        // width 400, time 20 gives (20-10)/40*400 = 100 px.
        return (time - NavigatorStartTime) / NavigatorTimespan * ActualWidth;
      }
    }

    /// <summary>
    /// Get the time difference from the given x distance
    /// </summary>
    /// <param name="x">The distance in pixels</param>
    /// <returns>The time difference in seconds</returns>
    public double GetDiffTimeFromX(double x)
    {
      if ((ActualWidth > 0) &&
          (SequenceModel != null))
      {
        // No start offset is added, so this converts a pixel delta into a time delta. It returns 0
        // at zero width, which avoids dividing by zero.
        return x * NavigatorTimespan / ActualWidth;
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Get the time from the given x position
    /// </summary>
    /// <param name="x">The x position in unscaled pixels</param>
    /// <returns>The time in seconds</returns>
    public override double GetTimeFromX(double x)
    {
      if ((ActualWidth > 0) &&
          (SequenceModel != null))
      {
        return x * NavigatorTimespan / ActualWidth + NavigatorStartTime;
      }
      else
      {
        return 0;
      }
    }

    public Thickness RangeMargin
    {
      get
      {
        // The left margin is the pixel of the visible start, and the right margin is the distance
        // from the visible end to the control's right edge.
        var left = GetXFromTime(VisibleStartTime);
        var right = ActualWidth;
        if (SequenceModel != null)
        {
          right = ActualWidth - GetXFromTime(VisibleEndTime);
        }

        // Keeps the box at least rangeGrid.MinWidth wide, first by shrinking the right margin and
        // then the left. With width 400, left 390, right 5 and MinWidth 20: right = max(0, -10) =
        // 0 and left = 400-0-20 = 380.
        if ((ActualWidth - left - right) < rangeGrid.MinWidth)
        {
          right = Math.Max(0, ActualWidth - left - rangeGrid.MinWidth);
          left = Math.Max(0, ActualWidth - right - rangeGrid.MinWidth);
        }

        return new Thickness(left, 0, right, 0);
      }
    }

    private void Range_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // A single click starts a pan drag and snapshots the visible range that the move handler
      // offsets from.
      if (e.ClickCount == 1)
      {
        SequenceModel.ScrollState = ViewChangeStates.MouseStartNavRangeScroll;

        _mouseMode = MouseMode.rangeScrolling;
        // Takes the cursor of the clicked element so it stays shown while the mouse is captured.
        Cursor = (e.OriginalSource as System.Windows.FrameworkElement).Cursor;
        _mouseHitX = e.GetPosition(this).X;

        // A direct cast, so this throws unless the model is a TimelineModel.
        TimelineModel seqModel = (TimelineModel)SequenceModel;

        // take over screen start and timespan
        _mouseStartTime = seqModel.VisibleStartTime;
        _mouseTimeSpan = seqModel.VisibleTimespan;
        // To be safe, set default values.
        _zoomDiffX = 0;
        _lastdiffX = 0;

        (e.OriginalSource as FrameworkElement).CaptureMouse();
      }

      // The first click of a double click has already started a pan above. This branch zooms to
      // the entire movie and copies the navigator range into the visible range.
      if (e.ClickCount > 1)
      {
        (DataContext as INavigatorModel).ZoomEntireMovie(true);
        var model = (SequenceModel as ITimelineModel);
        model.VisibleStartTime = NavigatorStartTime;
        model.VisibleTimespan = NavigatorTimespan;
      }
    }

    private void Range_MouseMove(object sender, MouseEventArgs e)
    {
      // If the button was released without an up event reaching this control, the drag is
      // abandoned.
      if (e.LeftButton != MouseButtonState.Pressed)
      {
        _mouseMode = MouseMode.none;
        SequenceModel.ScrollState = ViewChangeStates.Invalid;
        return;
      }

      double x = e.GetPosition(this).X;
      double diffXPixel;
      double diffXTime;
      diffXPixel = x - _mouseHitX;
      diffXTime = GetDiffTimeFromX(diffXPixel);
      ResDebug.wPrintf(RD.User, RD.Controls, "BasicNavigatorRangeControl::Range_MouseMove\n");
      ITimelineModel seqModel = (SequenceModel as ITimelineModel);

      // first, check if auto scroll is on
      if ((IsAtRightEdge && (diffXPixel > 0) && (diffXPixel > _lastdiffX)) ||
          (IsAtLeftEdge && (diffXPixel < 0) && (diffXPixel < _lastdiffX)))
      {
        // Auto-scroll runs only while the box touches the edge in the drag direction and the
        // pointer still moves outward. Example: dragging 150 px right with 60 s visible gives
        // 150/150*60/120 = 0.5 s per tick.
        AutoScroll = (diffXPixel / AUTOSCROLLPIXEL) * seqModel.VisibleTimespan / 120;
      }
      else
      {
        // When auto-scroll has just ended, the drag is rebased on the current pointer and start,
        // so the diff becomes 0 and the box does not jump back by the distance already scrolled.
        if (_lastAutoScrollMode)
        {
          _mouseStartTime = VisibleStartTime;
          _mouseHitX = e.GetPosition(this).X;
          diffXPixel = x - _mouseHitX;
          diffXTime = GetDiffTimeFromX(diffXPixel);
        }

        // Caps the start so the visible end, using the timespan taken at button down, does not
        // pass TimelineEnd. With TimelineEnd 100 and span 30, a start of 80 becomes 70.
        seqModel.VisibleStartTime = Math.Min(_mouseStartTime + diffXTime, SequenceModel.TimelineEnd - _mouseTimeSpan);
        AutoScroll = 0;
      }

      _lastAutoScrollMode = (AutoScroll != 0);
      _lastdiffX = diffXPixel;
      e.Handled = true;

      SequenceModel.ScrollState = ViewChangeStates.MouseScrollNavRange;
    }

    private void Range_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _mouseMode = MouseMode.none;
      // Ending the drag also zeroes AutoScroll so the timer winds down.
      SequenceModel.ScrollState = ViewChangeStates.MouseEndNavRangeScroll;

      (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
      AutoScroll = 0;
      Cursor = null;
    }

    private void Handle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The clicked element's name picks which edge zooms. Any other name leaves _mouseMode
      // unchanged.
      switch ((e.OriginalSource as FrameworkElement).Name)
      {
      case "leftHandle":
                    {
                        _mouseMode = MouseMode.leftZoom;

                        SequenceModel.ScrollState = ViewChangeStates.MouseStartNavEqualScroll;

                        break;
                    }

      case "rightHandle":
                    {
                        _mouseMode = MouseMode.rightZoom;
                        SequenceModel.ScrollState = ViewChangeStates.MouseStartNavEqualScroll;
                        break;
                    }
      }

      Cursor = (e.OriginalSource as FrameworkElement).Cursor;
      _mouseHitX = e.GetPosition(this).X;

      ITimelineModel altimeSeqModel = (SequenceModel as ITimelineModel);

      _lastdiffX = _zoomDiffX = 0;

      // The zoom anchor is the scrubber when it is inside the visible range; otherwise it is the
      // middle of the visible range.
      System.Boolean isScrubberInView = (altimeSeqModel.ScrubberTime >= altimeSeqModel.VisibleStartTime) &&
        (altimeSeqModel.ScrubberTime <= (altimeSeqModel.VisibleStartTime + altimeSeqModel.VisibleTimespan));


      // Now configure the new ZoomStrategy
      _zoomCalculator.SetBoundaries(altimeSeqModel.TimelineStart, TimelineModel.MAXTIMELINEZOOMOUT, 1);
      // Captures the current range and anchor; later moves pass only offsets relative to this
      // state.
      _zoomCalculator.PrepareZoom(altimeSeqModel.VisibleStartTime, altimeSeqModel.VisibleTimespan, (isScrubberInView ? SequenceModel.ScrubberTime : (altimeSeqModel.VisibleStartTime + altimeSeqModel.VisibleTimespan / 2)), false);

      (e.OriginalSource as FrameworkElement).CaptureMouse();
    }

    private void Handle_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton != MouseButtonState.Pressed)
      {
        _mouseMode = MouseMode.none;
        SequenceModel.ScrollState = ViewChangeStates.Invalid;
        return;
      }

      double diffX = e.GetPosition(this).X - _mouseHitX;

      ResDebug.wPrintf(RD.User, RD.Controls, "BasicNavigatorRangeControl::Handle_MouseMove\n");

      switch (_mouseMode)
      {
      case MouseMode.leftZoom:
        {
          SequenceModel.ScrollState = ViewChangeStates.MouseEqualNavScroll;

          // Only the increment since the last move is used, so a scale factor applies per step.
          // Moving the left handle further left is ignored once the start sits at the timeline
          // start.
          double temp = diffX - _lastdiffX;
          if ((temp < 0) && (VisibleStartTime <= SequenceModel.TimelineStart))
          {
            temp = 0;
          }
          // While the visible end touches the navigator end and is below the maximum zoom-out, the
          // step is scaled by the calculator's end aspect rate. It is skipped when that rate is
          // NaN.
          if ((VisibleStartTime + VisibleTimespan >= NavigatorStartTime + NavigatorTimespan) &&
              (VisibleStartTime + VisibleTimespan < TimelineModel.MAXTIMELINEZOOMOUT) &&
              !Double.IsNaN(_zoomCalculator.EndAspectRate))
          {
            temp *= _zoomCalculator.EndAspectRate;
          }
          _zoomDiffX += temp;

          double newStartTime;
          double newTimespan;
          // The calculator turns the summed offset into a new start and span, which are applied
          // only when it reports success.
          if (_zoomCalculator.ZoomByViewStartDiff(GetDiffTimeFromX(_zoomDiffX), out newStartTime, out newTimespan))
          {
            (SequenceModel as ITimelineModel).VisibleStartTime = newStartTime;
            (SequenceModel as ITimelineModel).VisibleTimespan = newTimespan;
          }

          _lastdiffX = diffX;
        }
        break;
      case MouseMode.rightZoom:
        {
          SequenceModel.ScrollState = ViewChangeStates.MouseEqualNavScroll;
          double temp = diffX - _lastdiffX;
          // Mirrors the left case: the step is scaled by the start aspect rate while the visible
          // start is at or before the navigator start but still after the timeline start.
          if ((VisibleStartTime <= NavigatorStartTime) &&
              (VisibleStartTime > ((SequenceModel as TimelineModel).TimelineStart)) &&
              !Double.IsNaN(_zoomCalculator.StartAspectRate))
          {
            temp *= _zoomCalculator.StartAspectRate;
          }
          _zoomDiffX += temp;

          double newStartTime = 0;
          double newTimespan = 0;
          if (_zoomCalculator.ZoomByViewEndDiff(GetDiffTimeFromX(_zoomDiffX), out newStartTime, out newTimespan))
          {
            (SequenceModel as ITimelineModel).VisibleStartTime = newStartTime;
            (SequenceModel as ITimelineModel).VisibleTimespan = newTimespan;
          }

          _lastdiffX = diffX;
        }
        break;
      // With no zoom mode set, the move is left unhandled.
      default:
        return;
      }

      e.Handled = true;
    }

    private void Handle_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _mouseMode = MouseMode.none;
      SequenceModel.ScrollState = ViewChangeStates.MouseEndNavEqualScroll;
      (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
      AutoScroll = 0;
      Cursor = null;
    }

    private bool IsAtRightEdge
    {
      get
      {
        ITimelineModel tlModel = SequenceModel as ITimelineModel;
        if (tlModel != null)
        {
          // True when the visible end reaches or passes the navigator end. It is false without a
          // timeline model.
          return (tlModel.VisibleStartTime + tlModel.VisibleTimespan) >= (NavigatorStartTime + NavigatorTimespan);
        }
        else
        {
          return false;
        }
      }
    }

    private bool IsAtLeftEdge
    {
      get
      {
        ITimelineModel tlModel = SequenceModel as ITimelineModel;
        if (tlModel != null)
        {
          // True when the visible start is at or before the navigator start.
          return (tlModel.VisibleStartTime <= NavigatorStartTime);
        }
        else
        {
          return false;
        }
      }
    }

    private void StartAutoScrollTimer()
    {
      // Returns early if the timer is already running, so repeated calls do not start it again.
      if (_autoScrollTimer.IsEnabled)
      {
        return;
      }
      _autoScrollTimer.Start();
    }

    private void OnAutoScrollTimerElapsed(object sender, EventArgs e)
    {
      this.DoAutoScroll();
    }

    private void DoAutoScroll()
    {
      // The stop request from OnAutoScrollChanged is consumed here, on the timer's own tick.
      if (_autoScrollTimerStop)
      {
        _autoScrollTimerStop = false;
        _autoScrollTimer.Stop();
        return;
      }
      if (SequenceModel != null)
      {
        // If the model leaves the start unchanged, for example because it is clamped at a limit,
        // AutoScroll is zeroed and scrolling ends.
        double rememberstart = (SequenceModel as TimelineModel).VisibleStartTime;
        (SequenceModel as TimelineModel).VisibleStartTime += AutoScroll;
        // stop if there is no change after setting the visible start time (if we haven't seen the full timeline yet)
        if (rememberstart == (SequenceModel as TimelineModel).VisibleStartTime)
        {
          AutoScroll = 0;
          return;
        }
      }
      _autoScrollTimer.Start();
    }

    protected override void OnAutoScrollChanged()
    {
      // Zero does not stop the timer directly; it sets the flag that the next tick acts on.
      if (AutoScroll == 0)
      {
        _autoScrollTimerStop = true;
      }
      else
      {
        StartAutoScrollTimer();
      }      
    }
  }
}
