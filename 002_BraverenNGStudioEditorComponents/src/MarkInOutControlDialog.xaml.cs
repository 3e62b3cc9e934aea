/*
 * Modal dialog that lets the user pick a new time for a mark-in or mark-out in one of four ways:
 * an absolute time, an offset from the playhead, an offset from the opposite mark, or an
 * adjustment of the mark's current position. The constructor takes the playhead, marks and
 * timeline end, and SetMakerMaxandMinTime turns them into a min/max range for the active mode.
 * That range keeps the time GetMarkTime produces valid: a mark-in never past the mark-out (or
 * timeline end) and a mark-out never before the mark-in (or zero). Every value setter clamps
 * against that range, and changing Mode recomputes it. Holding a plus or minus button runs a 500
 * ms DispatcherTimer whose step grows with how long the button has been held, and bindings follow
 * all of it through PropertyChanged.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Braveren.PinnacleServices;
    using System.Windows.Threading;
    using Braveren.AppFramework.WPF;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;

    public partial class MarkInOutControlDialog : BraverenWindow, INotifyPropertyChanged
    {
        #region Constructors
        /// <summary>
        /// hasMarkIn and hasMarkOut say whether markIn and markOut hold real positions; when they
        /// are false, the ranges fall back to zero or timelineEnd. Mode is still Absolute here (the
        /// enum's first value), so only the absolute range is computed and _absoluteTime is the
        /// only value clamped during construction.
        /// </summary>
        public MarkInOutControlDialog(bool isMarkIn, bool hasMarkIn, bool hasMarkOut, MTime absoluteTime, MTime playhead, MTime markIn, MTime markOut, MTime timelineEnd, double frameRate)
        {
            InitializeComponent();

            _isMarkIn = isMarkIn;
            _hasMarkIn = hasMarkIn;
            _hasMarkOut = hasMarkOut;
            _markIn = markIn;
            _markOut = markOut;
            _playhead = playhead;
            _timelineEnd = timelineEnd;
            // The field is set directly, because the range is not known yet. The next line
            // computes the range and clamps this value.
            _absoluteTime = absoluteTime;

            this.SetMakerMaxandMinTime();
            // A frame rate of zero becomes 25 so that the step sizes in GetStepByTime, which
            // divide by it, stay finite. Assigning it after the range call is harmless, because no
            // range uses the frame rate.
            _frameRate = frameRate == 0 ? 25 : frameRate;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // CenterOwner positions the dialog against this owner, which is the application's main
            // window.
            this.Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Raises notifications for the properties that have only getters, so bindings read them
        /// once the window has loaded. The repeat timer is only created here, so TimerStart and the
        /// mouse-up handlers depend on Loaded having run first.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Refresh();

            //time button
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Interval = _interval;
            _timer.Tick += Timer_Tick;
        }

        #endregion Constructors

        #region Event Handlers
        /// <summary>
        /// Applies one step to the value of the current Mode, in the direction _isAdd gives. The
        /// step size depends on how long ago the button went down, not on how many ticks have run.
        /// Each write goes through the property setter, which clamps to the range, so holding a
        /// button past a bound leaves the value at that bound. Absolute falls to default and
        /// changes nothing; no button handler starts it.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            TimeSpan span = DateTime.Now - _current;
            double step = this.GetStepByTime(span);
            switch (this.Mode)
            {
                case MarkInOutControlDialog.MarkerPositionMode.FromPlayhead:
                    if (_isAdd)
                    {
                        this.FromPlayheadTime = this.FromPlayheadTime + (MTime)step;
                    }
                    else
                    {
                        this.FromPlayheadTime = this.FromPlayheadTime - (MTime)step;
                    }
                    break;
                case MarkInOutControlDialog.MarkerPositionMode.FromMarkInOrOut:
                    if (_isAdd)
                    {
                        this.FromMarkInOrOutTime = this.FromMarkInOrOutTime + (MTime)step;
                    }
                    else
                    {
                        this.FromMarkInOrOutTime = this.FromMarkInOrOutTime - (MTime)step;
                    }
                    break;
                case MarkInOutControlDialog.MarkerPositionMode.AdjustMarkInOrOut:
                    if (_isAdd)
                    {
                        this.AdjustMarkInOrOutTime = this.AdjustMarkInOrOutTime + (MTime)step;
                    }
                    else
                    {
                        this.AdjustMarkInOrOutTime = this.AdjustMarkInOrOutTime - (MTime)step;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Records the press time and sets Mode first, so the range used by the setters matches the
        /// value about to change. It then applies one step at once, so a single click moves the
        /// value before the first 500 ms tick.
        /// </summary>
        private void TimerStart(bool isAdd, MarkerPositionMode mode)
        {
            //start time
            _current = DateTime.Now;
            this.Mode = mode;
            _isAdd = isAdd;
            // Timer_Tick reads neither argument, so nulls are passed here.
            Timer_Tick(null, null);
            _timer.Start();
        }
        /// <summary>
        /// The step grows with hold time: up to 2 s it is one frame, up to 4 s it is ten frames,
        /// and after that it is 1. At 25 fps, a 1 s hold gives 1 / 25 = 0.04 per tick and a 3 s
        /// hold gives 10 / 25 = 0.4. With ticks every 500 ms, the press-time step and the ticks at
        /// about 0.5, 1, 1.5 and 2 s all use the one-frame size.
        /// </summary>
        private double GetStepByTime(TimeSpan span)
        {
            TimeSpan oneFrameStepSpan = new TimeSpan(0, 0, 2);
            TimeSpan tenFrameStepSpan = new TimeSpan(0, 0, 4);
            if (span <= oneFrameStepSpan)
            {
                return 1 / _frameRate;
            }
            else if ((span > oneFrameStepSpan) && (span <= tenFrameStepSpan))
            {
                return 10 / _frameRate;
            }
            else
            {
                return 1;
            }
        }
        #endregion Event Handlers

        #region Members
        /// <summary>
        /// Delay between repeated steps while a plus or minus button is held.
        /// </summary>
        private TimeSpan _interval = new TimeSpan(0, 0, 0, 0, 500);
        //mark control properties
        private bool _isMarkIn;
        /// <summary>
        /// These two say whether _markIn and _markOut are set; when one is false, the range uses
        /// zero or _timelineEnd in place of that mark.
        /// </summary>
        private bool _hasMarkIn;
        private bool _hasMarkOut;
        private MTime _markIn;
        private MTime _markOut;
        private MTime _playhead;
        private MTime _timelineEnd;


        /// <summary>
        /// absolute, from playhead, from markin/out, adjust markin/out
        /// </summary>
        private MTime _markerMaxtime;
        /// <summary>
        /// Lower bound paired with _markerMaxtime; SetMakerMaxandMinTime rewrites both whenever
        /// Mode changes.
        /// </summary>
        private MTime _markerMintime;
        //control items
        private MTime _absoluteTime = (MTime)0;
        /// <summary>
        /// Each of these values belongs to one mode. Only the active one is clamped when the range
        /// changes, so an inactive one can hold a value outside the current range until its mode is
        /// selected again.
        /// </summary>
        private MTime _fromPlayheadTime = (MTime)0;
        private MTime _fromMarkInOrOutTime = (MTime)0;
        private MTime _adjustMarkInOrOutTime = (MTime)0;
        private double _frameRate;
        //time button
        private DispatcherTimer _timer;
        /// <summary>
        /// Direction of the held button: true adds the step, false subtracts it.
        /// </summary>
        private bool _isAdd;
        /// <summary>
        /// Press time; GetStepByTime measures the hold duration from it.
        /// </summary>
        private DateTime _current;
        private MarkerPositionMode _mode;
        #endregion Members

        #region private functions
        //refresh property
        private void Refresh()
        {
            // IsMarkIn and the derived flags and texts below have no setters, so they never raise
            // notifications themselves; this pushes them to the bindings once.
            OnPropertyChanged("IsMarkIn");
            OnPropertyChanged("Description");

            OnPropertyChanged("FromMarkInOrOutText");
            OnPropertyChanged("AdjustMarkInOrOutText");
            OnPropertyChanged("FromMarkInOrOutEnable");
            OnPropertyChanged("AdjustMarkInOrOutEnable");

            OnPropertyChanged("FrameRate");
        }
        //the new mark location to jump to after clicking the ok button
        public MTime GetMarkTime()
        {
            // Converts the active mode's value into a timeline time. FromMarkInOrOut measures from
            // the opposite mark: a mark-in is placed relative to the mark-out, and a mark-out
            // relative to the mark-in. AdjustMarkInOrOut measures from the mark being edited.
            // Example: editing the mark-in with playhead 4 and FromPlayheadTime -1 gives 3.
            switch (this.Mode)
            {
                case MarkerPositionMode.Absolute:
                    return this.AbsoluteTime;
                case MarkerPositionMode.FromPlayhead:
                    return this._playhead + this.FromPlayheadTime;
                case MarkerPositionMode.FromMarkInOrOut:
                    return (_isMarkIn == true) ? (_markOut + this.FromMarkInOrOutTime) : (this._markIn + this.FromMarkInOrOutTime);
                case MarkerPositionMode.AdjustMarkInOrOut:
                    return (_isMarkIn == true) ? (this._markIn + this.AdjustMarkInOrOutTime) : (this._markOut + this.AdjustMarkInOrOutTime);
                default:
                    return (MTime)0;
            }
        }
        /// <summary>
        /// Sets the range of the active mode's value so that GetMarkTime lands in bounds. A mark-in
        /// stays between 0 and the mark-out, or the timeline end when there is no mark-out. A
        /// mark-out stays between the mark-in (or 0 when there is none) and the timeline end.
        /// Offset modes subtract their reference point from those bounds. Example: mark-in,
        /// mark-out 10, playhead 4, end 30 gives a FromPlayhead range of -4 to 6.
        /// </summary>
        private void SetMakerMaxandMinTime()
        {
            switch (this.Mode)
            {
                case MarkerPositionMode.Absolute:
                    if (_isMarkIn == true)
                    {
                        this.MarkerMaxtime = (_hasMarkOut == true) ? _markOut : _timelineEnd;
                        this.MarkerMintime = (MTime)0;
                    }
                    else
                    {
                        this.MarkerMaxtime = _timelineEnd;
                        this.MarkerMintime = _hasMarkIn == true ? _markIn : (MTime)0;
                    }
                    // The field is clamped through ref and the notification is raised
                    // unconditionally, bypassing the setter's change check, so the binding always
                    // rereads the value after the range moves.
                    this.GetLimitTime(ref _absoluteTime);
                    OnPropertyChanged("AbsoluteTime");
                    break;
                case MarkerPositionMode.FromPlayhead:
                    if (_isMarkIn == true)
                    {
                        this.MarkerMaxtime = (_hasMarkOut == true) ? (_markOut - _playhead) : (_timelineEnd - _playhead);
                        this.MarkerMintime = -_playhead;
                    }
                    else
                    {
                        this.MarkerMaxtime = _timelineEnd - _playhead;
                        this.MarkerMintime = _hasMarkIn == true ? (_markIn - _playhead) : -_playhead;
                    }
                    GetLimitTime(ref _fromPlayheadTime);
                    OnPropertyChanged("FromPlayheadTime");
                    break;
                case MarkerPositionMode.FromMarkInOrOut:
                    // This mode ignores the has-mark flags because it is only enabled when the
                    // opposite mark exists (see FromMarkInOrOutEnable). For a mark-in the offset
                    // runs from -markOut to 0, placing it between 0 and the mark-out. For a
                    // mark-out it runs from 0 to end minus mark-in.
                    this.MarkerMaxtime = (_isMarkIn == true) ? (MTime)0 : (_timelineEnd - _markIn);
                    this.MarkerMintime = (_isMarkIn == true) ? -_markOut : (MTime)0;
                    GetLimitTime(ref _fromMarkInOrOutTime);
                    OnPropertyChanged("FromMarkInOrOutTime");
                    break;
                case MarkerPositionMode.AdjustMarkInOrOut:
                    // Example: editing a mark-out of 20 with mark-in 5 and end 30 gives a range of
                    // -15 to 10, so the mark-out plus the offset stays within 5 to 30.
                    if (_isMarkIn)
                    {
                        this.MarkerMaxtime = (_hasMarkOut == true) ? (_markOut - _markIn) : (_timelineEnd - _markIn);
                        this.MarkerMintime = -_markIn;
                    }
                    else
                    {
                        this.MarkerMaxtime = _timelineEnd - _markOut;
                        this.MarkerMintime = _hasMarkIn == true ? (_markIn - _markOut) : -_markOut;
                    }
                    GetLimitTime(ref _adjustMarkInOrOutTime);
                    OnPropertyChanged("AdjustMarkInOrOutTime");
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Clamps the value in place to the range MarkerMintime to MarkerMaxtime. The max check
        /// runs first, so if the minimum exceeds the maximum, the result is the minimum. Example:
        /// with a range of -4 to 6, a value of 9 becomes 6 and a value of -7 becomes -4.
        /// </summary>
        private void GetLimitTime(ref MTime time)
        {
            if (time > MarkerMaxtime)
            {
                time = MarkerMaxtime;
            }
            if (time < MarkerMintime)
            {
                time = MarkerMintime;
            }
        }
        #endregion private functions

        #region Event Handlers
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it, and ShowDialog
            // returns this value.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void FromPlayheadTimeAdd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each button pairs mouse-down and mouse-up: down starts stepping, up stops it.
            // Preview (tunneling) events reach these handlers before the button handles the click
            // itself.
            TimerStart(true, MarkerPositionMode.FromPlayhead);
        }
        private void FromPlayheadTimeAdd_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stopping leaves the value where the last step put it. The next press resets
            // _current, so stepping starts again at the one-frame size.
            _timer.Stop();
        }

        private void FromPlayheadTimeSub_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TimerStart(false, MarkerPositionMode.FromPlayhead);
        }
        private void FromPlayheadTimeSub_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _timer.Stop();
        }
        private void FromMarkInOrOutTimeAdd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TimerStart(true, MarkerPositionMode.FromMarkInOrOut);
        }

        private void FromMarkInOrOutTimeAdd_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _timer.Stop();
        }

        private void FromMarkInOrOutTimeSub_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TimerStart(false, MarkerPositionMode.FromMarkInOrOut);
        }

        private void FromMarkInOrOutTimeSub_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _timer.Stop();
        }

        private void AdjustMarkInOrOutTimeAdd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TimerStart(true, MarkerPositionMode.AdjustMarkInOrOut);
        }

        private void AdjustMarkInOrOutTimeAdd_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _timer.Stop();
        }

        private void AdjustMarkInOrOutTimeSub_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TimerStart(false, MarkerPositionMode.AdjustMarkInOrOut);
        }

        private void AdjustMarkInOrOutTimeSub_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _timer.Stop();
        }
        #endregion Event Handlers

        #region Properties
        /// <summary>
        /// get property of is mark in or not
        /// </summary>
        public bool IsMarkIn
        {
            get
            {
                return _isMarkIn;
            }
        }

        /// <summary>
        /// The property of mark from mark in/out enable
        /// </summary>
        public bool FromMarkInOrOutEnable
        {
            get
            {
                // True only when the opposite mark exists, since this mode measures from it.
                if (_isMarkIn == true && _hasMarkOut == true)
                {
                    return true;
                }
                else if (_isMarkIn == false && _hasMarkIn == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// The property of adjust mark in/out enable
        /// </summary>
        public bool AdjustMarkInOrOutEnable
        {
            get
            {
                // True only when the mark being edited already exists, since this mode adjusts
                // that mark's current position.
                if (_isMarkIn == true && _hasMarkIn == true)
                {
                    return true;
                }
                else if (_isMarkIn == false && _hasMarkOut == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Localized text chosen by which mark is being edited.
        /// </summary>
        public string Description
        {
            get
            {
                if (_isMarkIn == true)
                {
                    return StringTranslator.GetString("MarkInOutControlDialog.Description.MarkIn");
                }
                else
                {
                    return StringTranslator.GetString("MarkInOutControlDialog.Description.MarkOut");
                }
            }
        }
        /// <summary>
        /// get the property of mark from mark in/out text
        /// </summary>
        public string FromMarkInOrOutText
        {
            get
            {
                // For a mark-in the reference is the mark-out, and for a mark-out it is the
                // mark-in, matching GetMarkTime.
                return _isMarkIn == true ? StringTranslator.GetString("MarkInOutControlDialog.FromMarkOut") : StringTranslator.GetString("MarkInOutControlDialog.FromMarkIn");
            }
        }
        /// <summary>
        /// get the property of adjust mark in/out text
        /// </summary>
        public string AdjustMarkInOrOutText
        {
            get
            {
                return _isMarkIn == true ? StringTranslator.GetString("MarkInOutControlDialog.AdjustMarkIn") : StringTranslator.GetString("MarkInOutControlDialog.AdjustMarkOut");
            }
        }
        /// <summary>
        /// set and get the position mode
        /// </summary>
        public MarkerPositionMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                // Only a real change recomputes and reclamps; setting the mode that is already
                // active does nothing.
                if (_mode != value)
                {
                    _mode = value;
                    // The range is recomputed before the Mode notification, so handlers reacting
                    // to Mode already see the new bounds.
                    this.SetMakerMaxandMinTime();
                    this.OnPropertyChanged("Mode");
                }
            }
        }
        /// <summary>
        /// set and get the property of marker
        /// </summary>
        public MTime MarkerMaxtime
        {
            get
            {
                return _markerMaxtime;
            }
            set
            {
                if (_markerMaxtime != value)
                {
                    _markerMaxtime = value;
                    OnPropertyChanged("MarkerMaxtime");
                }
            }
        }
        /// <summary>
        /// set and get the property of marker
        /// </summary>
        public MTime MarkerMintime
        {
            get
            {
                return _markerMintime;
            }
            set
            {
                if (_markerMintime != value)
                {
                    _markerMintime = value;
                    OnPropertyChanged("MarkerMintime");
                }
            }
        }
        /// <summary>
        /// set and get the control item property
        /// </summary>
        public MTime AbsoluteTime
        {
            get
            {
                return _absoluteTime;
            }
            set
            {
                // Each setter clamps against the range of the current Mode, whichever field it
                // belongs to, so Mode must already be the matching mode. The radio flags and
                // TimerStart set Mode before any value changes.
                GetLimitTime(ref value);
                if (_absoluteTime != value)
                {
                    _absoluteTime = value;
                    OnPropertyChanged("AbsoluteTime");
                }
            }
        }
        /// <summary>
        /// set and get the control item property
        /// </summary>
        public MTime FromPlayheadTime
        {
            get
            {
                return _fromPlayheadTime;
            }
            set
            {
                GetLimitTime(ref value);
                if (_fromPlayheadTime != value)
                {
                    _fromPlayheadTime = value;
                    OnPropertyChanged("FromPlayheadTime");
                }
            }
        }
        /// <summary>
        /// set and get the control item property
        /// </summary>
        public MTime FromMarkInOrOutTime
        {
            get
            {
                return _fromMarkInOrOutTime;
            }
            set
            {
                // For a mark-in this value is never positive, because its range tops out at 0.
                GetLimitTime(ref value);
                if (_fromMarkInOrOutTime != value)
                {
                    _fromMarkInOrOutTime = value;
                    OnPropertyChanged("FromMarkInOrOutTime");
                }
            }
        }
        /// <summary>
        /// set and get the control item property
        /// </summary>
        public MTime AdjustMarkInOrOutTime
        {
            get
            {
                return _adjustMarkInOrOutTime;
            }
            set
            {
                GetLimitTime(ref value);
                if (_adjustMarkInOrOutTime != value)
                {
                    _adjustMarkInOrOutTime = value;
                    OnPropertyChanged("AdjustMarkInOrOutTime");
                }
            }
        }
        /// <summary>
        /// get the framerate
        /// </summary>
        public double FrameRate
        {
            get
            {
                // Never zero, because the constructor replaces 0 with 25.
                return _frameRate;
            }
        }

        // The check boxs of the radiobuttons
        private bool _isAbsoluteTimeInEdit;
        /// <summary>
        /// Backs a radio button. Becoming true selects this flag's mode. Becoming false does
        /// nothing else, because another flag turning true selects the next mode.
        /// </summary>
        public bool IsAbsoluteTimeInEdit
        {
            get
            {
                return this._isAbsoluteTimeInEdit;
            }

            set
            {
                if (this._isAbsoluteTimeInEdit != value)
                {
                    this._isAbsoluteTimeInEdit = value;

                    if (this._isAbsoluteTimeInEdit)
                    {
                        this.Mode = MarkInOutControlDialog.MarkerPositionMode.Absolute;
                    }

                    this.OnPropertyChanged("IsAbsoluteTimeInEdit");
                }
            }
        }

        private bool _isFromPlayheadTimeInEdit;
        /// <summary>
        /// Same pattern as IsAbsoluteTimeInEdit: setting it true switches Mode before the
        /// notification, so the range is already updated for the playhead offset.
        /// </summary>
        public bool IsFromPlayheadTimeInEdit
        {
            get
            {
                return this._isFromPlayheadTimeInEdit;
            }

            set
            {
                if (this._isFromPlayheadTimeInEdit != value)
                {
                    this._isFromPlayheadTimeInEdit = value;

                    if (this._isFromPlayheadTimeInEdit)
                    {
                        this.Mode = MarkInOutControlDialog.MarkerPositionMode.FromPlayhead;
                    }

                    this.OnPropertyChanged("IsFromPlayheadTimeInEdit");
                }
            }
        }

        private bool _isFromMarkInOrOutTimeInEdit;
        public bool IsFromMarkInOrOutTimeInEdit
        {
            get
            {
                return this._isFromMarkInOrOutTimeInEdit;
            }

            set
            {
                if (this._isFromMarkInOrOutTimeInEdit != value)
                {
                    this._isFromMarkInOrOutTimeInEdit = value;

                    if (this._isFromMarkInOrOutTimeInEdit)
                    {
                        this.Mode = MarkInOutControlDialog.MarkerPositionMode.FromMarkInOrOut;
                    }

                    this.OnPropertyChanged("IsFromMarkInOrOutTimeInEdit");
                }
            }
        }

        private bool _isAdjustMarkInOrOutTimeInEdit;
        public bool IsAdjustMarkInOrOutTimeInEdit
        {
            get
            {
                return this._isAdjustMarkInOrOutTimeInEdit;
            }

            set
            {
                if (this._isAdjustMarkInOrOutTimeInEdit != value)
                {
                    this._isAdjustMarkInOrOutTimeInEdit = value;

                    if (this._isAdjustMarkInOrOutTimeInEdit)
                    {
                        this.Mode = MarkInOutControlDialog.MarkerPositionMode.AdjustMarkInOrOut;
                    }

                    this.OnPropertyChanged("IsAdjustMarkInOrOutTimeInEdit");
                }
            }
        }
        #endregion Properties

        #region property changed
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a listener is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion property changed

        #region EnumType
        /// <summary>
        /// Absolute is the first member, so it is the value _mode starts with and the mode used by
        /// the constructor's range call.
        /// </summary>
        public enum MarkerPositionMode
        {
            Absolute,
            FromPlayhead,
            FromMarkInOrOut,
            AdjustMarkInOrOut
        }
        #endregion
    }
}
