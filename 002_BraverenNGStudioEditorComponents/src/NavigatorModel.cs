/*
 * Keeps a navigator window, a start time and a timespan, over a timeline model and exposes scroll
 * and zoom commands for it. Zoom commands and editor-mode scrolling set a constrained target and
 * animate towards it with a 50 ms DispatcherTimer, halving the remaining gap on each tick. Outside
 * editor mode, scrolling and wheel zoom change the timeline's visible range instead. The navigator
 * values are copied into the timeline, and when the visible range or timeline length changes, the
 * window is re-fitted to contain that range. Every change to the window re-raises the enable state
 * of all commands. TimelineModel must be set before the commands or the timer are used.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class NavigatorModel : Model, INavigatorModel, IContextNavigationModel
    {
        /// <summary>
        /// Smallest navigator span allowed in editor mode; UpdateConstraints clamps to it, and zoom
        /// in turns off at or below it.
        /// </summary>
        private const double MAXEDITORZOOM = 1.0;
        /// <summary>
        /// Current navigator window; both values are replaced from the timeline's start and length
        /// when TimelineModel is set.
        /// </summary>
        private double _navigatorStartTime = 0;
        private double _navigatorTimespan = 120;
        private bool _isEditorMode = true;
        private ITimelineModel _timelineModel;

        private readonly ModelCommand _navigatorScrollLeftCommand;
        private readonly ModelCommand _navigatorScrollRightCommand;
        private readonly ModelCommand _navigatorZoomInCommand;
        private readonly ModelCommand _navigatorZoomOutCommand;
        private readonly ModelCommand _navigatorZoomTimespanCommand;
        private readonly ModelCommand _navigatorZoomEntireMovieCommand;
        /// <summary>
        /// Target window that the goto timer animates towards.
        /// </summary>
        private double _gotoNavigatorStartTime = 0;
        private double _gotoNavigatorTimespan = 120;
        /// <summary>
        /// Created on the first StartTimer on the timeline's UI dispatcher and reused after that.
        /// </summary>
        private DispatcherTimer _gotoTimer;
        private ZoomCalculator _zoomCalculator;
        /// <summary>
        /// Animation position, moved halfway to the target on each tick and copied into the
        /// navigator properties; an animation starts from wherever the previous one left these, or
        /// from 0 the first time.
        /// </summary>
        private double _unrangedNavigatorStartTime = 0;
        private double _unrangedNavigatorTimeSpan = 0;

        public NavigatorModel()
        {
            _navigatorScrollLeftCommand = new ModelCommand(ExecuteNavigatorScrollLeft,
                                                            CanExecuteNavigatorScrollLeft);
            _navigatorScrollRightCommand = new ModelCommand(ExecuteNavigatorScrollRight,
                                                            CanExecuteNavigatorScrollRight);

            _navigatorZoomInCommand = new ModelCommand(ExecuteNavigatorZoomIn,
                                                            CanExecuteNavigatorZoomIn);
            _navigatorZoomOutCommand = new ModelCommand(ExecuteNavigatorZoomOut,
                                                            CanExecuteNavigatorZoomOut);
            _navigatorZoomTimespanCommand = new ModelCommand(ExecuteNavigatorZoomTimespan,
                                                            CanExecuteNavigatorZoomTimespan);
            _navigatorZoomEntireMovieCommand = new ModelCommand(ExecuteNavigatorZoomEntireMovie,
                                                                CanExecuteNavigatorZoomEntireMovie);

            _zoomCalculator = new ZoomCalculator(double.NegativeInfinity, double.PositiveInfinity, 0);

            // Wheel input reaches the model through these delegates.
            ZoomByWheelCallback = DoZoomByWheel;
            ScrubByWheelCallback = DoScrubByWheel;
        }

        #region ModelCommands

        public string Description { get { return "Navigator Model"; } }

        public bool IsEditorMode
        {
            get { return _isEditorMode; }
            set { _isEditorMode = value; }
        }

        public ITimelineModel TimelineModel
        {
            get { return _timelineModel; }
            // Moves the PropertyChanged subscription to the new model and resets both the current
            // and goto windows to its start and length; assigning null only unsubscribes and keeps
            // the window values.
            set
            {
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged -= OnTimelineModelPropertyChanged;
                }

                _timelineModel = value;
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged += OnTimelineModelPropertyChanged;

                    _navigatorTimespan = _timelineModel.TimelineLength;
                    _gotoNavigatorTimespan = _navigatorTimespan;

                    _navigatorStartTime = _timelineModel.TimelineStart;
                    _gotoNavigatorStartTime = _navigatorStartTime;
                }
                OnPropertyChanged("TimelineModel");
            }
        }

        private void StopTimer()
        {
            if (_gotoTimer != null)
            {
                _gotoTimer.Stop();
            }
        }

        private void StartTimer()
        {
            if (_gotoTimer == null)
            {
                // Ticks every 50 ms on the timeline's dispatcher, so GotoTimerTick runs on that
                // thread; the first start needs _timelineModel set.
                _gotoTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Normal, GotoTimerTick, _timelineModel.UIDispatcher);
            }
            _gotoTimer.Start();
        }

        /// <summary>
        /// An enabled timer means an animation is running; OnTimelineModelPropertyChanged uses this
        /// to avoid re-fitting partway through one.
        /// </summary>
        private bool IsAnimatingZooming()
        {
            return _gotoTimer != null && _gotoTimer.IsEnabled;
        }

        /// <summary>
        /// A zoom is allowed only if the constraints leave the span unchanged. For example, outside
        /// editor mode with a visible span of 10, a request for 5 is clamped to 10 and refused. In
        /// editor mode the check also carries the side effects of UpdateConstraints.
        /// </summary>
        private bool CanZoomNavigator(double navigatorStart, double navigatorTimespan)
        {
            double predictionTimespan = navigatorTimespan;
            UpdateConstraints(ref navigatorStart, ref navigatorTimespan);

            return DoubleUtil.AreClose(predictionTimespan, navigatorTimespan);
        }

        /// <summary>
        /// Stores the clamped target and starts the animation; calling this partway through an
        /// animation only retargets it.
        /// </summary>
        private void GotoTimer(double start, double span)
        {
            _gotoNavigatorStartTime = start;
            _gotoNavigatorTimespan = span;
            UpdateConstraints(ref _gotoNavigatorStartTime, ref _gotoNavigatorTimespan);
            StartTimer();
        }

        public ICommand NavigatorZoomTimespanCommand
        {
            get { return _navigatorZoomTimespanCommand; }
        }

        /// <summary>
        /// The parameter must be a numeric string; anything else does nothing.
        /// </summary>
        private void ExecuteNavigatorZoomTimespan(object parameter)
        {
            double span;
            if(Double.TryParse(parameter as string, out span))
            {
                ZoomNavigator(span);
            }
        }
        private bool CanExecuteNavigatorZoomTimespan(object parameter)
        {
            double span;
            // Runs the zoom in test-only mode, so the enable state matches what Execute would do.
            return Double.TryParse(parameter as string, out span) && ZoomNavigatorCore(span, true);
        }

        public void ZoomNavigator(double span)
        {
            ZoomNavigatorCore(span, false);
        }

        /// <summary>
        /// Centres the new span on the centre of the visible range, or in editor mode on the
        /// selected clip if there is one. For example, visible start 10 and visible span 20 (centre
        /// 20) with a span of 40 give start (20 - 40 + 20) / 2 = 0.
        /// </summary>
        private bool ZoomNavigatorCore(double span, bool testOnly)
        {
            double start = (2 * _timelineModel.VisibleStartTime - span + _timelineModel.VisibleTimespan) / 2;
            double clipStart;
            double clipEnd;
            if (_isEditorMode 
                && SequenceHelper.GetSelectedClipRec(_timelineModel.Sequence, out clipStart, out clipEnd))
            {
                start = (2 * clipStart - span + clipEnd) / 2;
            }

            if (!CanZoomNavigator(start, span))
            {
                return false;
            }
            if (!testOnly)
            {
                GotoTimer(start, span);
            }
            return true;
        }

        public ICommand NavigatorZoomEntireMovieCommand
        {
            get { return _navigatorZoomEntireMovieCommand; }
        }

        /// <summary>
        /// A missing or unparseable parameter parses as false and is inverted to true, so the jump
        /// is immediate; "true" becomes false and animates.
        /// </summary>
        private void ExecuteNavigatorZoomEntireMovie(object parameter)
        {
            bool result;
            bool.TryParse(parameter as string, out result);
            ZoomEntireMovie(!result);
        }
        private bool CanExecuteNavigatorZoomEntireMovie(object parameter)
        {
            bool withoutAnimation;
            bool.TryParse(parameter as string, out withoutAnimation);
            return ZoomEntireMovieCore(!withoutAnimation, true);
        }

        public void ZoomEntireMovie(bool withoutAnimation)
        {
            ZoomEntireMovieCore(withoutAnimation, false);
        }

        /// <summary>
        /// Targets TimelineStart as the start and SequenceEnd as the span.
        /// </summary>
        private bool ZoomEntireMovieCore(bool withoutAnimation, bool testOnly)
        {
            if(TimelineModel == null)
            {
                return false;
            }

            double start = TimelineModel.TimelineStart;
            double span = TimelineModel.SequenceEnd;

            if (!CanZoomNavigator(start, span))
            {
                return false;
            }

            if (testOnly)
            {
                return true;
            }

            // zoom to entire sequence instead of timeline width
            if (withoutAnimation)
            {
                // Applies the constrained target directly, without starting the timer.
                _gotoNavigatorStartTime = TimelineModel.TimelineStart;
                _gotoNavigatorTimespan = TimelineModel.SequenceEnd;
                UpdateConstraints(ref _gotoNavigatorStartTime, ref _gotoNavigatorTimespan);

                NavigatorStartTime = _gotoNavigatorStartTime;
                NavigatorTimespan = _gotoNavigatorTimespan;
            }
            else
            {
                GotoTimer(TimelineModel.TimelineStart, TimelineModel.SequenceEnd);
            }
            return true;
        }

        /// <summary>
        /// In editor mode this animates to the new start at the current span. Otherwise it sets the
        /// timeline's visible start at once, with no constraints.
        /// </summary>
        public void ScrollNavigator(double start)
        {
            _gotoNavigatorStartTime = start;
            _gotoNavigatorTimespan = NavigatorTimespan;
            if(IsEditorMode)
            {
                UpdateConstraints(ref _gotoNavigatorStartTime, ref _gotoNavigatorTimespan);
                StartTimer();
            }
            else
            {
                _gotoNavigatorStartTime = start;
                TimelineModel.VisibleStartTime = _gotoNavigatorStartTime;
            }
        }

        /// <summary>
        /// Shifts the visible range by 1% of its width; e.g. a visible span of 50 moves by 0.5.
        /// </summary>
        private void ScrollGlass(bool up)
        {
            TimelineModel.VisibleStartTime += (up ? 1 : -1) * TimelineModel.VisibleTimespan / 100;
        }

        #endregion ModelCommands

        #region WheelCallback

        public Action<int> ZoomByWheelCallback { get; private set; }
        public Action<int, bool> ScrubByWheelCallback { get; private set; }

        /// <summary>
        /// Zooms the timeline around the scrubber when it lies inside the visible range, otherwise
        /// around the visible centre. A negative diff uses a ratio of 1.3, and zero or positive
        /// uses 1/1.3.
        /// </summary>
        private void DoZoomByWheel(int diff)
        {
            if(IsEditorMode)
            {
                return;
            }

            double ratio = diff < 0 ? 1.3 : (1.0 / 1.3);

            MTime markTime = (MTime)TimelineModel.ScrubberTime;

            if( markTime < (MTime)TimelineModel.VisibleStartTime
                || markTime > (MTime)(TimelineModel.VisibleStartTime + TimelineModel.VisibleTimespan))
            {
                markTime = (MTime)(TimelineModel.VisibleStartTime + TimelineModel.VisibleTimespan / 2);
            }

            TimelineModel.Zoom(ratio, markTime, false);
        }
        /// <summary>
        /// A positive delta runs the scroll-left command; zero or negative runs scroll-right.
        /// </summary>
        private void DoScrubByWheel(int diff, bool bForceFrameScrub)
        {
            if(diff > 0)
            {
                _navigatorScrollLeftCommand.Execute(null);
            }
            else
            {
                _navigatorScrollRightCommand.Execute(null);
            }
        }
        #endregion WheelCallback

        /// <summary>
        /// First clamps the target start to TimelineStart. Each tick then halves the remaining gap:
        /// going from 0 to a target of 100, the start reads 50, 75, 87.5 and so on. Once both gaps
        /// are under 0.1, it snaps to the exact target and stops the timer.
        /// </summary>
        private void GotoTimerTick(object sender, EventArgs e)
        {
            if(_gotoNavigatorStartTime < TimelineModel.TimelineStart)
            {
                _gotoNavigatorStartTime = TimelineModel.TimelineStart;
            }

            _unrangedNavigatorStartTime += (_gotoNavigatorStartTime - _unrangedNavigatorStartTime) / 2;
            _unrangedNavigatorTimeSpan += (_gotoNavigatorTimespan - _unrangedNavigatorTimeSpan) / 2;

            NavigatorStartTime = _unrangedNavigatorStartTime;
            NavigatorTimespan = _unrangedNavigatorTimeSpan;

            if(Math.Abs(_unrangedNavigatorStartTime - _gotoNavigatorStartTime) < 0.1
                && Math.Abs(_unrangedNavigatorTimeSpan - _gotoNavigatorTimespan) < 0.1)
            {
                NavigatorStartTime = _gotoNavigatorStartTime;
                NavigatorTimespan = _gotoNavigatorTimespan;
                StopTimer();
            }
        }

        /// <summary>
        /// Outside editor mode, changes to the visible range or timeline length re-fit the
        /// navigator, unless an animation is running.
        /// </summary>
        protected virtual void OnTimelineModelPropertyChanged(object sender, 
                                                              System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "VisibleStartTime":
                case "VisibleTimespan":
                case "TimelineLength":
                    if (!_isEditorMode)
                    {
                        if (!IsAnimatingZooming())
                        {
                            RangeNavigatorToVisibleArea();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Adjusts a proposed window in place. In editor mode only the MAXEDITORZOOM minimum span
        /// applies. Otherwise the span is widened to at least the visible span and the start
        /// shifted so the window contains the visible range. For example, visible 30..40 with a
        /// proposed start of 0 and span of 20 moves the start to 40 - 20 = 20; since 30 is not
        /// below 20, it stays there.
        /// </summary>
        private void UpdateConstraints(ref double start,
                                       ref double span)
        {
            if (_timelineModel == null)
            {
                return;
            }
            if(IsEditorMode)
            {
                if (span <= MAXEDITORZOOM)
                {
                    span = MAXEDITORZOOM;
                    // When span refers to _gotoNavigatorTimespan itself, as from GotoTimer, this
                    // assignment wins, so a clamped editor zoom targets the current span rather
                    // than MAXEDITORZOOM; called with locals, it still overwrites the goto span.
                    _gotoNavigatorTimespan = NavigatorTimespan;
                }
                _navigatorZoomInCommand.OnCanExecuteChanged();

            }
            else
            {
                if (_timelineModel.VisibleTimespan > span)
                {
                    span = _timelineModel.VisibleTimespan;
                }

                if (_timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan > start + span)
                {
                    start = (_timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan) - span;
                }

                // Adjust start time if start time creates negative TimelineLength
                if (_timelineModel.VisibleStartTime < start)
                {
                    start = _timelineModel.VisibleStartTime;
                }
            }
        }
        
        /// <summary>
        /// Re-raises CanExecuteChanged on all six commands so bound controls re-query them after
        /// any window change.
        /// </summary>
        private void UpdateEnables()
        {
            _navigatorScrollLeftCommand.OnCanExecuteChanged();
            _navigatorScrollRightCommand.OnCanExecuteChanged();
            _navigatorZoomInCommand.OnCanExecuteChanged();
            _navigatorZoomOutCommand.OnCanExecuteChanged();
            _navigatorZoomTimespanCommand.OnCanExecuteChanged();
            _navigatorZoomEntireMovieCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Stops any animation, resets the window to the full timeline if it runs past TimelineEnd,
        /// then widens and shifts it by the same rules as UpdateConstraints so it contains the
        /// visible range.
        /// </summary>
        private void RangeNavigatorToVisibleArea()
        {
            if(_timelineModel == null)
            {
                return;
            }

            StopTimer();

            if (NavigatorStartTime + NavigatorTimespan > _timelineModel.TimelineEnd)
            {
                NavigatorStartTime = _timelineModel.TimelineStart;
                NavigatorTimespan = _timelineModel.TimelineLength;
            }

            if (_timelineModel.VisibleTimespan > NavigatorTimespan)
            {
                NavigatorTimespan = _timelineModel.VisibleTimespan;
            }

            if (_timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan > NavigatorStartTime + NavigatorTimespan)
            {
                NavigatorStartTime = (_timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan) - NavigatorTimespan;
            }

            // Adjust start time if start time creates negative TimelineLength
            if (_timelineModel.VisibleStartTime < NavigatorStartTime)
            {
                NavigatorStartTime = _timelineModel.VisibleStartTime;
            }
            UpdateEnables();
        }

        #region INavigatorModel members
        /// <summary>
        /// Equal values are ignored, raising no notification; outside editor mode each change is
        /// mirrored into the timeline's NavigatorVisibleStartTime.
        /// </summary>
        public double NavigatorStartTime
        {
            get { return _navigatorStartTime; }
            set
            {
                if (_navigatorStartTime != value)
                {
                    _navigatorStartTime = value;

                    if (!_isEditorMode)
                    {
                        _timelineModel.NavigatorVisibleStartTime = _navigatorStartTime;
                    }

                    OnPropertyChanged("NavigatorStartTime");
                    UpdateEnables();
                }
            }
        }

        public double NavigatorTimespan
        {
            get { return _navigatorTimespan; }
            set
            {
                if (_navigatorTimespan != value)
                {
                    _navigatorTimespan = value;

                    NavigatorStartTime = NavigatorStartTime;

                    // Outside editor mode the span is mirrored into the timeline's
                    // NavigatorVisibleDuration.
                    if (!_isEditorMode)
                    {
                        _timelineModel.NavigatorVisibleDuration = _navigatorTimespan;
                    }

                    OnPropertyChanged("NavigatorTimespan");
                    UpdateEnables();
                }
            }
        }

        public ICommand NavigatorScrollLeftCommand
        {
            get { return _navigatorScrollLeftCommand; }
        }

        private void ExecuteNavigatorScrollLeft(object parameter)
        {
            if (IsEditorMode)
            {
                // Each editor-mode step is a twentieth of the window; e.g. a span of 60 moves the
                // start by 3.
                ScrollNavigator(NavigatorStartTime - NavigatorTimespan / 20);
            }
            else
            {
                ScrollGlass(false);
            }
        }
        /// <summary>
        /// Compares the visible range with TimelineStart outside editor mode, and the navigator
        /// window in editor mode.
        /// </summary>
        private bool CanExecuteNavigatorScrollLeft(object parameter)
        {
            if (!IsEditorMode)
            {
                return _timelineModel.VisibleStartTime > _timelineModel.TimelineStart;
            }

            return NavigatorStartTime > _timelineModel.TimelineStart;
        }

        public ICommand NavigatorScrollRightCommand
        {
            get { return _navigatorScrollRightCommand; }
        }

        private void ExecuteNavigatorScrollRight(object parameter)
        {
            if (IsEditorMode)
            {
                ScrollNavigator(NavigatorStartTime + NavigatorTimespan / 20);
            }
            else
            {
                ScrollGlass(true);
            }
        }
        /// <summary>
        /// Compares the end of the visible range with TimelineEnd outside editor mode, and the end
        /// of the navigator window in editor mode.
        /// </summary>
        private bool CanExecuteNavigatorScrollRight(object parameter)
        {
            if (!IsEditorMode)
            {
                return _timelineModel.VisibleStartTime + _timelineModel.VisibleTimespan < _timelineModel.TimelineEnd;
            }

            return NavigatorStartTime + NavigatorTimespan < _timelineModel.TimelineEnd;
        }

        public ICommand NavigatorZoomInCommand
        {
            get { return _navigatorZoomInCommand; }
        }

        private void ExecuteNavigatorZoomIn(object parameter)
        {
            // Halves the span, centred as in ZoomNavigatorCore; nothing happens if
            // CanZoomNavigator refuses the result.
            ZoomNavigator(NavigatorTimespan / 2);
        }
        private bool CanExecuteNavigatorZoomIn(object parameter)
        {
            // Zoom in stays available while the window is wider than the visible range and, in
            // editor mode, also wider than MAXEDITORZOOM.
            bool bEnable = NavigatorTimespan > _timelineModel.VisibleTimespan;
            if (IsEditorMode)
            {
                bEnable &= NavigatorTimespan > MAXEDITORZOOM;
            }
            return bEnable;
        }

        public ICommand NavigatorZoomOutCommand
        {
            get { return _navigatorZoomOutCommand; }
        }

        private void ExecuteNavigatorZoomOut(object parameter)
        {
            // Doubles the span; the result still has to pass CanZoomNavigator or nothing happens.
            ZoomNavigator(NavigatorTimespan * 2);
        }
        private bool CanExecuteNavigatorZoomOut(object parameter)
        {
            if (!IsEditorMode)
            {
                // Outside editor mode, zoom out is allowed while the navigator ends before the
                // timeline's furthest zoom-out (MAXTIMELINEZOOMOUT).
                return NavigatorStartTime + NavigatorTimespan < Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineModel.MAXTIMELINEZOOMOUT;
            }
            // In editor mode, zoom out stops once the window spans the whole TimelineLength.
            return NavigatorTimespan < _timelineModel.TimelineLength;
        }

        #endregion INavigatorModel members

        /// <summary>
        /// Stops any animation and detaches from the timeline, which removes the PropertyChanged
        /// handler, before the base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            StopTimer();
            TimelineModel = null;
            return base.Shutdown();
        }

        #region IContextNavigationModel
        public event Action<IContextNavigationModel, object, string> EditingObjectChanged;

        public object CurrentActiveObject
        {
            // Reads straight from the timeline, so TimelineModel must be set.
            get { return _timelineModel.ObjectsToEdit; }
        }

        /// <summary>
        /// Looks up the clip by track and clip index and makes the clip, sequence and track the
        /// timeline's ObjectsToEdit. It then notifies subscribers with an empty string and
        /// refreshes the document and the view.
        /// </summary>
        public void OnEditingObjectChanged(uint trackIndex, uint clipIndex)
        {
            ITrack track = _timelineModel.Sequence.GetTrack(trackIndex);
            IBaseClip clip = track.GetClip(clipIndex);
            ObjectsInDocument objects = new ObjectsInDocument(_timelineModel.Document, new ID[] { clip.ObjectId, _timelineModel.Sequence.ObjectId, track.ObjectId });
            _timelineModel.ObjectsToEdit = objects;
            if (EditingObjectChanged != null)
            {
                EditingObjectChanged(this, _timelineModel.ObjectsToEdit, "");
            }

            _timelineModel.Document.Refresh();

            _timelineModel.RefreshView();
        }

        #endregion IContextNavigationModel
    }
}
