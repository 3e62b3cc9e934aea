using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// BasicNavigatorControl is the main user control bound to a TimelineModel within a standard Movie Editor.
    /// It contains a TreeView whose rows can contain different controls, depending what tracks are passed to it,
    /// and it also contains a NavigatorTimeRangeControl which shows the extents of the whole movie, and whose
    /// right and left edges can be dragged in order to zoom in on a particular segment of time.
    /// </summary>
    public partial class BasicNavigatorControl : BasicSelectionControl, IBasicControlInfo
    {
        /// <summary>
        ///  Dependency property for CanSelect
        /// </summary>
        public static readonly DependencyProperty CanSelectProperty =
            DependencyProperty.Register("CanSelect", typeof(bool), typeof(BasicNavigatorControl),
                                                new UIPropertyMetadata(true));

        /// <summary>
        /// Dependency property for CanMoveView
        /// </summary>
        public static readonly DependencyProperty CanMoveViewProperty =
            DependencyProperty.Register("CanMoveView", typeof(bool), typeof(BasicNavigatorControl),
                                                new UIPropertyMetadata(true));

        /// <summary>
        /// Repeats the view movement while the mouse is held down
        /// </summary>
        private ScrollBarImplementation _scrollingImpl;

        /// <summary>
        /// The time the view is being moved toward
        /// </summary>
        private double _moveViewDestination = double.NaN;

        /// <summary>
        /// Constructor for BasicNavigatorControl
        /// </summary>
        public BasicNavigatorControl ()
        {
            InitializeComponent();
            // DoMoveView runs once on each left-button press and then on every timer tick while
            // the helper stays in the Scrolling state; the destination handler keeps
            // _moveViewDestination current for it.
            _scrollingImpl = new ScrollBarImplementation(this, DoMoveView);
            _scrollingImpl.ScrollDestinationChanged += new Action<MouseEventArgs>(OnScrollDestinationChanged);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BasicNavigatorControl"/> can select.
        /// </summary>
        /// <value><c>true</c> if this instance can select; otherwise, <c>false</c>.</value>
        public bool CanSelect
        {
            get { return (bool)GetValue(CanSelectProperty); }
            set { SetValue(CanSelectProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="BasicNavigatorControl"/> can move the view properties.
        /// </summary>
        /// <value><c>true</c> if this instance can move the view; otherwise, <c>false</c>.</value>
        public bool CanMoveView
        {
            get { return (bool)GetValue(CanMoveViewProperty); }
            set { SetValue(CanMoveViewProperty, value); }
        }

        #region Private Methods

        /// <summary>
        /// The view of the given parentControl does not know where
        /// it started (e.g. time or track) but both are part of the
        /// tree view and you can find the track by looking at the
        /// parent of the parent item in the tree.
        /// </summary>
        private BasicTrackControl GetTrackControlUnderMouse(MouseEventArgs e)
        {
            // GetPosition must be relative to the track control vs.
            // just use MouseEventArgs.GetPosition(trackTree) because
            // the track control may be smaller than we hope so you wont
            // get reliable results because the position will be based
            // on the full size of the tree view instead of the smaller
            // track control and can get a false hit (a hit that is out of
            // range of just the true track control area)
            Point trackControlRelativePosition =
                e.GetPosition(trackTreeGrid);

            // The hit test runs against the grid in the grid's own coordinates and yields null
            // where no visual is under the point.
            HitTestResult result =
                VisualTreeHelper.HitTest(trackTreeGrid,
                                        trackControlRelativePosition);

            if (result != null)
            {
                return result.VisualHit.FindAssignableParent<BasicTrackControl>() as BasicTrackControl;
            }

            return null;
        }

        /// <summary>
        /// Pulls the track index (using GetTrackControlUnderMouse) out of the BasicTrackControl
        /// </summary>
        private bool GetTrackIndexUnderMouse(MouseEventArgs e, out uint trackIndex)
        {
            // The index only means something when true is returned; 0 is just a placeholder for
            // the false case.
            trackIndex = 0;

            BasicTrackControl basicTrackControl = GetTrackControlUnderMouse(e);
            if (basicTrackControl != null)
            {
                trackIndex = basicTrackControl.TrackStructure.TrackIndex;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a grid X position linearly onto the navigator range: with width 500,
        /// NavigatorStartTime 10 and NavigatorTimespan 100, x = 250 gives 10 + 250 * 100 / 500 =
        /// 60. X is not clamped, so points left of or beyond the grid give times outside the range.
        /// </summary>
        public override double GetTimeFromX(double x)
        {
            double trackTreeActualWidth = trackTreeGrid.ActualWidth;
            // Before layout the width is 0; returning 0 avoids dividing by zero, but 0 is a time
            // value, not NavigatorStartTime.
            if (trackTreeActualWidth > 0)
            {
                return NavigatorStartTime + (x * NavigatorTimespan / trackTreeActualWidth );
            }

            // If the trackTreeActualWidth is zero, then return 0.
            return 0;
        }

        /// <summary>
        /// Sets _moveViewDestination to the provided location so that it can be acted upon later
        /// </summary>
        /// <param name="e">with destination</param>
        private void OnScrollDestinationChanged(MouseEventArgs e)
        {
            // Measured relative to trackTreeGrid because GetTimeFromX scales by that grid's width.
            _moveViewDestination = GetTimeFromX(e.GetPosition(trackTreeGrid).X);
        }

        /// <summary>
        /// Responsible for finally centering and repositioning the timeline
        /// </summary>
        private void DoMoveView()
        {
            // The destination is NaN until the first press; the press handler records it before
            // its first call here, so this check only blocks calls made before any press.
            if (CanMoveView && !Double.IsNaN(_moveViewDestination))
            {
                // Steps by one whole visible span toward the destination, clamped toward the
                // timeline ends: start 10, span 5, TimelineEnd 18 gives min(15, 13) = 13. A
                // destination inside the visible range moves nothing, but the scrubber is still
                // recentred below.
                if (VisibleEndTime < _moveViewDestination)
                {
                    VisibleStartTime = Math.Min(VisibleStartTime + VisibleTimespan, SequenceModel.TimelineEnd - VisibleTimespan);
                }
                else if (_moveViewDestination < VisibleStartTime)
                {
                    VisibleStartTime = Math.Max(VisibleStartTime - VisibleTimespan, SequenceModel.TimelineStart);
                }
                // ScrubberTime is set with IsScrubbing raised and lowered straight after; keep the
                // three lines together so the flag spans only this assignment. The scrubber goes
                // to the middle of the view: start 13, span 5 gives 15.5.
                SequenceModel.IsScrubbing = true;
                ScrubberTime = VisibleStartTime + VisibleTimespan / 2;
                SequenceModel.IsScrubbing = false;
            }
        }

        /// <summary>
        /// When the mouse goes down on the Track Tree, we have to check to see if we landed on a track,
        /// and then if we landed on an object within that track.  If we do then we will change selection
        /// and change the editing layer.
        /// </summary>
        private void trackTreeGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (CanSelect)
            {
                // The same time is used for the object lookup and for the selection.
                double mouseTime = GetTimeFromX(e.GetPosition(trackTreeGrid).X);

                uint trackIndex;
                if (GetTrackIndexUnderMouse(e, out trackIndex))
                {
                    uint startIndex, endIndex;
                    // A zero-length range at the clicked time; the check below treats a non-empty
                    // index range as an object under the click.
                    Sequence.GetRange(trackIndex, (MTime)mouseTime, (MTime)mouseTime, out startIndex, out endIndex);
                    // Selection is issued whenever a track row was hit, even if no object lies at
                    // that time.
                    SequenceModel.DoEditAction(EditActions.CLIP_SELECT, EditActionType.DoIt,
                                           new EditActionParameterSelect(trackIndex,
                                                                         trackIndex,
                                                                         mouseTime, mouseTime,
                                                                         SelectionType.None, true));

                    if (endIndex - startIndex > 0)
                    {
                        INavigatorModel navigatorModel = DataContext as INavigatorModel;
                        navigatorModel.OnEditingObjectChanged(trackIndex, startIndex);
                        SequenceModel.IsScrubbing = true;
                        // The scrubber jumps to the value GetRecIn returns for the first found
                        // object, then the view is moved to that time. Only this path marks the
                        // event handled; clicks on empty track space keep bubbling.
                        ScrubberTime = (double)Sequence.GetTrack(trackIndex).GetRecIn(startIndex);
                        SequenceModel.IsScrubbing = false;
                        (SequenceModel as TimelineModel).MoveView((MTime)ScrubberTime);
                        e.Handled = true;
                    }
                }
            }
        }
        #endregion Private Methods
        #region ScrollBar Implementation

        /// <summary>
        /// Provides a mechanism for a control to scroll constantly when its mouse is down (or key is pressed)
        /// based on the repeat rate (timer).  Also provides a way to determine if the mouse is passing the middle
        /// of a control so that mouses can move away and return while scrolling.  Also provides a way to determine
        /// the destination that the control is moving toward.  Also provides a way to jump from the current view to
        /// the destination being clicked on (a philosophical difference from ScrollBars working more incrementally).
        /// </summary>
        public class ScrollBarImplementation
        {
            /// <summary>
            /// Backing store for State property
            /// </summary>
            private ScrollBarStates _state;

            /// <summary>
            /// Used for scrolling ticks and continued scrolling timeouts
            /// </summary>
            private DispatcherTimer _scrollTimer;

            /// <summary>
            /// The action to take on each scrolling tick (when a mouse is down)
            /// </summary>
            private Action _scrollAction;

            /// <summary>
            /// The element used to monitor for mouse & key events
            /// </summary>
            private FrameworkElement _element;

            /// <summary>
            /// Whenever the scrolling state changes, this is fired
            /// </summary>
            public event Action StateChanged;

            /// <summary>
            /// Notify any client listening event
            /// </summary>
            private void NotifyStateChanged()
            {
                if (StateChanged != null)
                {
                    StateChanged();
                }
            }

            /// <summary>
            /// Whenever the scroll destination changes, this is fired
            /// </summary>
            public event Action<MouseEventArgs> ScrollDestinationChanged;

            /// <summary>
            /// Notify any client listening event
            /// </summary>
            private void NotifyScrollDestinationChanged(MouseEventArgs e)
            {
                if (ScrollDestinationChanged != null)
                {
                    ScrollDestinationChanged(e);
                }
            }

            /// <summary>
            /// This is the interval between scrolling ticks when scrolling
            /// </summary>
            public TimeSpan Interval { get; set; }

            /// <summary>
            /// This is the delay between the first tick and the next tick when scrolling.
            /// </summary>
            /// <remarks>
            /// This will default to system settings, but takes the value 0 to 3.
            /// </remarks>
            public TimeSpan Delay { get; set; }

            /// <summary>
            /// Gets or sets the scrolling state.  When changed, listeners are notified
            /// </summary>
            /// <value>
            /// The state.
            /// </value>
            public ScrollBarStates State
            {
                get { return _state; }
                set
                {
                    // Listeners fire only on a real change, so assigning the current state again
                    // is silent.
                    if (_state != value)
                    {
                        _state = value;
                        NotifyStateChanged();
                    }
                }
            }


            /// <summary>
            /// In milliseconds, the length of time that must pass before repeating starts.
            /// </summary>
            /// <remarks>
            /// This will default to system settings, but takes the value 0 to 3.
            /// </remarks>
            private static int getKeyboardDelay()
            {
                // KeyboardDelay ranges 0 to 3 and anything else counts as 0. Each step adds 250
                // ms: 0 gives 250, 1 gives 500, 3 gives 1000.
                int delay = SystemParameters.KeyboardDelay;
                if (delay < 0 || (3 < delay)) delay = 0;

                // each value multiplies the base delay by (value+1)
                // and the base delay appears to be 250
                return (delay + 1) * 250;
            }

            /// <summary>
            /// The repeat rate in milliseconds
            /// </summary>
            /// <remarks>
            /// This will default to system settings, mapping the values 0..31 to 400..33 milliseconds
            /// </remarks>
            private static int getKeyboardSpeed()
            {
                // KeyboardSpeed ranges 0 to 31; anything outside counts as 31, the fastest rate.
                int speed = SystemParameters.KeyboardSpeed;

                if (speed < 0 || speed > 31) speed = 31;
                // Integer arithmetic maps 0 to 400 ms and 31 to 33 ms; 15 gives 16 * 367 / 31 =
                // 189, plus 33 = 222 ms.
                return (31 - speed) * (400 - 33) / 31 + 33;
            }

            /// <summary>
            /// The scrolling state has changed
            /// </summary>
            public enum ScrollBarStates
            {
                /// <summary>
                /// Not scrolling
                /// </summary>
                NotScrolling = 0,

                /// <summary>
                /// The mouse has left the element or otherwise halted repeating scrolling.  The control can resume
                /// scrolling when the mouse re-enters if the mouse is still down.
                /// </summary>
                ScrollingSuspended = 1,

                /// <summary>
                /// Scrolling is on and will continue until halted or suspended.
                /// </summary>
                Scrolling = 2
            }

            /// <summary>
            /// This constructor sets up all of the events and related attributes so that the control
            /// can scroll constantly based on the repeat rate.
            /// </summary>
            public ScrollBarImplementation(FrameworkElement element, Action scrollTickAction)
            {
                // _element must be set before InitTimer, which creates the timer on its
                // Dispatcher.
                _element = element;
                _scrollAction = scrollTickAction;

                AttachToElement();
                InitTimer();
            }

            /// <summary>
            /// Tick operation for the timer
            /// </summary>
            private void scrollTimerTick(object sender, EventArgs e)
            {
                // Outside Scrolling the tick turns the timer off and restores the longer Delay, so
                // the next press waits Delay before its first repeat. Mouse up only changes State;
                // the timer stops on the tick that follows.
                switch (State)
                {
                    case ScrollBarStates.NotScrolling:
                    case ScrollBarStates.ScrollingSuspended:
                        _scrollTimer.IsEnabled = false;
                        _scrollTimer.Interval = Delay;
                        break;
                    // While scrolling, every tick after the first Delay uses the shorter repeat
                    // Interval.
                    case ScrollBarStates.Scrolling:
                        _scrollAction();
                        _scrollTimer.Interval = Interval;
                        break;
                }
            }

            /// <summary>
            /// Initializes the repeating timer with user (keyboard) interval properties
            /// </summary>
            private void InitTimer()
            {

                // these lines are so that we can work with Keys and use the
                // same implementation - repeat delay and repeat interval
                Delay = new TimeSpan(0, 0, 0, 0, getKeyboardDelay());
                // The DispatcherTimer constructor below starts the timer at once; its first tick
                // finds State NotScrolling and switches it off again.
                Interval = new TimeSpan(0, 0, 0, 0, getKeyboardSpeed());

                // the interval will be reconfigured when the state becomes "Scrolling"
                _scrollTimer = new DispatcherTimer(Delay,
                                                   DispatcherPriority.Normal,
                                                   scrollTimerTick,
                                                   _element.Dispatcher);
            }

            /// <summary>
            /// Wire up the mouse events to the target element.
            /// </summary>
            private void AttachToElement()
            {
                // Mouse up is not subscribed here because the button may be released outside the
                // element; element_Loaded adds a window-level handler for that.
                _element.MouseLeftButtonDown += element_MouseLeftButtonDown;
                _element.MouseMove += element_MouseMove;
                _element.MouseEnter += element_MouseEnter;
                _element.MouseLeave += element_MouseLeave;
                _element.Loaded += element_Loaded;
            }

            /// <summary>
            /// Detaches from the target element.  Unsets events, stops the timer, nulls event data, makes _element null
            /// </summary>
            private void DetachFromElement()
            {
                // Events, timer and action are cleared even when _element is already null, so a
                // second Shutdown just returns at the null check.
                StateChanged = null;
                ScrollDestinationChanged = null;

                _scrollTimer.IsEnabled = false;
                _scrollAction = null;
                if (_element == null) return;

                _element.MouseLeftButtonDown -= element_MouseLeftButtonDown;
                _element.MouseMove -= element_MouseMove;
                _element.MouseEnter -= element_MouseEnter;
                _element.MouseLeave -= element_MouseLeave;
                _element.Loaded -= element_Loaded;

                FrameworkElement window = Window.GetWindow(_element);
                if (window != null)
                {
                    // A new delegate for the same method and instance compares equal, so this
                    // removes the handler added in element_Loaded.
                    window.RemoveHandler(UIElement.MouseLeftButtonUpEvent,
                                         new MouseButtonEventHandler(OnGlobalLeftMouseUp));
                }

                _element = null;
            }

            /// <summary>
            /// This is the public access to detaching the underlying control. (A Shutdown method).
            /// </summary>
            public void Shutdown()
            {
                DetachFromElement();
            }

            /// <summary>
            /// This event has to wire itself up as the mouse can be up or go up outside the control.
            /// </summary>
            private void element_Loaded(object sender, RoutedEventArgs e)
            {
                FrameworkElement window = Window.GetWindow(_element);
                if (window != null)
                {
                    // handledEventsToo is true so the release still stops scrolling when a child
                    // element marked the mouse-up handled.
                    window.AddHandler(UIElement.MouseLeftButtonUpEvent,
                                      new MouseButtonEventHandler(OnGlobalLeftMouseUp), true);
                }
            }
            /// <summary>
            /// This helper function determines if the mouse is over the middle
            /// of the control (the middle of the top or bottom buttons) where the middle
            /// is the whole height of the control to give a visual target.
            /// </summary>
            private bool isMouseOver(MouseEventArgs e)
            {
                FrameworkElement middleArea = (e.Source as DependencyObject).FindChild(_element.Name);
                // True only when a hit test at the mouse position still lands inside the element
                // found by _element's Name.
                if(middleArea != null &&  VisualTreeHelper.HitTest(middleArea, e.GetPosition(middleArea)) != null)
                    return true;
                return false;
            }

            /// <summary>
            /// Trigger the mouse left button down to start scrolling
            /// </summary>
            private void element_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
                // default to running the _scrollAction so that the interval starts from there.
                // we start by jumping to the button mouse was clicked on.
                NotifyScrollDestinationChanged(e);
                // The destination is recorded before the action runs so DoMoveView acts on this
                // click rather than NaN or an old point; running it here moves the view at once
                // instead of after Delay.
                _scrollAction();

                // set state to be running
                State = ScrollBarStates.Scrolling;
                _scrollTimer.IsEnabled = true;
            }

            /// <summary>
            /// Local implementation of global left mouse up to make sure we stop scrolling regardless
            /// of the location.
            /// </summary>
            private void OnGlobalLeftMouseUp(object sender, MouseButtonEventArgs e)
            {
                // we presume that the mouse went up
                State = ScrollBarStates.NotScrolling;
            }

            /// <summary>
            /// When the mouse moves, we really only care about setting the destination of the scroll location.
            /// </summary>
            private void element_MouseMove(object sender, MouseEventArgs e)
            {
                // if scrolling is suspended, it isn't our job to set it back to scrolling - it is our job to track the destination of the scrolling
                if(State == ScrollBarStates.Scrolling)
                    NotifyScrollDestinationChanged(e);
            }

            /// <summary>
            /// When we enter the element, we decide if we are paused or not and we trigger the pause if the mouse is down.
            /// The Pause is intended to mean that you can choose not to scroll by going where the mouse is down.
            /// </summary>
            private void element_MouseEnter(object sender, MouseEventArgs e)
            {
                // the mouse was released while outside the element
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // A released button on entry ends scrolling whatever the current state.
                    State = ScrollBarStates.NotScrolling;
                }
                else if (State == ScrollBarStates.ScrollingSuspended)
                {
                    // Resuming must re-enable the timer, since a tick during the suspension
                    // switched it off and reset its interval to Delay.
                    State = ScrollBarStates.Scrolling;
                    _scrollTimer.IsEnabled = true;
                }
            }

            /// <summary>
            /// The leave operation helps us determine if it is an orderly movement from one button to the other or
            /// if the mouse left over the corner where it can hit an unexpected button.  We have to determine the
            /// point over the button areas again since the leave event returns data on the middle of the controls surface
            /// if the mouse leaves close to the middle.
            /// </summary>
            private void element_MouseLeave(object sender, MouseEventArgs e)
            {
                // Leave can be raised while the pointer is still over the element; suspending only
                // when a fresh hit test misses it keeps scrolling going.
                if (isMouseOver(e)) // false positive (still within the element)
                {
                    return;
                }
                State = ScrollBarStates.ScrollingSuspended;
            }
        }
        #endregion
    }
}
