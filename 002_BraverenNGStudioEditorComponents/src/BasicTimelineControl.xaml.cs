/*
 * Drives an interactive timeline editor. It hosts track headers and a track area, and it turns
 * mouse, wheel, keyboard, clipboard and drag-and-drop input into edit actions on the sequence
 * model. It also shows feedback: cursor modes, tooltips, a selection rectangle and a floating
 * thumbnail. Mouse input runs through the nested EditStateMachine: mouse-down picks a state from
 * what lies under the pointer, mouse-move turns waiting states into moving ones and sends Simulate
 * actions, and mouse-up commits with DoIt and then re-reads the state under the pointer. All time
 * and pixel conversions rest on the visible start time, the visible timespan and the track tree's
 * width. Drag-over events are stored and replayed once per rendered frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Service;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// this control is a panel that hosts a header and a track area to the right
    /// </summary>
    public partial class BasicTimelineControl : BasicSelectionControl, IBasicControlInfo
    {
        private const int DRAGOVERINSERTTRACKDELAYCOUNTER = 8;
        /// <summary>
        /// Horizontal dead zone in pixels around the mouse-down point. A release or move within 5
        /// pixels either side does not count as moved beyond the threshold. That lets a click on a
        /// transition select it instead of moving it, and keeps a small Ctrl drag on the same track
        /// from starting a clip move.
        /// </summary>
        private const double CLIPCOPY_MOVEPIXEL = 5;
        /// <summary>
        /// Upper bound in pixels for the edge bands used by the hit tests outside trim mode. The
        /// move region of a clip leaves at most this many pixels at each end for edge adjustment,
        /// and trim-point proximity over a clip is capped by it.
        /// </summary>
        private const double ADJUST_DISTANCEPIXELS_MAX = 15;
        /// <summary>
        /// Minimum clip width in pixels for a clip to have a move region outside trim mode.
        /// Narrower clips are handled entirely by the edge tests, so very short clips can still be
        /// trimmed.
        /// </summary>
        private const double ADJUST_DISTANCEPIXELS_MIN = 2;
        /// <summary>
        /// Cap in pixels on how far from a clip edge a point in a gap still counts as near that
        /// clip rather than as free gap space for selection.
        /// </summary>
        private const double ADJUST_DISTANCEPIXELSGAP_MAX = 15;
        /// <summary>
        /// Trim-mode counterparts of the pixel limits above. GetEditStateUnderMouse switches to
        /// them while the model is in trim mode, so edge zones become far wider (up to 200 pixels)
        /// and clips need at least 20 pixels to be moved from their middle.
        /// </summary>
        private const double ADJUST_TRIMMODE_DISTANCEPIXELS_MAX = 200;
        private const double ADJUST_TRIMMODE_DISTANCEPIXELS_MIN = 20;
        private const double ADJUSTBOTH_DISTANCEPIXELS_LEFT = 4;
        private const double ADJUSTBOTH_DISTANCEPIXELS_RIGHT = 4;
        private const bool TRIMBOTH = false;

        /// <summary>
        /// Feature switch service from PublicInterface. The constructor and
        /// trackHeaderTree_BeginDrag ask it whether track headers may be duplicated or reordered by
        /// dragging.
        /// </summary>
        private IPixieHandler _pixie;
        /// <summary>
        /// Routes copy, cut and paste commands to the selection edit actions of the sequence model;
        /// it is created with focus activation, so it reacts while this control holds focus.
        /// </summary>
        private ClipboardManager _clipboardMgr;


        /// <summary>
        /// Mouse statistics source. IsMouseFast reads distance and moves per second from it to
        /// decide whether a clip move is sent lightly and finished later by the move timer.
        /// </summary>
        IStatistics _istat;

        /// <summary>
        /// Set when mouse-down in static trim mode already placed a trim point on an edge, so that
        /// the release does not place a second one. Any mouse move clears it again, so it only
        /// covers a press and release without movement.
        /// </summary>
        private bool _skipMouseUp;
        /// <summary>
        /// Set after mouse-up placed a trim point. The next mouse-move event is then swallowed
        /// once, so that event does not immediately re-detect the edit state.
        /// </summary>
        private bool _skipMouseMove;

        /// <summary>
        /// Clip index and rolling kind filled in by the clip area's IsMouseOverRollingArea during
        /// state detection, then passed to CLIP_ROLLING. The stretch pair below works the same way
        /// with IsMouseOverStretchLine and CLIP_STRETCH.
        /// </summary>
        private uint _rollingClipIndex;
        private int _rollingType;
        private uint _stretchClipIndex;
        private int _stretchType;
        /// <summary>
        /// True while a trim that started on a transition edge in trim mode runs as trimMovingRec.
        /// It is passed to DoClipTrim as its transition flag on every move and on release, and
        /// mouse-up clears it.
        /// </summary>
        private bool _adjustTransition;

        /// <summary>
        /// Element that should receive keyboard focus once focus may move to it. DoFocusOnTimeline
        /// stores it when a modal window blocks the move; OnGotKeyboardFocus retries it and clears
        /// it on success.
        /// </summary>
        private IInputElement _pendingLastFocusRequest;

        private string _tlToolTipInfo = string.Empty;

        /// <summary>
        /// Static relay for key down and key up from any UIElement in the process. Each loaded
        /// instance subscribes in OnLoaded and unsubscribes in OnUnloaded, so modifier state is
        /// tracked even while another element has keyboard focus.
        /// </summary>
        private static event Action<object, KeyEventArgs> KeyboardKeyStateChanged;

        /// <summary>
        /// Bubbling routed event raised when the sequence model reports OpenMediaClip, so that
        /// hosts further up the tree can react.
        /// </summary>
        public static readonly RoutedEvent TimelineOpenMideaClipEvent = EventManager.RegisterRoutedEvent(
            "TimelineOpenMideaClip", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicTimelineControl));

        /// <summary>
        /// Bubbling routed event raised by OpenClipEditor when the double-clicked clip is an effect
        /// source, instead of opening a media editor.
        /// </summary>
        public static readonly RoutedEvent TimelineOpenMaskClipEvent = EventManager.RegisterRoutedEvent(
            "TimelineOpenMaskClip", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicTimelineControl));

        //----------------------------------------------------------------------

        static BasicTimelineControl()
        {
            // Class handlers are registered once for the type. With handledEventsToo set to true,
            // key events still reach the static relay when some element has already marked them
            // handled.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnKeyboardKeyStateChanged), true);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewKeyUpEvent, new KeyEventHandler(OnKeyboardKeyStateChanged), true);
        }

        public BasicTimelineControl()
        {
            // Loaded and Unloaded can fire more than once in WPF. Both handlers guard with
            // _isLoaded so that subscriptions are added and removed in pairs.
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
            // Registered with handledEventsToo, so a pending focus request is still served when
            // another handler marks the focus event handled.
            AddHandler(UIElement.GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnGotKeyboardFocus), true);

            // Wheel zoom and wheel scrub are exposed as callbacks bound to DoZoomByWheel and
            // DoScrubByWheel, which act on the timeline model.
            ZoomByWheelCallback = new Action<int>(DoZoomByWheel);
            ScrubByWheelCallback = new Action<int, bool>(DoScrubByWheel);

            // Named XAML elements such as trackHeaderTree exist only after this call, so the
            // feature checks that change the header tree must follow it.
            InitializeComponent();

            _istat = PublicInterface.Get<IStatistics>();
            _pixie = PublicInterface.Get<IPixieHandler>();

            // When track duplication is off, the copy bit is taken out of the header tree's
            // allowed drag flags. Reordering below removes the move bit in the same way when the
            // reorder feature is off.
            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.TrackDuplicate))
            {
                trackHeaderTree.AllowDragFlags -= (int)DragFlags.AllowCopy;
            }

            if (!_pixie.IsFeatureEnabled(PixieFeatureenum.TrackReorder))
            {
                trackHeaderTree.AllowDragFlags -= (int)DragFlags.AllowMove;
            }

            // Every state change of the machine runs OnEditStateChanged, which updates the cursor
            // mode, selection rectangle visibility, drag mode and the track tooltip.
            _editStateMachine.EditStateChangeEvent += new EditStateMachine.EditStateChangeEventHandler(OnEditStateChanged);

            // Send-priority timer with a 50 ms interval on this control's dispatcher. This
            // constructor starts the timer, so it is stopped at once; only DoClipMove starts it,
            // after a fast mouse move was sent with noMove, and MoveTimerTick then sends one full
            // Simulate move.
            _moveTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 50), DispatcherPriority.Send, new EventHandler(MoveTimerTick), Dispatcher);
            _moveTimer.Stop();

            // Copy, cut and paste commands route through these handlers, and Activated refreshes
            // which commands are enabled.
            _clipboardMgr = new ClipboardManager(this, ClipboardManager.Activation.Focus);
            _clipboardMgr.Activated += new ClipboardEventHandler(OnClipboardManagerActivated);
            _clipboardMgr.Copy += new ClipboardEventHandler(OnCopy);
            _clipboardMgr.Paste += new ClipboardEventHandler(OnPaste);
            _clipboardMgr.Cut += new ClipboardEventHandler(OnCut);
        }

        private TimelineModel MyModel
        {
            // The sequence model cast to TimelineModel; it is null when the model is some other
            // SequenceModel type.
            get { return SequenceModel as TimelineModel; }
        }

        #region EditStateMachine

        private EditStateMachine _editStateMachine = new EditStateMachine();

        /// <summary>
        /// Carries the state of a mouse edit between mouse-down, mouse-move and mouse-up: press and
        /// current positions in time and track index, flags computed during hover, and the current
        /// edit state. Only EditState raises a change event, and only when its value really
        /// changes.
        /// </summary>
        public class EditStateMachine
        {
            /// <summary>
            /// Time under the pointer at mouse-down. Trim, adjust, rolling, stretch and move
            /// actions all send their delta relative to it; DoClipMove shifts it after a view
            /// change so that the clip keeps its offset from the pointer.
            /// </summary>
            private double _mouseDownTime;
            /// <summary>
            /// Latest mouse time during a drag; stored so that auto-scroll re-simulation and the
            /// move timer can reuse it without a mouse event.
            /// </summary>
            private double _mouseToTime;
            /// <summary>
            /// Track under the pointer at mouse-down and the target track of most edit actions; it
            /// is 0 when the press was not over a track.
            /// </summary>
            private UInt32 _mouseDownTrackIndex;
            /// <summary>
            /// Destination track during a clip move. DoClipMove updates it only while the pointer
            /// is over a track, so leaving the tracks keeps the last one.
            /// </summary>
            private UInt32 _mouseToTrackIndex;
            /// <summary>
            /// Track under the pointer when the hover state was last worked out; OnEditStateChanged
            /// reads it to pick the trim-mode tooltip.
            /// </summary>
            private UInt32 _mouseMoveToTrackIndex;
            private Point _mouseDownPoint;
            /// <summary>
            /// Whether the clip under the press was already selected. It decides whether a move
            /// first selects the clip, and how a right-button release selects.
            /// </summary>
            private Boolean _selected;
            /// <summary>
            /// Whether the pointer sits on a gap trim point, as reported by
            /// IsMousePointingToTrimPoint; it selects the over-point tooltip in trim mode.
            /// </summary>
            private Boolean _isMouseInTrimRegion;
            /// <summary>
            /// Starts in selectionRect, which is also the state that Reset returns to.
            /// </summary>
            private EditStates _editState = EditStates.selectionRect;


            public delegate void EditStateChangeEventHandler();
            public event EditStateChangeEventHandler EditStateChangeEvent;

            public Point MouseDownPoint
            {
                get { return _mouseDownPoint; }
                set { _mouseDownPoint = value; }
            }

            public double MouseDownTime
            {
                get { return _mouseDownTime; }
                set { _mouseDownTime = value; }
            }

            public double MouseToTime
            {
                get { return _mouseToTime; }
                set { _mouseToTime = value; }
            }

            public UInt32 MouseDownTrackIndex
            {
                get { return _mouseDownTrackIndex; }
                set { _mouseDownTrackIndex = value; }
            }

            public UInt32 MouseToTrackIndex
            {
                get { return _mouseToTrackIndex; }
                set { _mouseToTrackIndex = value; }
            }

            public UInt32 MouseMoveToTrackIndex
            {
                get { return _mouseMoveToTrackIndex; }
                set { _mouseMoveToTrackIndex = value; }
            }

            public Boolean Selected
            {
                get { return _selected; }
                set { _selected = value; }
            }

            public Boolean IsMouseInTrimRegion
            {
                get { return _isMouseInTrimRegion; }
                set { _isMouseInTrimRegion = value; }
            }

            public EditStates EditState
            {
                get
                {
                    return _editState;
                }

                set
                {
                    // Only a real change logs and raises EditStateChangeEvent. Repeatedly
                    // assigning the same state from mouse moves therefore causes no cursor or
                    // tooltip refresh.
                    if (value != _editState)
                    {
                        _editState = value;
                        ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "EditStates::EditState " + _editState + "\n");
                        OnEditStateChanged();
                    }
                }
            }

            void OnEditStateChanged()
            {
                if (EditStateChangeEvent != null)
                    EditStateChangeEvent();
            }

            /// <summary>
            /// State is waiting for either a mouse move or up
            /// </summary>
            public bool IsStateWaiting
            {
                // These are the states entered by mouse-down that have not yet seen a move. While
                // in one of them, UpdateEditStateIfNotMoving does not replace the state during
                // hover.
                get
                {
                    switch (_editState)
                    {
                        case EditStates.clipAdjustAreaLeftTransWaitMove:
                        case EditStates.clipAdjustAreaRightTransWaitMove:
                        case EditStates.clipAdjustWaitForMoveLeft:
                        case EditStates.clipAdjustWaitForMoveRight:
                        case EditStates.clipAdjustFadeWaitForMoveLeft:
                        case EditStates.clipAdjustFadeWaitForMoveRight:
                        case EditStates.clipAdjustBothWaitForMove:
                        case EditStates.clipMoveWaitForMove:
                            return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// State is moving
            /// </summary>
            public bool IsStateMoving
            {
                // States in which a drag is running. Together with IsStateWaiting this keeps mouse
                // moves from re-detecting the state under the pointer until the drag ends.
                get
                {
                    switch (_editState)
                    {
                        case EditStates.trimMovingRec:
                        case EditStates.trimMovingFade:
                        case EditStates.clipAdjustAreaLeftTransMoving:
                        case EditStates.clipAdjustAreaRightTransMoving:
                        case EditStates.clipAdjustingLeft:
                        case EditStates.clipAdjustingRight:
                        case EditStates.clipAdjustFadeing:
                        case EditStates.clipAdjustBothing:
                        case EditStates.clipMoving:
                        case EditStates.clipMovingCancel:
                        case EditStates.selectionRectSelecting:
                        case EditStates.transitionMoving:
                        case EditStates.leftTransitionMoving:
                        case EditStates.rightTransitionMoving:
                        case EditStates.createMaskMoving:
                        case EditStates.clipRolling:
                        case EditStates.clipStretching:
                            return true;
                    }

                    return false;
                }
            }

            /// <summary>
            /// True if the state is waiting or moving
            /// </summary>
            public bool IsStateWaitingOrMoving
            {
                get
                {
                    return IsStateWaiting || IsStateMoving;
                }
            }

            /// <summary>
            /// Move back to read state
            /// </summary>
            public void Reset()
            {
                EditState = EditStates.selectionRect;
            }

            /// <summary>
            /// Move to next state in list of actions
            /// </summary>
            public void SwitchToNextState()
            {
                // Each hover state becomes its waiting state, and each waiting state becomes its
                // moving state. For example, clipMoveArea becomes clipMoveWaitForMove on
                // mouse-down, and the first qualifying move turns that into clipMoving. States not
                // listed stay unchanged, including selectionRect itself.
                switch (EditState)
                {
                    case EditStates.clipAdjustAreaRight:
                        EditState = EditStates.clipAdjustWaitForMoveRight;
                        return;
                    case EditStates.clipAdjustAreaRightTrans:
                        EditState = EditStates.clipAdjustAreaRightTransWaitMove;
                        return;
                    case EditStates.clipAdjustAreaLeft:
                        EditState = EditStates.clipAdjustWaitForMoveLeft;
                        return;
                    case EditStates.clipAdjustAreaLeftTrans:
                        EditState = EditStates.clipAdjustAreaLeftTransWaitMove;
                        return;
                    case EditStates.clipAdjustBothArea:
                        EditState = EditStates.clipAdjustBothWaitForMove;
                        return;
                    case EditStates.clipAdjustFadeAreaLeft:
                        EditState = EditStates.clipAdjustFadeWaitForMoveLeft;
                        return;
                    case EditStates.clipAdjustFadeAreaRight:
                        EditState = EditStates.clipAdjustFadeWaitForMoveRight;
                        return;
                    case EditStates.clipMoveArea:
                        EditState = EditStates.clipMoveWaitForMove;
                        return;
                    // A press in the clear part of a gap starts the selection rectangle directly,
                    // without a waiting step.
                    case EditStates.selectionClearArea:
                        EditState = EditStates.selectionRectSelecting;
                        return;


                    // waits for a move
                    case EditStates.clipAdjustWaitForMoveLeft:
                        EditState = EditStates.clipAdjustingLeft;
                        return;
                    case EditStates.clipAdjustAreaLeftTransWaitMove:
                        EditState = EditStates.clipAdjustAreaLeftTransMoving;
                        return;
                    case EditStates.clipAdjustWaitForMoveRight:
                        EditState = EditStates.clipAdjustingRight;
                        return;
                    case EditStates.clipAdjustAreaRightTransWaitMove:
                        EditState = EditStates.clipAdjustAreaRightTransMoving;
                        return;
                    case EditStates.clipAdjustBothWaitForMove:
                        EditState = EditStates.clipAdjustBothing;
                        return;
                    case EditStates.clipAdjustFadeWaitForMoveLeft:
                    case EditStates.clipAdjustFadeWaitForMoveRight:
                    // A drag on a transition edge continues as a fade adjustment, the same way the
                    // fade waiting states do.
                    case EditStates.transitionWaitDragEdge:
                        EditState = EditStates.clipAdjustFadeing;
                        return;
                    case EditStates.clipMoveWaitForMove:
                        EditState = EditStates.clipMoving;
                        return;
                    case EditStates.clipWaitForRolling:
                        EditState = EditStates.clipRolling;
                        return;
                    case EditStates.clipWaitForStretch:
                        EditState = EditStates.clipStretching;
                        return;
                    case EditStates.transitionWaitMove:
                        EditState = EditStates.transitionMoving;
                        return;
                    case EditStates.leftTransitionWaitMove:
                        EditState = EditStates.leftTransitionMoving;
                        return;
                    case EditStates.rightTransitionWaitMove:
                        EditState = EditStates.rightTransitionMoving;
                        return;
                    case EditStates.createMaskWaitMove:
                        EditState = EditStates.createMaskMoving;
                        break;
                }
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Cursor shapes exposed through the read-only CursorMode property; UpdateCursorMode maps
        /// the current edit state to one of them.
        /// </summary>
        public enum CursorModes
        {
            None,
            Move,
            MoveSlip,
            MoveSlide,
            MoveRolling,
            MoveStretch,
            MoveAlt,
            MoveAltCopy,
            MoveCopy,
            AdjustLeft,
            AdjustRight,
            AdjustFadeLeft,
            AdjustFadeRight,
            TrimMode,
            TrimPointMode,
            TrimHandleClear,
            TrimAdjustLeft,
            TrimAdjustRight,
            TrimAdjustBoth,
            Adjusting,
            TransitionMove,
            CreateMask,
        }

        /// <summary>
        /// States follow a pattern. An ...Area state is a hover result from GetEditStateUnderMouse,
        /// a ...Wait state follows mouse-down, and an ...ing or ...Moving state is a drag in
        /// progress. off means nothing editable is under the pointer; openClipEditor is set by a
        /// double-click and consumed on mouse-up.
        /// </summary>
        public enum EditStates
        {
            off,
            trimPointEmptyTrack,
            trimPointFade,
            trimMovingRec,
            trimMovingFade,
            clipAdjustAreaLeftTrans,
            clipAdjustAreaLeftTransWaitMove,
            clipAdjustAreaLeftTransMoving,
            clipAdjustAreaRightTrans,
            clipAdjustAreaRightTransWaitMove,
            clipAdjustAreaRightTransMoving,
            clipAdjustAreaLeft,
            clipAdjustAreaRight,
            clipAdjustWaitForMoveLeft,
            clipAdjustWaitForMoveRight,
            clipAdjustingLeft,
            clipAdjustingRight,
            clipAdjustFadeAreaLeft,
            clipAdjustFadeAreaRight,
            clipAdjustFadeWaitForMoveLeft,
            clipAdjustFadeWaitForMoveRight,
            clipAdjustFadeing,
            clipAdjustBothArea,
            clipAdjustBothWaitForMove,
            clipAdjustBothing,
            clipMoveArea,
            clipMoveWaitForMove,
            clipMoving,
            clipMovingCancel,
            selectionClearArea,
            selectionRect,
            selectionRectSelecting,
            transitionWaitDragEdge,
            transitionWaitMove,
            transitionMoving,
            leftTransitionWaitMove,
            leftTransitionMoving,
            rightTransitionWaitMove,
            rightTransitionMoving,
            createMaskWaitMove,
            createMaskMoving,
            openClipEditor,
            clipWaitForRolling,
            clipRolling,
            clipWaitForStretch,
            clipStretching,
        }

        #endregion


        public EditStateMachine StateMachine
        {
            get
            {
                return _editStateMachine;
            }
        }

        public string TLToolTipInfo
        {
            get
            {
                return _tlToolTipInfo;
            }
            private set
            {
                if (_tlToolTipInfo != value)
                {
                    _tlToolTipInfo = value;
                    OnPropertyChanged("TLToolTipInfo");
                }
            }
        }


        #region ClipboardManager support

        void OnClipboardManagerActivated(object sender, ClipboardEventArgs e)
        {
            // Copy and cut are always offered; paste is offered only when the clipboard event
            // carries a data object.
            ClipboardManager clipboardMgr = sender as ClipboardManager;

            // update enabled states
            clipboardMgr.CanCopy = true;
            clipboardMgr.CanCut = true;
            clipboardMgr.CanPaste = (e.DataObject != null);
        }


        void OnCut(object sender, ClipboardEventArgs e)
        {
            // After the cut, paste availability is read back from the model's CanDoEditAction, so
            // the paste command reflects the model's state right after the cut.
            SequenceModel.DoEditAction(EditActions.SELECTION_CUT);

            ClipboardManager clipboardMgr = sender as ClipboardManager;
            IEditActionResult reply = SequenceModel.CanDoEditAction(EditActions.SELECTION_PASTE);
            clipboardMgr.CanPaste = reply.CanDo;

        }
        void OnCopy(object sender, ClipboardEventArgs e)
        {
            // After the copy, paste availability is read back from the model in the same way as
            // for cut.
            SequenceModel.DoEditAction(EditActions.SELECTION_COPY);

            ClipboardManager clipboardMgr = sender as ClipboardManager;
            IEditActionResult reply = SequenceModel.CanDoEditAction(EditActions.SELECTION_PASTE);
            clipboardMgr.CanPaste = reply.CanDo;

        }
        void OnPaste(object sender, ClipboardEventArgs e)
        {
            SequenceModel.DoEditAction(EditActions.SELECTION_PASTE);
        }
        #endregion

        #region ScrollToTrackIndex property

        /// <summary>
        /// Default -1 means no scroll request, and the callback acts only on values above -1.
        /// Because a dependency property raises change only when its value changes, setting the
        /// same index again does not scroll again.
        /// </summary>
        public static readonly DependencyProperty ScrollToTrackIndexProperty = DependencyProperty.Register
               ("ScrollToTrackIndex", typeof(int), typeof(BasicTimelineControl), new UIPropertyMetadata(-1, new PropertyChangedCallback(OnScrollToTrackIndexPropertyChanged)));


        public int ScrollToTrackIndex
        {
            get { return (int)GetValue(ScrollToTrackIndexProperty); }
            set { SetValue(ScrollToTrackIndexProperty, value); }
        }

        private static void OnScrollToTrackIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((int)e.NewValue > -1)
            {
                (d as BasicTimelineControl).OnScrollToTrackIndexChanged();
            }
        }

        void OnScrollToTrackIndexChanged()
        {
            // Brings the control of the requested track into view when the track tree has one for
            // that index; otherwise nothing happens.
            FrameworkElement trackControl = trackTree.GetTrackControl(ScrollToTrackIndex);
            if (trackControl != null)
                trackControl.BringIntoView();
        }

        #endregion

        #region overridden properties from base class
        public IFeatureService FeatureServiceHelper
        {
            get
            {
                // Exposes the sequence model as the feature service; OpenClipEditor asks it
                // whether the multicam editor feature is on.
                return this.SequenceModel;
            }
        }
        #endregion

        #region CallBack Delegates

        public Action<int> ZoomByWheelCallback { get; private set; }
        public Action<int, bool> ScrubByWheelCallback { get; private set; }

        void DoZoomByWheel(int diff)
        {
            // Zooms only while the pointer is in the track area, and only when the time under it
            // lies strictly inside the visible range. That time is kept as the anchor, so content
            // around the pointer stays in place.
            if (IsMouseInTrackArea(null))
            {


                // A negative wheel difference gives factor 1.3 and a positive one gives 1/1.3,
                // about 0.77; the model's Zoom interprets the factor.
                double temp = diff < 0 ? 1.3 : 1.0/1.3;

                MTime targetTime = (MTime)GetTimeFromX(MouseUtil.GetPosition(this).X);

                if (targetTime > (MTime)VisibleStartTime && targetTime < (MTime)VisibleEndTime)
                {
                    MyModel.Zoom(temp, targetTime, true);
                }

            }

        }

        void DoScrubByWheel(int deltaSign, bool bForceFrameScrub)
        {
            // The step depends on the visible timespan unless frame scrubbing is forced. Up to 120
            // visible it is one frame, up to 300 it is ten frames, up to 1200 it is 1, and beyond
            // that it is 10. Example: with 600 visible, each wheel notch moves 1; with 100
            // visible, it moves one frame.
            double scrubStep = MyModel.FrameLength;     // default to scrubbing by a frame

            if (bForceFrameScrub == false)
            {
                if (VisibleTimespan > 120 && VisibleTimespan <= 300)
                {
                    scrubStep = 10 * MyModel.FrameLength;  // scrub by 10 frames

                }
                else if (VisibleTimespan > 300 && VisibleTimespan <= 1200)
                {
                    scrubStep = 1;          // scrub by a second
                }
                else if (VisibleTimespan > 1200)
                {
                    scrubStep = 10;         // scrub by 10 seconds
                }
            }

            // The sign is inverted: a negative wheel delta gives a positive scrub of the step, and
            // a positive delta a negative one.
            MyModel.Scrub((MTime)(deltaSign < 0 ? scrubStep : -scrubStep));              // wheel down in movie editor filmscroll shuttles to right

        }


        #endregion

        #region BasicTimeline OnLoaded OnUnloaded handler

        /// <summary>
        /// Guards OnLoaded and OnUnloaded so that handlers are added and removed only once per load
        /// cycle.
        /// </summary>
        bool _isLoaded = false;

        //----------------------------------------------------------------------
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Repeated Loaded events must not add duplicate handlers to the static key relay or to
            // the model's OpenMediaClip event. The state machine is reset so that a control shown
            // again starts in selectionRect.
            if (_isLoaded == false)
            {
                _isLoaded = true;

                KeyboardKeyStateChanged += new Action<object, KeyEventArgs>(OnKeyStateChanged);
                SequenceModel.OpenMediaClip += new EventHandler(OnOpenMediaClip);

                _editStateMachine.Reset();
            }
        }

        //----------------------------------------------------------------------
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Removing via a newly created delegate works because delegate equality compares
            // target and method. Clearing ReceiveDragOver and IsListenToDragging also drops the
            // per-frame drag replay and the QueryContinueDrag listener.
            if (_isLoaded == true)
            {
                KeyboardKeyStateChanged -= new Action<object, KeyEventArgs>(OnKeyStateChanged);
                // The sequence model can already be null at unload, so the unsubscription is
                // guarded.
                if (SequenceModel != null)
                    SequenceModel.OpenMediaClip -= new EventHandler(OnOpenMediaClip);

                ReceiveDragOver = false;
                IsListenToDragging = false;
                _isLoaded = false;
            }
        }

        #endregion

        #region MasterTrack Properties

        /// <summary>
        /// True when every track is protected or has the Effect source category, so no editable
        /// non-effect track remains. It is false without a sequence, and true for a sequence with
        /// zero tracks because the loop never runs.
        /// </summary>
        public bool AllTracksLocked
        {
            get
            {
                if (Sequence == null)
                    return false;

                UInt32 trackCnt = Sequence.GetTrackCount();

                // The first track that is neither protected nor an effect track makes the result
                // false at once.
                for (UInt32 i = 0; i < trackCnt; i++)
                {
                    // skip mask tracks
                    if (Sequence.IsTrackProtected(i) == true ||
                        Sequence.GetTrackSourceCategories(i) == SourceCategories.Effect)
                        continue;

                    return false;
                }

                return true;
            }
        }


        /// <summary>
        /// True when no track's source categories include audio, that is, none is Both or Audio. It
        /// is false without a sequence and true with zero tracks.
        /// </summary>
        public bool AllTracksAudioOffMonitoring
        {
            get
            {
                if (Sequence == null)
                    return false;

                UInt32 trackCnt = Sequence.GetTrackCount();

                for (UInt32 i = 0; i < trackCnt; i++)
                {
                    SourceCategories trkSelection = Sequence.GetTrackSourceCategories(i);

                    if (trkSelection == SourceCategories.Both ||
                        trkSelection == SourceCategories.Audio)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Mirror of the audio check for video: true when no track is Both or Video, false without
        /// a sequence and true with zero tracks.
        /// </summary>
        public bool AllTracksVideoOffMonitoring
        {
            get
            {
                if (Sequence == null)
                    return false;

                UInt32 trackCnt = Sequence.GetTrackCount();
                for (UInt32 i = 0; i < trackCnt; i++)
                {
                    SourceCategories trkSelection = Sequence.GetTrackSourceCategories(i);

                    if (trkSelection == SourceCategories.Both ||
                        trkSelection == SourceCategories.Video)
                    {
                        return false;
                    }

                }

                return true;

            }
        }

        #endregion

        #region Event Handlers

        private void masterLockStateButton_Click(object sender, RoutedEventArgs e)
        {
            // if all are locked => means all tracks are locked, the action will be UnLockTrack
            EditActionParameterBool param = new EditActionParameterBool(!AllTracksLocked);
            // The parameter is the negation of AllTracksLocked read before the action, so one
            // button toggles between locking and unlocking every track.
            SequenceModel.DoEditAction(EditActions.TRACK_PROTECT_ALL, EditActionType.DoIt, param);

        }

        private void masterRedEyeStateButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the video source change for all tracks: it passes the track count and whether
            // video is currently off on every track, and the model decides the new per-track state
            // from that flag.
            EditActionParameterTrackSourceSet param = new EditActionParameterTrackSourceSet(
                                                                    SourceCategories.Video,
                                                                    Sequence.GetTrackCount(),
                                                                    AllTracksVideoOffMonitoring);

            SequenceModel.DoEditAction(EditActions.TRACK_SOURCE_SET, EditActionType.DoIt, param);

        }

        private void masterAudioStateButton_Click(object sender, RoutedEventArgs e)
        {

            // Same as the video button, for the audio source category.
            EditActionParameterTrackSourceSet param = new EditActionParameterTrackSourceSet(
                                                                    SourceCategories.Audio,
                                                                    Sequence.GetTrackCount(),
                                                                    AllTracksAudioOffMonitoring);

            SequenceModel.DoEditAction(EditActions.TRACK_SOURCE_SET, EditActionType.DoIt, param);

        }


        private void SoloBtClick(object sender, RoutedEventArgs e)
        {
            // The solo button only toggles whether solo is on; the solo kind stays as chosen in
            // the menu.
            MyModel.SoloModeEnabled = !MyModel.SoloModeEnabled;
        }

        private void cm_Opened(object sender, RoutedEventArgs e)
        {
            // The two check marks are synchronized with the model's solo mode each time the menu
            // opens, and the menu is anchored below btn.
            SoloComposite.IsChecked = (MyModel.SoloMode == SoloContextMode.Composite);
            Solo.IsChecked = (MyModel.SoloMode == SoloContextMode.Canvas);
            cm.PlacementTarget = btn;
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }

        private void arrow_Click(object sender, RoutedEventArgs e)
        {
            // Show context menu after current event is processed
            // the current event is the 'Click' event. If we show the context menu now, it will
            // close again, because the 'Click' event that is processed after this event will
            // close the context menu again.
            // to avoid this, the context menu is opened a lower priority, which will cause the
            // context menu to be shown after the 'Click' event.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { cm.IsOpen = true; }));
            e.Handled = true;
        }


        private void SoloMenuItemClick(object sender, RoutedEventArgs e)
        {
            // Choosing an item sets the solo kind and always turns solo on, so clicking the item
            // that is already checked keeps solo enabled instead of toggling it off.
            if (sender == SoloComposite)
            {
                MyModel.SoloMode = SoloContextMode.Composite;
                MyModel.SoloModeEnabled = true;
            }
            else if (sender == Solo)
            {
                MyModel.SoloMode = SoloContextMode.Canvas;
                MyModel.SoloModeEnabled = true;
            }
        }

        #endregion


        #region scrolling

        /// <summary>
        /// Last known widths of the header column and the track area, updated from their
        /// SizeChanged events.
        /// </summary>
        double _trackHeaderWidth = 0;
        double _trackWidth = 0;

        /// <summary>
        /// The setter raises both a property change and the bubbling TrackHeaderWidthChanged routed
        /// event, and only when the width actually differs.
        /// </summary>
        public double TrackHeaderWidth
        {
            get { return _trackHeaderWidth; }
            set
            {
                if (_trackHeaderWidth != value)
                {
                    _trackHeaderWidth = value;
                    OnPropertyChanged("TrackHeaderWidth");
                    RaiseEvent(new TrackWidthChangedEventArgs(TrackHeaderWidthChangedEvent,_trackHeaderWidth));
                }
            }
        }

        /// <summary>
        /// Same as TrackHeaderWidth, for the track area, raising TrackWidthChanged.
        /// </summary>
        public double TrackWidth
        {
            get { return _trackWidth; }
            set
            {
                if (_trackWidth != value)
                {
                    _trackWidth = value;
                    OnPropertyChanged("TrackWidth");
                    RaiseEvent(new TrackWidthChangedEventArgs(TrackWidthChangedEvent, _trackWidth));
                }
            }
        }

        private double SelectionRectTop
        {
            // The setter takes a y position in the selection rect control and stores it in the
            // model as a fraction of that control's height, clamped to 0..1. Example: 150 on a
            // 300-high control stores 0.5, and -20 stores 0.
            get { return selectionRectControl.SelectionRectTop; }
            set
            {
                // Nothing is stored while the control has no height, which also avoids a division
                // by zero.
                if (selectionRectControl.ActualHeight <= 0)
                {
                    return;
                }
                MyModel.SelectionRectTopPercent = Math.Max(0, Math.Min(1, value / selectionRectControl.ActualHeight));
            }
        }

        private double SelectionRectBottom
        {
            get { return selectionRectControl.SelectionRectBottom; }
            set
            {
                if (selectionRectControl.ActualHeight <= 0)
                {
                    return;
                }
                // Same conversion as the top edge: a y position in the selection rect control
                // becomes a clamped fraction of its height.
                MyModel.SelectionRectBottomPercent = Math.Max(0, Math.Min(1, value / selectionRectControl.ActualHeight));
            }
        }


        //----------------------------------------------------------------------

        public static readonly RoutedEvent TrackHeaderWidthChangedEvent = EventManager.RegisterRoutedEvent(
            "TrackHeaderWidthChanged", RoutingStrategy.Bubble, typeof(TrackWidthChangedEventHandler), typeof(BasicTimelineControl));

        /// <summary>
        /// Bubbling routed event carrying the new track area width; raised by the TrackWidth
        /// setter.
        /// </summary>
        public static readonly RoutedEvent TrackWidthChangedEvent = EventManager.RegisterRoutedEvent(
            "TrackWidthChanged", RoutingStrategy.Bubble, typeof(TrackWidthChangedEventHandler), typeof(BasicTimelineControl));


        //----------------------------------------------------------------------

        void OnTrackHeaderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Header size changes flow into TrackHeaderWidth, which notifies bindings and raises
            // the routed event.
            TrackHeaderWidth = e.NewSize.Width;
        }

        //----------------------------------------------------------------------

        void OnTrackSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TrackWidth = e.NewSize.Width;
        }

        //----------------------------------------------------------------------

        /// <summary>
        /// Update the selection rect from the mouse position
        /// </summary>
        void UpdateSelectionRect(MouseEventArgs e)
        {
            // With null event args the live mouse position is used, which lets OnStartTimeChanged
            // extend the rectangle during auto scroll without a mouse event.
            Point p = GetMousePoint(e, selectionRectControl);

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::UpdateSelectionRect:"
                + p + "\n");

            // Only the bottom edge and the end time follow the mouse. The top edge and start time
            // stay where mouse-down put them, so the rectangle always spans from the press to the
            // pointer.
            SelectionRectBottom = p.Y;
            MyModel.SelectionRectEndTime = selectionRectControl.GetTimeFromX(p.X);

            // Ensure that the active end of the selection rect is visible in the scroller
            if (SelectionRectBottom > timelineScroller.VerticalOffset + timelineScroller.ViewportHeight)
            {
                // Below the viewport, the scroller moves just far enough that the bottom edge sits
                // at the viewport's lower edge; above the viewport, it scrolls to put that edge at
                // the top.
                timelineScroller.ScrollToVerticalOffset(SelectionRectBottom - timelineScroller.ViewportHeight);
            }
            else if (SelectionRectBottom < timelineScroller.VerticalOffset)
            {
                timelineScroller.ScrollToVerticalOffset(SelectionRectBottom);
            }

        }

        /// <summary>
        /// Do a selection based on the selection rect.
        /// </summary>
        void DoSelectionRect()
        {
            // Start and end are ordered, so a leftward drag selects the same span as a rightward
            // drag over the same area.
            double start = Math.Min(MyModel.SelectionRectStartTime, MyModel.SelectionRectEndTime);
            double end = Math.Max(MyModel.SelectionRectStartTime, MyModel.SelectionRectEndTime);

            if (SelectionRectBottom != SelectionRectTop)
            {
                Rect rect;

                // The rectangle is normalized to a positive height with x fixed at 0 and width 1,
                // because only its vertical extent is used to find the tracks.
                if (SelectionRectTop <= SelectionRectBottom)
                {
                    rect = new Rect(0, SelectionRectTop, 1, SelectionRectBottom - SelectionRectTop);
                }
                else
                {
                    rect = new Rect(0, SelectionRectBottom, 1, SelectionRectTop - SelectionRectBottom);
                }

                // Fills _minTrackIndex and _maxTrackIndex with the track range the rectangle
                // crosses.
                GetTracksInRect(rect);

                // Both fields keep their sentinels when no track panel was found; max starts at
                // int.MinValue, so only a real hit passes this test.
                if (_maxTrackIndex >= 0 && _minTrackIndex >= 0)
                {
                    // Selects clips on every track from the lowest to the highest index found,
                    // between the ordered start and end times.
                    EditActionParameterSelect param = new EditActionParameterSelect(
                        (UInt32)_minTrackIndex, (UInt32)_maxTrackIndex, start, end, KeyboardSelectionType, true);

                    SequenceModel.DoEditAction(EditActions.CLIP_SELECT, EditActionType.DoIt, param);
                }

            }
            else
            {
                // Do a clear instead -- selection rectangle with no height indicates a single time
                // click. Clear all selected clips
                SequenceModel.DoEditAction(EditActions.CLEAR_CLIP_SELECTION, EditActionType.DoIt);
            }
        }

        /// <summary>
        /// Scratch results of GetTracksInRect, written by the hit-test filter callback and read
        /// right afterwards by DoSelectionRect.
        /// </summary>
        int _minTrackIndex;
        int _maxTrackIndex;

        public void GetTracksInRect(Rect rect)
        {
            // Sentinels chosen so that the first track panel found sets both bounds.
            _minTrackIndex = int.MaxValue;
            _maxTrackIndex = int.MinValue;

            RectangleGeometry r = new RectangleGeometry(rect);

            GeometryHitTestParameters parameters = new GeometryHitTestParameters(r);

            // Track panels are collected in the filter callback; the result callback only tells
            // the walk to continue.
            VisualTreeHelper.HitTest(trackTreeGrid,
                HitTestTrackFilterCB,
                HitTestTrackResultCB,
                parameters);
        }

        /// <summary>
        /// Called for visuals under trackTreeGrid during the geometry hit test. Each
        /// GenericTrackPanel with a track structure widens the min/max index range. Returning
        /// Continue lets the walk go on into children and siblings.
        /// </summary>
        HitTestFilterBehavior HitTestTrackFilterCB(DependencyObject d)
        {
            if (d is GenericTrackPanel)
            {
                GenericTrackPanel t = d as GenericTrackPanel;

                if (t.TrackStructure != null)
                {
                    int index = (int)t.TrackStructure.TrackIndex;

                    if (index > _maxTrackIndex)
                        _maxTrackIndex = index;

                    if (index < _minTrackIndex)
                        _minTrackIndex = index;
                }
            }


            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Returns Continue so that the hit test does not stop at the first result.
        /// </summary>
        HitTestResultBehavior HitTestTrackResultCB(HitTestResult result)
        {
            return HitTestResultBehavior.Continue;
        }

        #endregion

        #region OnIsVisibleChanged, OnGotKeyboardFocus

        private bool CanSetFocusOnElement(System.Windows.DependencyObject focusDestination)
        {
            // Can focus be set in the current context ?
            System.Windows.DependencyObject focusSource = Keyboard.FocusedElement as System.Windows.DependencyObject;
            // Focus may not move when a modal dispatcher frame is running and the currently
            // focused element is in a different window than the target; the caller then defers the
            // request. With nothing focused, or when the focused element has no window, focus is
            // allowed.
            if (focusSource != null)
            {
                // If focusSource and focusDestination are both within the same modal window -
                // a modal window is open, and focus will be restricted to it
                Window sourceModalWindow = Window.GetWindow(focusSource);
                if (sourceModalWindow != null && sourceModalWindow != Window.GetWindow(focusDestination) && System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                {
                    return false;
                }
            }

            return true;
        }

        private void DoFocusOnTimeline()
        {
            // Does nothing before Loaded, when the named grid may not be part of a live tree.
            if (_isLoaded == false)
                return;

            // Sets keyboard focus and the logical focus of trackFocusGrid's focus scope, so focus
            // returns to the grid when that scope is re-entered. When a modal window holds focus,
            // the request is stored for OnGotKeyboardFocus instead.
            if (CanSetFocusOnElement(trackFocusGrid))
            {
                trackFocusGrid.Focus();
                System.Windows.Input.FocusManager.SetFocusedElement(System.Windows.Input.FocusManager.GetFocusScope(trackFocusGrid), trackFocusGrid);
            }
            else
            {
                SetPendingFocusRequest(trackFocusGrid);
            }
        }

        /// <summary>
        /// Only becoming visible has an effect; hiding does nothing here.
        /// </summary>
        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When our tab becomes visible again, bring input focus onto the timeline and act according to the
            // keyboard shortcuts
            if (this.IsVisible == true)
            {
                // Bring input focus on the Filmscroll - it will act as the target for keyboard shortcuts of
                // 'Expert'-Mode
                DoFocusOnTimeline();
            }
        }

        void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs whenever any element inside this control gains keyboard focus. That moment is
            // used to retry a stored focus request.
            DependencyObject newFocus = e.NewFocus as DependencyObject;
            if (newFocus == null)
                return;

            // Get focus as scheduled
            if (_pendingLastFocusRequest != null)
            {
                // (still) Allowed to set focus ?
                if (CanSetFocusOnElement(_pendingLastFocusRequest as System.Windows.DependencyObject) == true)
                {
                    // Keyboard focus is only attempted on focusable elements, but the logical
                    // focus in the element's scope is set either way. The request is cleared only
                    // when focus may move, so it stays pending through blocked attempts.
                    if (_pendingLastFocusRequest.Focusable == true)
                    {
                        _pendingLastFocusRequest.Focus();
                    }

                    DependencyObject pendingFocusRequestDependencyObject = _pendingLastFocusRequest as DependencyObject;
                    if (pendingFocusRequestDependencyObject != null)
                    {
                        FocusManager.SetFocusedElement(FocusManager.GetFocusScope(pendingFocusRequestDependencyObject), _pendingLastFocusRequest);
                    }

                    _pendingLastFocusRequest = null;
                }
            }
        }

        // Set a pending focus request to the specified element
        // This 'low-level' function does NOT raise a WindowKeyboardFocus event
        private void SetPendingFocusRequest(IInputElement focusRequest)
        {
            // Null requests are ignored, so an existing pending request is kept.
            if (focusRequest != null)
            {
                _pendingLastFocusRequest = focusRequest;
            }
        }

        #endregion

        #region View Mode - Expert/News

        /// <summary>
        /// Set when the visible time span or start changes outside auto scroll. DoClipMove then
        /// shifts MouseDownTime by how much the mouse time moved and clears the flag; mouse-down
        /// clears it as well.
        /// </summary>
        bool _viewHasChanged = false;

        void OnViewTimesChanged()
        {
            _viewHasChanged = true;

        }
        /// <summary>
        /// A zoom changes which time lies under the pointer, so it is recorded for the next
        /// DoClipMove.
        /// </summary>
        protected override void OnTimeSpanChanged()
        {
            base.OnTimeSpanChanged();
            OnViewTimesChanged();
        }
        /// <summary>
        /// While auto scroll runs, each start-time change moves the time under a still pointer. The
        /// running drag is re-simulated here with the live mouse time so that it follows the
        /// scroll. Without auto scroll the change is only recorded for DoClipMove.
        /// </summary>
        protected override void OnStartTimeChanged()
        {
            base.OnStartTimeChanged();
            if (AutoScroll != 0)
            {
                switch(_editStateMachine.EditState)
                {
                    case EditStates.trimMovingRec:
                    case EditStates.trimMovingFade:
                        {
                            double NewDeltaTime;
                            // The delta is measured from mouse-down. Example: mouse-down at 10 and
                            // a scroll that makes the still pointer read 12 gives a trim of 2.
                            NewDeltaTime = GetMouseTime(null) - _editStateMachine.MouseDownTime;

                            // Fade trims pass true and record trims pass false; here the nullable
                            // flag always carries a value, so the mouse-down time and track are
                            // passed too.
                            bool? fadeArea = _editStateMachine.EditState == EditStates.trimMovingFade;

                            EditActionParameterTrim param = new EditActionParameterTrim(
                               NewDeltaTime, fadeArea, _editStateMachine.MouseDownTime, _editStateMachine.MouseDownTrackIndex);

                            SequenceModel.DoEditAction(EditActions.CLIP_TRIM, EditActionType.Simulate, param);
                            return;
                        }
                    // Transition-edge states that are still waiting for a move are left alone, so
                    // scrolling before the drag starts sends nothing.
                    case EditStates.clipAdjustAreaLeftTrans:
                    case EditStates.clipAdjustAreaLeftTransWaitMove:
                        return;
                    case EditStates.clipAdjustAreaLeftTransMoving:
                    case EditStates.clipAdjustAreaRightTransMoving:
                    case EditStates.clipAdjustingLeft:
                    case EditStates.clipAdjustingRight:
                        {
                            // MouseToTime is stored so that mouse-up and later moves continue from
                            // the scrolled position.
                            _editStateMachine.MouseToTime = GetMouseTime(null);

                            EditActionParameterClipAdjust param = new EditActionParameterClipAdjust(
                                _editStateMachine.MouseToTime - _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTrackIndex,
                                _editStateMachine.EditState == EditStates.clipAdjustBothing);

                            SequenceModel.DoEditAction(EditActions.CLIP_GAIN_ADJUST, EditActionType.Simulate, param);
                            return;
                        }
                    // Fade adjustments always send false for the two-sided flag, as in
                    // DoClipAdjustFade.
                    case EditStates.clipAdjustFadeing:
                        {
                           _editStateMachine.MouseToTime = GetMouseTime(null);
                            EditActionParameterClipAdjust param = new EditActionParameterClipAdjust(
                                _editStateMachine.MouseToTime - _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTrackIndex,
                                false);

                            SequenceModel.DoEditAction(EditActions.CLIP_FADE_ADJUST, EditActionType.Simulate, param);
                            return;
                        }
                    case EditStates.clipAdjustBothing:
                        {
                            _editStateMachine.MouseToTime = GetMouseTime(null);
                            EditActionParameterClipAdjust param = new EditActionParameterClipAdjust(
                                _editStateMachine.MouseToTime - _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTrackIndex,
                                _editStateMachine.EditState == EditStates.clipAdjustBothing);

                            SequenceModel.DoEditAction(EditActions.CLIP_GAIN_ADJUST, EditActionType.Simulate, param);
                            return;
                        }
                    // A scrolled move reuses the destination track from the last DoClipMove call
                    // and only updates the time.
                    case EditStates.clipMoving:
                        {
                            _editStateMachine.MouseToTime = GetMouseTime(null);
                            EditActionParameterClipMove param = new EditActionParameterClipMove(
                                _editStateMachine.MouseDownTrackIndex,
                                _editStateMachine.MouseToTrackIndex,
                                _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseToTime,
                                false);

                            SequenceModel.DoEditAction(EditActions.CLIP_MOVE, EditActionType.Simulate, param);
                            return;
                        }
                    // The selection rectangle grows with the scroll; the state stays
                    // selectionRectSelecting.
                    case EditStates.selectionRectSelecting:
                        UpdateSelectionRect(null);
                        break;
                }
            }
            else
            {
                // Without auto scroll, a start-time change is only recorded, so the next move
                // corrects MouseDownTime.
                OnViewTimesChanged();
            }

        }
        #endregion

        #region Trim Points

        private bool IsMouseInTrimPointRegion(MouseButtonEventArgs args)
        {
            UInt32 trackIndex;
            // Only a point over a track can be near a trim point; anything else returns false.
            if (GetTrackIndexUnderMouse(args, out trackIndex))
            {
                double time = GetMouseTime(args);
                ITrack track = Sequence.GetTrack(trackIndex);

                double distance;

                // Each trim point carries a flag: true means its zone lies just after the point's
                // time, and false means just before it.
                List<KeyValuePair<double, bool>> tps = MyModel.GetTrimPoints(track);
                if (tps.Count > 0)
                {
                    UInt32 clipIndex;
                    if (GetClipIndexUnderMouse(args, out clipIndex, trackIndex))
                    {
                        // Over a clip, the zone width is a third of the clip's duration, capped by
                        // 200 pixels' worth of time in trim mode or 15 pixels otherwise.
                        double distancePixels = MyModel.IsTrimMode ? ADJUST_TRIMMODE_DISTANCEPIXELS_MAX : ADJUST_DISTANCEPIXELS_MAX;
                        double trackDuration = (double)track.GetDuration(clipIndex);
                        // Example: trim mode, a 3-second clip, and 200 pixels worth 5 seconds give
                        // a zone of min(1, 5) = 1 second.
                        distance = Math.Min(trackDuration / 3.0, GetTimeFromWidth(distancePixels));
                    }
                    else
                    {
                        // In a gap, the clip index from GetClipIndexUnderMouse is the first clip
                        // after the gap. The distance to its start and the distance from the
                        // previous clip's end are measured, and a missing neighbour counts as
                        // positive infinity.
                        double distanceIn = (double)(track.GetClipCount() > clipIndex
                            ? track.GetRecIn(clipIndex) - (MTime)time
                            : MTime.PInfinity);
                        double distanceOut = (double)(clipIndex == 0
                            ? MTime.PInfinity
                            : (MTime)time - (track.GetRecIn(clipIndex - 1) + track.GetDuration(clipIndex - 1)));

                        double distanceTotal = distanceIn + distanceOut;
                        distance = Math.Max(GetTimeFromWidth(ADJUST_TRIMMODE_DISTANCEPIXELS_MIN),
                            Math.Min(distanceTotal / 3.0,
                                    GetTimeFromWidth(ADJUST_DISTANCEPIXELS_MAX)));
                    }

                    foreach (KeyValuePair<double, bool> keyValuePair in tps)
                    {
                        // Example: a point at 20 flagged true with zone 1 matches mouse times
                        // strictly between 20 and 21; flagged false, it matches times strictly
                        // between 19 and 20.
                        if ((keyValuePair.Value && keyValuePair.Key + distance > time && time > keyValuePair.Key)
                            || (!keyValuePair.Value && keyValuePair.Key - distance < time && time < keyValuePair.Key))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        #region Intersection tests

        /// <summary>
        /// Return true if a mouse location at the given event mouse position is inside
        /// the region at which we allow to move a clip. If the mouse is remote from a clip, the
        /// editstate will be selecting.
        /// The nearest clip will be returned
        /// </summary>
        private bool IsMouseInMoveRegion(MouseEventArgs e,
                                            out bool isInGap,
                                            out int nearClipIndex,
                                            double distanceMinPixels,
                                            double distanceMaxPixels,
                                            double distanceMaxPixelsGap)
        {
            // The outputs start cleared. A point that is not over any track counts as being in a
            // gap and returns true at the end.
            isInGap = false;
            nearClipIndex = -1;
            UInt32 trackIndex;
            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                double time = GetMouseTime(e);
                UInt32 clipIndex;
                ITrack track = Sequence.GetTrack(trackIndex);
                // Over a clip, the middle of the clip is the move region, and a band at each end
                // is left for edge adjustment.
                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                {
                    double duration = (double)track.GetDuration(clipIndex);

                    double clipWidthPixels = GetWidthFromTime(duration);
                    // Clips narrower than the minimum pixel width never give a move region, so the
                    // edge tests take over.
                    if (clipWidthPixels < distanceMinPixels)
                    {
                        return false;
                    }

                    double transPreroll = 0.0;
                    double trasnPossiblePre = 0.0;
                    double trasnPossiblePost = 0.0;
                    double preOut = 0.0;
                    double postOut = 0.0;
                    Boolean transLink = false;
                    // Transition extents, meaning preroll plus the possible pre part, widen the
                    // fade-area bounds used in trim mode.
                    if (track.GetClipTransitionIn(clipIndex,
                                            ref transPreroll,
                                            ref trasnPossiblePre,
                                            ref trasnPossiblePost,
                                            ref transLink))
                    {
                        preOut = transPreroll + trasnPossiblePre;
                    }
                    if (track.GetClipTransitionOut(clipIndex,
                                            ref transPreroll,
                                            ref trasnPossiblePre,
                                            ref trasnPossiblePost,
                                            ref transLink))
                    {
                        postOut = transPreroll + trasnPossiblePre;
                    }

                    Boolean isMouseInFadeArea = IsMouseInFadeArea(e);
                    // In trim mode over a fade area, the region runs between the fade-in and
                    // fade-out positions extended by the transitions, instead of between the
                    // clip's record in and out.
                    double startTime = (double)(isMouseInFadeArea && MyModel.IsTrimMode ?
                        track.GetRecFadeIn(clipIndex) + (MTime)preOut : track.GetRecIn(clipIndex));

                    double endTime = isMouseInFadeArea && MyModel.IsTrimMode ? (double)track.GetRecFadeOut(clipIndex) + postOut : startTime + duration;

                    double distancePixels = 0;

                    // compute #pixel from mouse down pos (which is always inside), so that distance does not hit threshold
                    double halfOnEachSide = (endTime - startTime) / 6;
                    // The edge band is a sixth of the span, clamped to between 1 pixel and the max
                    // pixel count, then converted back to time. Example: a 120-pixel clip with max
                    // 15 gives 20 pixels, clamped to 15, so the move region is the inner 90
                    // pixels.
                    distancePixels = Math.Max(1.0,
                                           Math.Min(GetWidthFromTime(halfOnEachSide), distanceMaxPixels));
                    halfOnEachSide = GetTimeFromWidth(distancePixels);

                    // The clip under the pointer is reported even when the result is false, so
                    // callers know which clip the edge belongs to.
                    nearClipIndex = (int)clipIndex;
                    return (time > startTime + halfOnEachSide && time < endTime - halfOnEachSide);

                }
                else
                {
                    isInGap = true;

                    // A gap - if this position is close to a clip edge, return the corresponding clip ID
                    UInt32 clipCount = track.GetClipCount();

                    double distance = 0;

                    double distanceRegionSize = 0;

                    // A track with no clips counts entirely as gap.
                    if (clipCount == 0)
                        return true;            // we are allowed to insert on an empty timeline

                    // Before the first clip, the region spans from time 0 to the first clip's
                    // start, and the distance is measured to that start.
                    if (clipIndex == 0)
                    {
                        // Before the first clip
                        distanceRegionSize = (double)track.GetRecIn(0);

                        distance = distanceRegionSize - time;

                        nearClipIndex = 0;

                    }
                    else if (clipIndex == clipCount)
                    {
                        // After the last clip
                        distanceRegionSize = (double)(track.GetRecIn(clipCount - 1) + track.GetDuration(clipCount - 1));

                        // After the last clip, the distance is measured from the last clip's end,
                        // and the region size is that end time.
                        distance = time - distanceRegionSize;

                        nearClipIndex = (int)(clipCount - 1);

                    }
                    else
                    {
                        // distance from the end of the clip before this gap
                        double distancePre = (double)((MTime)time - (track.GetRecIn(clipIndex - 1) + track.GetDuration(clipIndex - 1)));
                        // distance to the start of the clip after this gap
                        double distancePost = (double)(track.GetRecIn(clipIndex) - (MTime)time);
                        distanceRegionSize = distancePre + distancePost;

                        // The nearer neighbour is reported; a tie goes to the clip before the gap.
                        nearClipIndex = (int)(distancePre > distancePost ? clipIndex : clipIndex - 1);
                        distance = distancePre > distancePost ? distancePost : distancePre;
                    }

                    // A third of the region size is clamped between the minimum pixels and the gap
                    // maximum, then converted back to time. The point qualifies only when it is
                    // farther than that from the nearest clip edge. Example: a 90-pixel gap with
                    // min 2 and max 15 gives 30, clamped to 15 pixels, so the middle 60 pixels
                    // qualify.
                    double halfOnEachSide = distanceRegionSize / 3;

                    // compute #pixel from mouse down pos (which is always inside), so that distance does not hit threshold
                    double distancePixels = Math.Max(distanceMinPixels,
                                                        Math.Min(GetWidthFromTime(halfOnEachSide), distanceMaxPixelsGap));
                    // then recompute distance in time from pixel distance
                    halfOnEachSide = GetTimeFromWidth(distancePixels);

                    return (distance > halfOnEachSide);

                }
            }

            // Off every track, the result is treated as a gap so that the caller chooses
            // selection.
            isInGap = true;

            return true;

        }

        private bool IsMouseInAdjustBothRegion(MouseEventArgs e, out uint leftClipIndex, out uint rightClipIndex, out bool nearRightClip, out Boolean noGap)
        {
            rightClipIndex = 0;
            leftClipIndex = 0;

            nearRightClip = false;
            noGap = false;

            UInt32 trackIndex;

            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                UInt32 clipIndex;
                ITrack track = Sequence.GetTrack(trackIndex);
                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                {
                    double time = GetMouseTime(e);

                    // In clip - return whether we are in inner or outer third (left or right adjust)
                    MTime start = track.GetRecIn(clipIndex);
                    MTime end = start + track.GetDuration(clipIndex);

                    MTime distanceRight = end - (MTime)time;
                    MTime distanceLeft = (MTime)time - start;

                    if (distanceRight < distanceLeft)
                    {
                        leftClipIndex = clipIndex;
                        rightClipIndex = (UInt32)Math.Min(clipIndex + 1, track.GetClipCount() - 1);
                        noGap = (end != track.GetRecIn(rightClipIndex));

                        if (GetWidthFromTime((double)distanceRight) < ADJUST_DISTANCEPIXELS_MIN * 2)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        rightClipIndex = clipIndex;
                        leftClipIndex = (UInt32)Math.Max((int)clipIndex - 1, 0);
                        nearRightClip = true;
                        noGap = start != (track.GetRecIn(leftClipIndex) + track.GetDuration(leftClipIndex));

                        if (GetWidthFromTime((double)distanceLeft) < ADJUST_DISTANCEPIXELS_MIN * 2)
                        {
                            return true;
                        }

                    }
                }

            }


            return false;

        }

        /// <summary>
        /// return  whether a mouse location is on the left or right of a clip and over a clip or not
        /// </summary>
        private bool IsMousePointingToLeftOrRight(MouseEventArgs e, out bool isPointingToRight, out bool isMask, out bool isOverClip)
        {
            // Returns false only when the pointer is off a track or the track is empty; otherwise
            // it decides a side. isMask reports a mask track, and isOverClip whether a clip lies
            // at the mouse time.
            isPointingToRight = false;
            isMask = false;
            isOverClip = false;

            UInt32 trackIndex;

            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                UInt32 clipIndex;
                ITrack track = Sequence.GetTrack(trackIndex);

                double time = GetMouseTime(e);
                isMask = track.GetTrackType() == TrackType.Mask;

                if (GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                {
                    isOverClip = true;

                    double transPreroll = 0.0;
                    double trasnPossiblePre = 0.0;
                    double trasnPossiblePost = 0.0;
                    double preOut = 0.0;
                    double postOut = 0.0;
                    Boolean transLink = false;
                    if (track.GetClipTransitionIn(clipIndex,
                                            ref transPreroll,
                                            ref trasnPossiblePre,
                                            ref trasnPossiblePost,
                                            ref transLink))
                    {
                        preOut = transPreroll + trasnPossiblePre;
                    }
                    if (track.GetClipTransitionOut(clipIndex,
                                            ref transPreroll,
                                            ref trasnPossiblePre,
                                            ref trasnPossiblePost,
                                            ref transLink))
                    {
                        postOut = transPreroll + trasnPossiblePre;
                    }

                    Boolean isMouseInFadeArea = IsMouseInFadeArea(e);
                    // Over a fade area, the span runs from fade-in plus the transition-in extent
                    // to fade-out plus the transition-out extent; otherwise it is the clip's
                    // record span. Unlike IsMouseInMoveRegion, this does not depend on trim mode.
                    MTime startTime = isMouseInFadeArea ? track.GetRecFadeIn(clipIndex) + (MTime)preOut : track.GetRecIn(clipIndex);
                    MTime endTime = isMouseInFadeArea ? track.GetRecFadeOut(clipIndex) + (MTime)postOut : startTime + track.GetDuration(clipIndex);

                    MTime distanceRight = endTime - (MTime)time;
                    MTime distanceLeft = (MTime)time - startTime;

                    // Example: a clip from 10 to 20 with the mouse at 16 gives distanceRight 4 and
                    // distanceLeft 6, so the result points right. A tie points left.
                    isPointingToRight = distanceRight < distanceLeft;

                    return true;
                }

                if (track.GetClipCount() == 0)
                    return false;
                else
                {
                    // distance from last clip
                    UInt32 lastClipIndex = track.GetClipCount() - 1;
                    double distancePost = (double)(track.GetRecIn(lastClipIndex) + track.GetDuration(lastClipIndex));
                    // At or after the end of the last clip, the pointer points left, at that
                    // clip's out edge.
                    if (time >= distancePost)
                    {
                        isPointingToRight = false;
                        return true;
                    }
                    else
                    {
                        UInt32 post, prior;
                        Sequence.GetRange(trackIndex,
                            (MTime)time,
                            (MTime)distancePost,
                            out prior,
                            out post);
                        // When the range from the mouse to the end of the last clip holds no
                        // clips, the result also points left.
                        if (post - prior == 0)
                        {
                            isPointingToRight = false;
                            return true;
                        }
                        else
                        {
                            // At or before time 0 the pointer points right, toward the first clip.
                            if (time <= 0)
                            {
                                isPointingToRight = true;
                                return true;
                            }
                            else
                            {
                                Sequence.GetRange(trackIndex,
                                (MTime)0,
                                (MTime)time,
                                out prior,
                                out post);
                                // With no clip between time 0 and the mouse, the gap lies before
                                // the first clip, so the pointer points right.
                                if (post - prior == 0)
                                {
                                    isPointingToRight = true;
                                    return true;
                                }
                                else
                                {
                                    // In a gap between clips, the end of the last clip before the
                                    // mouse and the start of the clip that GetRange reports from
                                    // the mouse to the visible end are compared against the mouse
                                    // time.
                                    MTime distancePre = track.GetRecIn(post - 1) + track.GetDuration(post - 1);
                                    Sequence.GetRange(trackIndex,
                                        (MTime)time,
                                        (MTime)(VisibleStartTime + VisibleTimespan),
                                        out prior,
                                        out post);
                                    MTime startTime = track.GetRecIn(prior);

                                    MTime distanceRight = distancePre - (MTime)time;
                                    MTime distanceLeft = (MTime)time - startTime;

                                    isPointingToRight = distanceRight < distanceLeft;

                                    return true;
                                }

                            }


                        }
                    }

                }

            }

            return false;
        }

        /// <summary>
        /// Return true if the event args are pointing to the left trim of an adjacent clip edit
        /// </summary>
        private bool IsMousePointingToLeftTrimTrans(MouseEventArgs e, out Boolean bAdjustFade)
        {
            return IsMousePointingToTrimTrans(e, true, out bAdjustFade);
        }

        /// <summary>
        /// Return true if the event args are pointing to the right trim of an adjacent clip edit
        /// </summary>
        private bool IsMousePointingToRightTrimTrans(MouseEventArgs e, out Boolean bAdjustFade)
        {
            return IsMousePointingToTrimTrans(e, false, out bAdjustFade);
        }

        private bool IsMousePointingToTrimTrans(MouseEventArgs e, Boolean leftTrimTrans, out Boolean bAdjustFade)
        {
            UInt32 trackIndex, clipIndex;
            Boolean isOverClip = false;
            bAdjustFade = false;

            // Off a track there is no transition to trim.
            if (!GetTrackIndexUnderMouse(e, out trackIndex))
                return false;

            // Handle situation we are over the track, but not pointing at a clip
            // If we are in the top half of the track, then we are doing a whole transition or fade over a gap
            // If we are in the bottom half, we do the trim trans over the gap
            if (GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                isOverClip = true;

            // Only the upper half of a track control over a clip counts as pointing at a
            // transition. Without a track control under the pointer, the clip area's fade test
            // decides instead.
            Boolean isPointOverFade = false;

            BasicTrackControl trackControl = (BasicTrackControl)(GetTrackControlUnderMouse(e, typeof(BasicTrackControl)));
            if (trackControl != null)
            {
                Point p = e.GetPosition(trackControl);
                isPointOverFade = p.Y < trackControl.Height / 2;
                // Over a gap the upper-half rule never applies.
                if (!isOverClip) { isPointOverFade = false; }
            }
            else
                IsMouseOverFadeArea(e, out isPointOverFade);

            if (!isPointOverFade)
                return false;

            UInt32 time;
            UInt32 trimSelectionEndTime;
            UInt32 range = 0;
            UInt32 rangeEnd = 0;
            double transPreroll = 0.0;
            double transPossiblePre = 0.0;
            double transPossiblePost = 0.0;
            double preOut = 0.0;
            Boolean transLink = false;
            TrimType trimSelectionType;
            TrimType trimSelectionEndType;

            ITrack track = Sequence.GetTrack(trackIndex);

            // Collects the clip range visible in the view and the track's current trim selection
            // values, which are compared below with the clip under the pointer.
            track.GetRange((MTime)VisibleStartTime, (MTime)VisibleEndTime, out range, out rangeEnd);

            track.Trim_GetSelection(out time, out trimSelectionType, out trimSelectionEndTime, out trimSelectionEndType);
            // The trim code of the track tells which kind of trim is active and steers the
            // left/right decision below.
            TrimCode trimCode = Sequence.GetTrimCode(trackIndex);

            if (leftTrimTrans)
            {
                if (track.GetClipTransitionIn(clipIndex,
                                        ref transPreroll,
                                        ref transPossiblePre,
                                        ref transPossiblePost,
                                        ref transLink))
                {
                    preOut = transPreroll + transPossiblePre;
                }

                // When a trim selection value lies in the visible range on a different clip, or
                // the track's trim code is an out trim, a left press goes to the fade only if the
                // clip has a transition in. Otherwise the result is whether the trim code is
                // TrimIn.
                if ((range <= time && time < rangeEnd && time != clipIndex)
                    || (range <= trimSelectionEndTime && trimSelectionEndTime < rangeEnd && trimSelectionEndTime != clipIndex)
                    || (trimCode == TrimCode.TrimOut || trimCode == TrimCode.TrimOutLeft))
                {
                    if (preOut != 0)
                    {
                        bAdjustFade = true;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return trimCode == TrimCode.TrimIn;

            }

            // The right side mirrors the left: it checks the transition out and the in-trim codes,
            // and otherwise returns whether the trim code is TrimOut.
            if (track.GetClipTransitionOut(clipIndex,
                                    ref transPreroll,
                                    ref transPossiblePre,
                                    ref transPossiblePost,
                                    ref transLink))
            {
                preOut = transPreroll + transPossiblePre;
            }

            if ((range <= time && time < rangeEnd && time != clipIndex)
                || (range <= trimSelectionEndTime && trimSelectionEndTime < rangeEnd && trimSelectionEndTime != clipIndex)
                || (trimCode == TrimCode.TrimIn || trimCode == TrimCode.TrimInRight))
            {
                if (preOut != 0)
                {
                    bAdjustFade = true;
                    return true;
                }
                else
                    return false;
            }
            else
                return trimCode == TrimCode.TrimOut;
        }


        /// <summary>
        /// return whether the current track is a transition track and the region is used for add trans
        /// </summary>
        private bool IsMouseOverEffectTrackGap(MouseEventArgs e)
        {
            // True only on a mask track with no clip at the mouse time; GetEditStateUnderMouse
            // uses it with Ctrl to start creating a mask.
            UInt32 trackIndex;

            if (!GetTrackIndexUnderMouse(e, out trackIndex))
                return false;

            UInt32 clipIndex;

            ITrack track = Sequence.GetTrack(trackIndex);

            if (GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                return false;

            if (track.GetTrackType() != TrackType.Mask)
                return false;

            return true;
        }

        private bool IsMousePointingToTrimPoint(MouseEventArgs e, bool isPointingToRight)
        {
            UInt32 trackIndex;
            if (GetTrackIndexUnderMouse(e, out trackIndex))
            {
                ITrack track = Sequence.GetTrack(trackIndex);
                List<KeyValuePair<double, bool>> tps = MyModel.GetGapTrimPoints(track);
                // Tracks without gap trim points never match.
                if (tps.Count == 0) return false;

                double time = GetMouseTime(e);
                UInt32 clipIndex;
                if (!GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
                {
                    // Over a clip, or on an empty track, there is no gap edge to test.
                    if (track.GetClipCount() == 0)
                        return false;

                    // distance from last clip
                    UInt32 lastClipIndex = track.GetClipCount() - 1;
                    UInt32 post, prior;
                    MTime distance;
                    if (isPointingToRight)
                    {
                        // Pointing right, the edge tested comes from the clips GetRange reports
                        // between time 0 and the mouse, or between the mouse and the end of the
                        // last clip.
                        Sequence.GetRange(trackIndex,
                            (MTime)0,
                            (MTime)time,
                            out prior,
                            out post);
                        if (post - prior == 0)
                            distance = track.GetRecIn(prior);
                        else
                        {
                            double distancePost2 = (double)(track.GetRecIn(lastClipIndex) + track.GetDuration(lastClipIndex));
                            Sequence.GetRange(trackIndex,
                                (MTime)time,
                                (MTime)distancePost2,
                                out prior,
                                out post);
                            distance = track.GetRecIn(post - 1);
                        }
                    }
                    else
                    {
                        // Pointing left, the edge tested is the end of the last clip before the
                        // mouse time.
                        Sequence.GetRange(trackIndex,
                            (MTime)0,
                            (MTime)time,
                            out prior,
                            out post);
                        distance = track.GetRecIn(post - 1) + track.GetDuration(post - 1);
                    }
                    foreach (KeyValuePair<double, bool> tp in tps)
                    {
                        // The edge must sit on a trim point within DoubleUtil's zero tolerance;
                        // near misses do not count.
                        if (DoubleUtil.IsZero(Math.Abs(tp.Key - distance.Seconds)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// is in trans fade area
        /// </summary>
        private Boolean IsMouseInFadeArea(MouseEventArgs e)
        {
            // Delegates to the clip area visual that contains the event source, and returns false
            // when the source is not inside such a visual.
            IBasicClipInternalAreaInfo clipArea = VisualTree.FindAssignableParent(e.OriginalSource as DependencyObject, typeof(IBasicClipInternalAreaInfo)) as IBasicClipInternalAreaInfo;

            if (clipArea != null)
            {
                return clipArea.IsMouseInFadeTrimPointSelectionArea(e);
            }

            return false;
        }

        private bool IsClipSelectedUnderMouse(MouseEventArgs e)
        {
            UInt32 trackIndex, clipIndex;

            // False when the pointer is off a track or in a gap.
            if (GetTrackIndexUnderMouse(e, out trackIndex) &&
                GetClipIndexUnderMouse(e, out clipIndex, trackIndex))
            {
                ITrack track = Sequence.GetTrack(trackIndex);

                return track.IsSelected(clipIndex);
            }

            return false;
        }

        private bool IsMouseOverTrimHandles(MouseEventArgs e, out bool fadeArea)
        {
            fadeArea = false;

            if (e != null)
            {
                string name = (e.OriginalSource as FrameworkElement).Name;
                if (name.StartsWith("trim"))
                {
                    fadeArea = name.StartsWith("trimFade");
                    return true;
                }
            }

            return false;
        }

        private bool IsMouseOverFadeArea(MouseEventArgs e, out bool fadeArea)
        {
            fadeArea = false;

            // Wraps IsMouseInFadeArea and treats null event args as outside any fade area. The
            // result is both returned and written to fadeArea.
            if (e != null && IsMouseInFadeArea(e))
            {
                fadeArea = true;
                return true;
            }

            return false;
        }

        private bool IsMouseInTrackArea(MouseEventArgs e)
        {
            // Returns false whenever the hosting window is not active, so wheel zoom and drag
            // tests do nothing while another window is in front.
            Window window = VisualTree.FindAssignableParent<Window>(this);
            if (window != null && !window.IsActive)
                return false;

            double pScrollerY = GetMousePoint(e, timelineScroller).Y;
            double pTrackTreeX = GetMousePoint(e, trackTree).X;

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::IsMouseInTrackArea pScrollerY: "
                + pScrollerY + " pTrackTreeX : " + pTrackTreeX + " \n");

            double rulerHeight = 0;
            // When drops on the ruler are allowed, the ruler height above the scroller also counts
            // as track area.
            if (AllowDropOnRuler)
                rulerHeight = ruler.ActualHeight;

            // The smaller of the two heights keeps empty scroller space below the last track out
            // of the area.
            double trackAreaHeight = Math.Min(trackTree.ActualHeight, timelineScroller.ActualHeight);

            // Example: with a 24-high ruler allowed, y = -10 counts and y = -30 does not; x must
            // lie within the track tree's width.
            return pTrackTreeX >= 0 && pTrackTreeX < trackTree.ActualWidth &&
                   pScrollerY >= -rulerHeight && pScrollerY < trackAreaHeight;
        }

        private bool IsMouseFast()
        {
            double distance;
            int movesPerSecond;

            // Speed is distance multiplied by moves per second from the statistics service. Above
            // 100 it counts as fast; example: distance 5 at 30 moves per second gives 150.
            _istat.GetMouseStatistics(out distance, out movesPerSecond);

            ResDebug.wPrintf(RD.User, RD.MouseStats, "MouseStatistics dist=" + distance + " mps=" + movesPerSecond
                + " dist*mps=" + (distance * movesPerSecond) + "\n");

            bool isFast = false;
            if (distance * movesPerSecond > 100)
            {
                ResDebug.wPrintf(RD.User, RD.MouseStats, "Mouse is fast! \n");
                isFast = true;
            }

            return isFast;
        }

        private bool CheckOverRolling(MouseEventArgs e)
        {
            // Hit-tests a 1 by 1 rectangle at the mouse position in timelineGrid and stops at the
            // first visual inside a clip control.
            Point mousePos = Mouse.GetPosition(timelineGrid);
            BasicClipControl clip = null;

            RectangleGeometry hitArea = new RectangleGeometry(new Rect(mousePos.X, mousePos.Y, 1, 1));

            VisualTreeHelper.HitTest(timelineGrid,
                new HitTestFilterCallback(o =>
                {
                    // Hidden clip controls are skipped together with their children, so they
                    // cannot claim the hit.
                    if (o is BasicClipControl && (o as UIElement).Visibility == Visibility.Hidden)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    return HitTestFilterBehavior.Continue;
                }),
                new HitTestResultCallback(result =>
                {
                    if (result == null || result.VisualHit == null)
                        return HitTestResultBehavior.Continue;

                    clip = VisualTree.FindParent<BasicClipControl>(result.VisualHit);
                    if (clip != null)
                        return HitTestResultBehavior.Stop;

                    return HitTestResultBehavior.Continue;
                }),
                new GeometryHitTestParameters(hitArea));

            if (clip != null)
            {
                uint rollingClipIndex = 0;
                int rollingType = 0;
                // The clip control decides whether the pointer is on its rolling area; the index
                // and type it fills are discarded here. Preview mouse-move uses the result to make
                // the scrubber transparent to hits.
                return clip.IsMouseOverRollingArea(e, ref rollingClipIndex, ref rollingType);
            }

            return false;
        }

        #endregion

        #region Get time from event or X position

        private double GetMouseTime(MouseEventArgs e)
        {
            // Null event args read the live mouse position.
            double x = GetMousePoint(e,this).X;
            return GetTimeFromX(x);
        }

        public override double GetTimeFromX(double x)
        {
            // x is relative to this control, so the header column width is removed first.
            double trackX = x - trackHeaderTree.ActualWidth;

            double trackTreeWidth = trackTree.ActualWidth;

            if (trackTreeWidth > 0)
            {
                // Example: header 200, track width 1000, 60 visible from 30: x = 700 gives 30 +
                // 500 × 60 / 1000 = 60. Before the track tree has a width the result is 0, not the
                // visible start.
                return VisibleStartTime + trackX * VisibleTimespan / trackTreeWidth;
            }

            return 0;
        }

        public override double GetXFromTime(double time)
        {
            // Inverse of GetTimeFromX. With no visible span, every time maps to the left edge of
            // the track area.
            if (VisibleTimespan > 0)
                return (time - VisibleStartTime) / VisibleTimespan * trackTree.ActualWidth + trackHeaderTree.ActualWidth;
            else
                return trackHeaderTree.ActualWidth;
        }

        private double GetWidthFromTime(double time)
        {
            // Pixel length of a duration; example: 6 in a 60 view over 1000 pixels is 100 pixels.
            // It is 0 when no span is visible.
            if (VisibleTimespan > 0)
                return time / VisibleTimespan * trackTree.ActualWidth;
            else
                return 0;
        }

        public double GetTimeFromWidth(double w)
        {
            double trackTreeWidth = trackTree.ActualWidth;

            if (trackTreeWidth > 0)
            {
                // Inverse of GetWidthFromTime; it is 0 until the track tree has a width.
                return w * VisibleTimespan / trackTreeWidth;
            }

            return 0;
        }

        private Point GetMousePoint(MouseEventArgs e, FrameworkElement visual)
        {
            // Null event args fall back to the live mouse position, which lets timer, scroll,
            // wheel and drag code reuse the mouse-based helpers.
            if (e == null)
                return MouseUtil.GetPosition(visual);

            return e.GetPosition(visual);
        }

        #endregion

        #region Determine EditState from mouse

        private DependencyObject GetTrackControlUnderMouse(MouseEventArgs e, Type type)
        {
            Point p = GetMousePoint(e, trackTree);
            // Hit-tests the track tree at the mouse point and walks up to the nearest ancestor
            // assignable to the requested type; null when nothing is hit.
            HitTestResult result = VisualTreeHelper.HitTest(trackTree, p);
            if (result == null)
                return null;

            return VisualTree.FindAssignableParent(result.VisualHit, type);
        }

        private bool GetTrackIndexUnderMouse(MouseEventArgs e, out uint trackIndex)
        {
            // trackIndex is 0 whenever false is returned.
            trackIndex = 0;

            if (Sequence == null)
                return false;

            BasicTrackControl trackControl = (BasicTrackControl)GetTrackControlUnderMouse(e, typeof(BasicTrackControl));
            if (trackControl != null)
            {
                // Indexes not below the sequence's track count are rejected, since a control can
                // outlive its track during a refresh.
                if (trackControl.TrackStructure.TrackIndex >= Sequence.GetTrackCount())
                    return false;

                trackIndex = trackControl.TrackStructure.TrackIndex;
                return true;
            }

            // Without a track control under the pointer, a TrimArrowsControl also identifies the
            // track.
            Point p = GetMousePoint(e, trackTree);
            HitTestResult result = VisualTreeHelper.HitTest(trackTree, p);
            if (result == null)
                return false;

            TrimArrowsControl trimArrows = VisualTree.FindAssignableParent<TrimArrowsControl>(result.VisualHit);
            if (trimArrows != null)
            {
                if (trimArrows.TrackStructure.TrackIndex >= Sequence.GetTrackCount())
                    return false;

                trackIndex = trimArrows.TrackStructure.TrackIndex;
                return true;
            }

            return false;
        }

        private bool GetClipIndexUnderMouse(MouseEventArgs e, out uint clipIndex, uint trackIndex)
        {
            uint trackStart;
            uint trackEnd;

            double time = GetMouseTime(e);

            if (Sequence == null)
            {
                clipIndex = 0;
                return false;
            }

            // Asks the sequence for the clip range at a single time on the track. The range start
            // is returned as clipIndex. It is a clip under the mouse only when the range is not
            // empty; otherwise it is the index of the first clip after the gap (0 before the first
            // clip, the clip count after the last), which the gap logic relies on.
            Sequence.GetRange(trackIndex, (MTime)time, (MTime)time, out trackStart, out trackEnd);

            clipIndex = trackStart;

            return trackEnd - trackStart != 0;
        }

        private EditStates GetEditStateUnderMouse(MouseEventArgs e)
        {
            // Without a sequence nothing is editable.
            if (Sequence == null)
            {
                return EditStates.off;
            }

            // Outside the track area the result is always selectionRect.
            if (IsMouseInTrackArea(e))
            {
                // track index under mouse
                UInt32 trackIndex;

                if (GetTrackIndexUnderMouse(e, out trackIndex))
                {
                    // A protected track allows only selection.
                    if (Sequence.IsTrackProtected(trackIndex))
                        return EditStates.selectionRect;

                }
                else
                {
                    // Inside the track area but not over a track, the result is off.
                    return EditStates.off;
                }

                // determine EditState based on a), b), and c)
                IBasicClipInternalAreaInfo clipArea = e.OriginalSource as DependencyObject != null ? VisualTree.FindAssignableParent(e.OriginalSource as DependencyObject, typeof(IBasicClipInternalAreaInfo)) as IBasicClipInternalAreaInfo : null;

                // Checks run in fixed priority and the first match wins: rolling tool, stretch
                // tool, fade adjust region, transition handles, Ctrl over a mask-track gap, move
                // region, and last the left or right edge. The rolling check also stores the clip
                // index and type for the later CLIP_ROLLING action.
                if (MyModel.TimelineEditTool == TimelineEditTools.RollTool &&
                    MyModel.IsTrimMode == false &&
                    clipArea != null &&
                    clipArea.IsMouseOverRollingArea(e, ref _rollingClipIndex, ref _rollingType))
                {
                    return EditStates.clipWaitForRolling;
                }

                // The stretch check likewise stores the clip index and stretch type for
                // CLIP_STRETCH.
                if (MyModel.TimelineEditTool == TimelineEditTools.Stretch &&
                    MyModel.IsTrimMode == false &&
                    clipArea != null &&
                    clipArea.IsMouseOverStretchLine(e, ref _stretchClipIndex, ref _stretchType))
                {
                    return EditStates.clipWaitForStretch;
                }

                // Outside trim mode, the fade adjust region of a non-mask clip comes before
                // everything below. The side comes from IsMousePointingToLeftOrRight and defaults
                // to left.
                if (MyModel.IsTrimMode == false &&
                    clipArea != null &&
                    clipArea.IsMaskClip == false &&
                    clipArea.IsMouseInAdjustFadeRegion(e) == true)
                {

                    Boolean isFadePointingToRight;
                    Boolean isFadeMask;
                    Boolean isFadeOverClip;

                    if (IsMousePointingToLeftOrRight(e,
                                                        out isFadePointingToRight,
                                                        out isFadeMask,
                                                        out isFadeOverClip) && isFadePointingToRight)
                        return EditStates.clipAdjustFadeAreaRight;
                    else
                        return EditStates.clipAdjustFadeAreaLeft;
                }

                // Mouse over transition handles?
                // For trim in/out split a clip, we cover the left or right edge,
                // only the desired operation is on, either left-right overlap, or transition
                if (clipArea != null)
                {
                    // A transition edge handle is handled before the transition body, so edge
                    // drags adjust and body drags move.
                    if (clipArea.IsOverLeftTransitionDragArea ||
                        clipArea.IsOverRightTransitionDragArea)
                    {
                        return EditStates.transitionWaitDragEdge;
                    }
                }

                if (clipArea != null && clipArea.IsOverLeftTransition)
                {
                    return EditStates.leftTransitionWaitMove;
                }

                if (clipArea != null && clipArea.IsOverRightTransition)
                {
                    return EditStates.rightTransitionWaitMove;
                }

                // With Ctrl held over a mask-track gap, an empty mask track starts mask creation;
                // a mask track with clips only allows selection.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl)
                    )
                {
                    if (IsMouseOverEffectTrackGap(e))
                    {
                        ITrack track = Sequence.GetTrack(trackIndex);
                        if (track.GetClipCount() == 0)
                            return EditStates.createMaskWaitMove;
                        else
                            return EditStates.selectionRect;
                    }
                }

                double distanceMaxPixels = ADJUST_DISTANCEPIXELS_MAX;
                double distanceMinPixels = ADJUST_DISTANCEPIXELS_MIN;

                // Trim mode widens the edge zones to between 20 and 200 pixels instead of between
                // 2 and 15.
                if (MyModel.IsTrimMode)
                {
                    distanceMaxPixels = ADJUST_TRIMMODE_DISTANCEPIXELS_MAX;
                    distanceMinPixels = ADJUST_TRIMMODE_DISTANCEPIXELS_MIN;
                }

                // a): if over clip, or in gap bounded by clips move
                bool isInGap;
                int nearClipIndex;

                // The gap limit stays at its normal value even in trim mode.
                if (IsMouseInMoveRegion(e, out isInGap, out nearClipIndex,
                    distanceMinPixels,
                    distanceMaxPixels,
                    ADJUST_DISTANCEPIXELSGAP_MAX))
                {
                    // In static trim mode, the middle of a clip does not start a move, and control
                    // falls through to the edge tests. A gap still gives selectionClearArea.
                    if (!MyModel.IsStaticTrimMode || isInGap)
                    {
                        if (!isInGap)
                            return EditStates.clipMoveArea;
                        else
                            return EditStates.selectionClearArea;
                    }
                }

                // b): if over clip edge, adjust clip edge & handle track of input
                Boolean isPointingToRight;
                Boolean isMask;
                Boolean isOverClip;

                if (IsMousePointingToLeftOrRight(e,
                                                    out isPointingToRight,
                                                    out isMask,
                                                    out isOverClip))
                {
                    // Trim-point proximity and the hovered track are recorded before the state is
                    // returned, because OnEditStateChanged reads them to choose the tooltip.
                    _editStateMachine.IsMouseInTrimRegion = IsMousePointingToTrimPoint(e, isPointingToRight);
                    _editStateMachine.MouseMoveToTrackIndex = trackIndex;

                    EditStates defaultState = EditStates.selectionRect;

                    if (isPointingToRight)
                    {
                        Boolean fadeArea;

                        if (IsMousePointingToRightTrimTrans(e, out fadeArea))
                        {
                            // A transition-side press becomes a fade adjust when the trim test
                            // reports a fade, and a transition-edge adjust otherwise.
                            return fadeArea ? EditStates.clipAdjustFadeAreaRight : EditStates.clipAdjustAreaRightTrans;

                        }
                        else if (isMask && !isOverClip)
                        {
                            // On a mask track in a gap, edges are not adjustable, so selection is
                            // used.
                            return defaultState;
                        }
                        else
                        {
                            return EditStates.clipAdjustAreaRight;
                        }
                    }
                    else
                    {
                        Boolean fadeArea;

                        if (IsMousePointingToLeftTrimTrans(e, out fadeArea))
                        {
                            return fadeArea ? EditStates.clipAdjustFadeAreaLeft : EditStates.clipAdjustAreaLeftTrans;
                        }
                        else if (isMask && !isOverClip)
                        {
                            return defaultState;
                        }
                        else
                        {
                            return EditStates.clipAdjustAreaLeft;
                        }
                    }
                }

                // A track point that fits none of the regions yields off.
                return EditStates.off;
            }

            return EditStates.selectionRect;

        }

        private void UpdateEditStateIfNotMoving(MouseEventArgs e)
        {
            // Hover re-detection is suppressed while waiting or moving, so a drag keeps its state
            // even when the pointer crosses other regions.
            if (!_editStateMachine.IsStateWaitingOrMoving)
            {
                _editStateMachine.EditState = GetEditStateUnderMouse(e);
            }
        }
        #endregion

        #region Transition during the move sequence

        private void DoCreateMask(MouseEventArgs e, EditActionType editActionType)
        {
            uint trackIndex = _editStateMachine.MouseDownTrackIndex;

            double time = GetMouseTime(e);

            // Simulate only stores the span from mouse-down to the mouse time on the track's view
            // structure for preview. The end may lie before the start when dragging left.
            if (editActionType == EditActionType.Simulate)
            {
                TrackStructure[(int)trackIndex].MaskCreateStartTime = (MTime)_editStateMachine.MouseDownTime;
                TrackStructure[(int)trackIndex].MaskCreateEndTime = (MTime)time;
            }
            else
            {
                // Any other action type clears the preview and sends CLIP_MASK_INSERT with the
                // same span.
                TrackStructure[(int)trackIndex].MaskCreateStartTime = MTime.Unassigned;
                TrackStructure[(int)trackIndex].MaskCreateEndTime = MTime.Unassigned;

                EditActionParameterMaskClipInsert param = new EditActionParameterMaskClipInsert(
                    trackIndex,
                    _editStateMachine.MouseDownTime,
                    time);

                SequenceModel.DoEditAction(EditActions.CLIP_MASK_INSERT, editActionType, param);
            }

        }

        private void DoClipStretch(MouseEventArgs e, EditActionType editActionType)
        {
            // Sends the time moved since mouse-down, with the clip and stretch type found during
            // hover detection, on the mouse-down track.
            double deltaTime = GetMouseTime(e) - _editStateMachine.MouseDownTime;

            EditActionParameterRolling param = new EditActionParameterRolling(
                _editStateMachine.MouseDownTrackIndex,
                _stretchClipIndex,
                _stretchType,
                deltaTime);

            SequenceModel.DoEditAction(EditActions.CLIP_STRETCH, editActionType, param);
        }


        private void DoClipRolling(MouseEventArgs e, EditActionType editActionType)
        {
            // Sends the time moved since mouse-down, with the clip and rolling type found during
            // hover detection, on the mouse-down track.
            double deltaTime = GetMouseTime(e) - _editStateMachine.MouseDownTime;

            EditActionParameterRolling param = new EditActionParameterRolling(
                _editStateMachine.MouseDownTrackIndex,
                _rollingClipIndex,
                _rollingType,
                deltaTime);

            SequenceModel.DoEditAction(EditActions.CLIP_ROLLING, editActionType, param);
        }

        private void DoClipTrim(MouseEventArgs e, EditActionType editActionType, Boolean? fadeArea, Boolean isAdjustTran = false)
        {
            double deltaTime = GetMouseTime(e) - _editStateMachine.MouseDownTime;

            double? mouseDownTime = null;
            uint? mouseDownTrackIndex = null;
            // The mouse-down time and track are passed only when fadeArea has a value; otherwise
            // both stay null in the parameter.
            if (fadeArea.HasValue)
            {
                mouseDownTime = _editStateMachine.MouseDownTime;
                mouseDownTrackIndex = _editStateMachine.MouseDownTrackIndex;
            }

            // DoAutoScroll runs first. While it scrolls, Simulate calls are skipped because
            // OnStartTimeChanged re-simulates on each scroll step, but DoIt always goes through.
            DoAutoScroll();
           
            if (!IsAutoScrolling || editActionType != EditActionType.Simulate)
            {
                if (isAdjustTran == true)
                {


                    // The transition variant adds two flags to the parameter: false, then the
                    // transition flag.
                    EditActionParameterTrim param = new EditActionParameterTrim(
                   deltaTime, fadeArea, mouseDownTime, mouseDownTrackIndex, false, isAdjustTran);

                    SequenceModel.DoEditAction(EditActions.CLIP_TRIM, editActionType, param);
                }
                else
                {
                    EditActionParameterTrim param = new EditActionParameterTrim(
                        deltaTime, fadeArea, mouseDownTime, mouseDownTrackIndex);

                    SequenceModel.DoEditAction(EditActions.CLIP_TRIM, editActionType, param);
                }
            }
        }

    

        private DispatcherTimer _moveTimer;
        
        private void MoveTimerTick( object sender, EventArgs e) {
            // Sends one Simulate move from the stored positions after a fast move was sent with
            // noMove, then stops, so the preview catches up 50 ms after the timer was started.
            EditActionParameterClipMove param = new EditActionParameterClipMove(
                _editStateMachine.MouseDownTrackIndex,
                _editStateMachine.MouseToTrackIndex,
                _editStateMachine.MouseDownTime,
                _editStateMachine.MouseToTime,
                false);

                SequenceModel.DoEditAction(EditActions.CLIP_MOVE, EditActionType.Simulate, param);

            _moveTimer.Stop();

            }

        /// <returns>True if the move was started</returns>
        private bool DoClipMove(MouseEventArgs e, EditActionType editActionType, Boolean noMove, Boolean init)
        {
            UInt32 trackIndex = 0;

            // Whether the pointer is over a track at all.
            Boolean inMotion = GetTrackIndexUnderMouse(e, out trackIndex);      // indicates we are in motion

            // Returns false only on the initial call with the pointer off every track, so the move
            // does not start. Later calls off a track keep the last destination track.
            if (inMotion || !init)
            {
                if (inMotion)
                    _editStateMachine.MouseToTrackIndex = trackIndex;

                // After a view change, mouseDownTime is adjusted here.
                if (_viewHasChanged)
                {
                    // After a view change, the mouse-down time is shifted by how far the mouse
                    // time moved since the last call, so the clip keeps its offset from the
                    // pointer. Example: MouseToTime was 12, the view changed so the same pointer
                    // reads 14, and MouseDownTime grows by 2.
                    double deltaTime = GetMouseTime(e) - _editStateMachine.MouseToTime;
                    _editStateMachine.MouseDownTime = _editStateMachine.MouseDownTime + deltaTime;
                    _viewHasChanged = false;
                }

                _editStateMachine.MouseToTime = GetMouseTime(e);

                DoAutoScroll();

                // While auto scrolling, Simulate is left to OnStartTimeChanged; DoIt always
                // commits.
                if (!IsAutoScrolling || editActionType != EditActionType.Simulate)
                {
                    EditActionParameterClipMove param = new EditActionParameterClipMove(
                        _editStateMachine.MouseDownTrackIndex,
                        _editStateMachine.MouseToTrackIndex,
                        _editStateMachine.MouseDownTime,
                        _editStateMachine.MouseToTime,
                        noMove);

                    SequenceModel.DoEditAction(EditActions.CLIP_MOVE, editActionType, param);

                    // A fast move is sent with noMove, and the timer queues a full Simulate 50 ms
                    // later; any normal send stops a pending timer.
                    if (noMove && editActionType == EditActionType.Simulate)
                    { 
                        _moveTimer.Start();
                    }
                    else
                    {
                        _moveTimer.Stop();
                    }

                }
                return true;
            }
            return false;
        }

        private void DoClipAdjust(MouseEventArgs e, EditActionType editActionType, Boolean both)
        {
            DoAutoScroll();

            // While auto scrolling, Simulate is left to OnStartTimeChanged, which sends the same
            // adjust action on each scroll step.
            if (!IsAutoScrolling || editActionType != EditActionType.Simulate)
            {
                _editStateMachine.MouseToTime = GetMouseTime(e);

                // The delta is measured from mouse-down; the both flag selects the two-sided
                // adjustment.
                EditActionParameterClipAdjust param = new EditActionParameterClipAdjust(
                    _editStateMachine.MouseToTime - _editStateMachine.MouseDownTime,
                    _editStateMachine.MouseDownTime,
                    _editStateMachine.MouseDownTrackIndex,
                    both);

                SequenceModel.DoEditAction(EditActions.CLIP_GAIN_ADJUST, editActionType, param);
            }
        }

        private void DoClipAdjustFade(MouseEventArgs e, EditActionType editActionType)
        {
            DoAutoScroll();

            // Same flow as DoClipAdjust, but it sends CLIP_FADE_ADJUST with the two-sided flag
            // always false.
            if (!IsAutoScrolling || editActionType != EditActionType.Simulate)
            {
                _editStateMachine.MouseToTime = GetMouseTime(e);
                    UInt32 fade;
                    UInt32 fadeEnd;

                    Sequence.GetRange(_editStateMachine.MouseDownTrackIndex,
                        (MTime)_editStateMachine.MouseDownTime,
                        (MTime)_editStateMachine.MouseDownTime,
                        out fade,
                        out fadeEnd);
        
                EditActionParameterClipAdjust param = new EditActionParameterClipAdjust(
                    _editStateMachine.MouseToTime - _editStateMachine.MouseDownTime,
                    _editStateMachine.MouseDownTime,
                    _editStateMachine.MouseDownTrackIndex,
                    false);

                SequenceModel.DoEditAction(EditActions.CLIP_FADE_ADJUST, editActionType, param);
            }
        }

        #endregion

        #region Mouse handling

        private void OnTimelineMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A second button pressed while the left button is held is swallowed, so it cannot
            // disturb a left-button drag.
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            // No timeline editing while the keyframe view is shown.
            if (SequenceModel == null || SequenceModel.IsShowViewkeyframes)
                return;

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::basicTimelineControl_MouseDown \n");

            // A double-click has already set openClipEditor; the pending mouse-up opens the
            // editor.
            if (_editStateMachine.EditState == EditStates.openClipEditor)
                return;

            // A fresh press starts with no pending view-change correction, and records its point,
            // time and track for every later step.
            _viewHasChanged = false;
            _editStateMachine.MouseDownPoint = GetMousePoint(e, this);
            _editStateMachine.MouseDownTime = GetTimeFromX(_editStateMachine.MouseDownPoint.X);

            UInt32 trackIndex;
            bool isOverTrack = GetTrackIndexUnderMouse(e, out trackIndex);
            _editStateMachine.MouseDownTrackIndex = trackIndex;

            // Presses on the header column are ignored, except Ctrl on an empty mask track, which
            // starts mask creation at time 0.
            if (_editStateMachine.MouseDownPoint.X < trackHeaderTree.ActualWidth)
            {
                // Ctrl + click on the header of an empty mask track starts creating a mask
                bool createMask = false;

                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    BraverenTreeView treeView = e.Source as BraverenTreeView;
                    if (treeView != null)
                    {
                        TrackHeaderModel header = treeView.SelectedItem as TrackHeaderModel;
                        if (header != null && header.IsMaskTrack)
                        {
                            // The track index is the header's position among the tree's items.
                            trackIndex = (UInt32)treeView.Items.IndexOf(header);
                            ITrack track = Sequence.GetTrack(trackIndex);
                            if (track.GetClipCount() == 0)
                            {
                                _editStateMachine.MouseDownTime = 0;
                                _editStateMachine.MouseDownTrackIndex = trackIndex;
                                _editStateMachine.EditState = EditStates.createMaskWaitMove;
                                createMask = true;
                            }
                        }
                    }
                }

                if (!createMask)
                    return;
            }
            else
            {
                // A left double-click over a clip marks openClipEditor unless the press is on an
                // edge adjust area; trim mode is switched off first. Every double-click ends here.
                if (e.ClickCount == 2)
                {
                    UInt32 clipIndex;
                    if (isOverTrack &&
                        e.ChangedButton == MouseButton.Left &&
                        GetClipIndexUnderMouse(e, out clipIndex, trackIndex) &&
                        _editStateMachine.EditState != EditStates.clipAdjustAreaLeft &&
                        _editStateMachine.EditState != EditStates.clipAdjustAreaLeftTrans &&
                        _editStateMachine.EditState != EditStates.clipAdjustAreaRight &&
                        _editStateMachine.EditState != EditStates.clipAdjustAreaRightTrans)
                    {
                        if (MyModel.IsTrimMode)
                        {
                            MyModel.ToggleTrimModeCommand.Execute(null);
                        }

                        _editStateMachine.EditState = EditStates.openClipEditor;
                    }

                    e.Handled = true;
                    return;
                }

                // The hover state is recomputed from this press instead of trusting the last mouse
                // move, and the clip's selection at the press is recorded.
                _editStateMachine.EditState = GetEditStateUnderMouse(e);
                _editStateMachine.Selected = IsClipSelectedUnderMouse(e);
            }

            switch (_editStateMachine.EditState)
            {
                case EditStates.clipAdjustAreaLeftTrans:
                case EditStates.clipAdjustAreaRightTrans:
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustAreaRight:
                    {
                        if (e.ChangedButton != MouseButton.Left)
                            return;

                        // In static trim mode, a press on an edge away from an existing trim point
                        // sets a new trim point at once, and _skipMouseUp keeps the release from
                        // setting another.
                        if (MyModel.IsStaticTrimMode && !IsMouseInTrimPointRegion(e))
                        {
                            bool fadeArea = IsMouseInFadeArea(e);
                            EditActionParameterSetTrimPoint param = new EditActionParameterSetTrimPoint(
                                _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTrackIndex,
                                fadeArea,
                                false);

                            SequenceModel.DoEditAction(EditActions.TRIM_POINT_SET, EditActionType.DoIt, param);
                            _skipMouseUp = true;
                        }

                        _editStateMachine.SwitchToNextState();
                        e.Handled = true;
                        return;
                    }
                case EditStates.clipAdjustFadeAreaLeft:
                case EditStates.clipAdjustFadeAreaRight:
                case EditStates.clipAdjustBothArea:
                    if (e.ChangedButton != MouseButton.Left)
                        return;

                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    return;
                // A move region accepts any button; a right-button release is then handled on
                // mouse-up as a selection.
                case EditStates.clipMoveArea:
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    return;
                case EditStates.clipWaitForRolling:
                case EditStates.clipWaitForStretch:
                    if (e.ChangedButton != MouseButton.Left)
                        return;

                    e.Handled = true;
                    _editStateMachine.SwitchToNextState();
                    return;
                case EditStates.transitionWaitMove:
                case EditStates.leftTransitionWaitMove:
                case EditStates.rightTransitionWaitMove:
                    if (e.ChangedButton != MouseButton.Left)
                    {
                        _editStateMachine.Reset();
                        return;
                    }

                    _editStateMachine.SwitchToNextState();
                    // Capture keeps moves and the release coming to this control even if the
                    // pointer leaves it.
                    CaptureMouse();
                    e.Handled = true;
                    return;
                case EditStates.selectionClearArea:
                case EditStates.selectionRect:
                    {
                        if (e.ChangedButton != MouseButton.Left)
                        {
                            _editStateMachine.Reset();
                            return;
                        }

                        // Top and bottom start at the press point, so a click without movement
                        // gives a zero-height rectangle, which DoSelectionRect turns into clearing
                        // the selection.
                        Point p = GetMousePoint(e, selectionRectControl);
                        SelectionRectTop = p.Y;
                        SelectionRectBottom = p.Y;
                        MyModel.SelectionRectStartTime = _editStateMachine.MouseDownTime;
                        MyModel.SelectionRectEndTime = _editStateMachine.MouseDownTime;

                        _editStateMachine.SwitchToNextState();
                        CaptureMouse();
                        e.Handled = true;
                        return;
                    }
                // The remaining states advance one step, for example createMaskWaitMove to
                // createMaskMoving and transitionWaitDragEdge to clipAdjustFadeing; states without
                // a next step stay as they are.
                default:
                    _editStateMachine.SwitchToNextState();
                    e.Handled = true;
                    return;
            }
        }

        private void OnTimelinePreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Nothing changes while the scrubber itself is being dragged.
            if (scrubber.IsDragging)
                return;

            MyModel.IsInsertMode = false;

            // Over a rolling area the scrubber and its grid stop taking hits, so the clip below
            // gets the mouse; otherwise they take hits again. Insert mode is left on every move.
            if (CheckOverRolling(e))
            {
                scrubber.IsHitTestVisible = false;
                scrubberGrid.IsHitTestVisible = false;
                return;
            }

            scrubber.IsHitTestVisible = true;
            scrubberGrid.IsHitTestVisible = true;
        }

        private void OnTimelineMouseMove(object sender, MouseEventArgs e)
        {
            // Any move ends the window in which a release would skip setting a trim point.
            if (_skipMouseUp)
            {
                _skipMouseUp = false;
            }

            // The first move after mouse-up placed a trim point is swallowed.
            if (_skipMouseMove)
            {
                _skipMouseMove = false;
                return;
            }

            if (Sequence == null)
                return;

            UInt32 trackIndex;
            // The result is ignored; off a track, trackIndex stays 0.
            GetTrackIndexUnderMouse(e, out trackIndex);
            ITrack track = Sequence.GetTrack(trackIndex);

            if (_editStateMachine.EditState == EditStates.openClipEditor)
                return;

            // Remembered before re-detection, so leaving the mask-wait state can clear its
            // preview.
            bool wasWaitingForMask = _editStateMachine.EditState == EditStates.createMaskWaitMove;

            UpdateEditStateIfNotMoving(e);

            // With the left button up this is hover handling. Drags whose release was not seen
            // here are finished below.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // Leaving createMaskWaitMove by hover clears the mask preview on every track.
                if (wasWaitingForMask &&
                    _editStateMachine.EditState != EditStates.createMaskWaitMove &&
                    TrackStructure != null)
                {
                    int count = TrackStructure.Count;
                    for (int i = 0; i < count; i++)
                    {
                        ITrackViewStructure trackStructure = TrackStructure[i];
                        if (trackStructure != null)
                        {
                            trackStructure.MaskCreateStartTime = MTime.Unassigned;
                            trackStructure.MaskCreateEndTime = MTime.Unassigned;
                        }
                    }
                }

                // A rolling, stretching, linked transition or mask drag still active without the
                // button is committed with DoIt as if it had been released.
                bool finished = false;

                if (_editStateMachine.EditState == EditStates.clipRolling)
                {
                    DoClipRolling(e, EditActionType.DoIt);
                    finished = true;
                }
                else if (_editStateMachine.EditState == EditStates.clipStretching)
                {
                    DoClipStretch(e, EditActionType.DoIt);
                    finished = true;
                }
                else if (_editStateMachine.EditState == EditStates.leftTransitionMoving)
                {
                    if (IsTransInLinked(track))
                    {
                        DoTransitionMove(EditActionType.DoIt);
                        finished = true;
                    }
                }
                else if (_editStateMachine.EditState == EditStates.createMaskMoving)
                {
                    DoCreateMask(e, EditActionType.DoIt);
                    finished = true;
                }
                else if (_editStateMachine.EditState == EditStates.rightTransitionMoving)
                {
                    if (IsTransOutLinked(track))
                    {
                        DoTransitionMove(EditActionType.DoIt);
                        finished = true;
                    }
                }
                else if (_editStateMachine.EditState == EditStates.createMaskWaitMove)
                {
                    // While waiting with Ctrl on an empty mask track, the preview start follows
                    // the mouse and the end stays unassigned.
                    double time = GetMouseTime(e);
                    TrackStructure[(int)trackIndex].MaskCreateStartTime = (MTime)time;
                    TrackStructure[(int)trackIndex].MaskCreateEndTime = MTime.Unassigned;
                }

                // A committed drag resets state, capture and auto scroll the same way mouse-up
                // does.
                if (finished)
                {
                    e.Handled = true;
                    _editStateMachine.EditState = GetEditStateUnderMouse(e);
                    ReleaseMouseCapture();
                    AutoScroll = 0;
                }

                return;
            }

            ResDebug.wPrintf(RD.User, RD.MouseMove, "BasicTimelineControl::basicTimelineControl_MouseMove \n");

            Point p = GetMousePoint(e, this);
            // Only horizontal movement beyond 5 pixels either side of the press counts.
            bool isMovedBeyondThreshold = p.X < _editStateMachine.MouseDownPoint.X - CLIPCOPY_MOVEPIXEL ||
                                          p.X > _editStateMachine.MouseDownPoint.X + CLIPCOPY_MOVEPIXEL;

            switch (_editStateMachine.EditState)
            {
                case EditStates.createMaskMoving:
                    DoCreateMask(e, EditActionType.Simulate);
                    e.Handled = true;
                    return;

                // A transition moves only when it is linked, and only once the pointer has passed
                // the dead zone; below it, the release selects the transition.
                case EditStates.leftTransitionMoving:
                    if (!IsTransInLinked(track))
                        return;

                    if (isMovedBeyondThreshold)
                    {
                        DoTransitionMove(EditActionType.Simulate);
                    }
                    e.Handled = true;
                    return;

                case EditStates.rightTransitionMoving:
                    if (!IsTransOutLinked(track))
                        return;

                    if (isMovedBeyondThreshold)
                    {
                        DoTransitionMove(EditActionType.Simulate);
                    }
                    e.Handled = true;
                    return;

                case EditStates.clipRolling:
                    DoClipRolling(e, EditActionType.Simulate);
                    e.Handled = true;
                    return;

                case EditStates.clipStretching:
                    DoClipStretch(e, EditActionType.Simulate);
                    e.Handled = true;
                    return;

                case EditStates.trimMovingRec:
                    DoClipTrim(e, EditActionType.Simulate, false, _adjustTransition);
                    e.Handled = true;
                    return;

                case EditStates.trimMovingFade:
                    DoClipTrim(e, EditActionType.Simulate, true, false);
                    e.Handled = true;
                    return;

                case EditStates.clipMoveWaitForMove:
                    {
                        UInt32 moveTrackIndex;
                        GetTrackIndexUnderMouse(e, out moveTrackIndex);

                        // with the control key, small moves within the same track do not start a move
                        if (MyModel.ControlMode &&
                            moveTrackIndex == _editStateMachine.MouseDownTrackIndex &&
                            !isMovedBeyondThreshold)
                            return;

                        // An unselected clip, or any clip under the slip or slide tool, is
                        // selected at the mouse-down point before the move starts.
                        if (!_editStateMachine.Selected ||
                            MyModel.TimelineEditTool == TimelineEditTools.Slip ||
                            MyModel.TimelineEditTool == TimelineEditTools.Slide)
                        {
                            UInt32 clipIndex;
                            if (GetClipIndexUnderMouse(e, out clipIndex, moveTrackIndex))
                            {
                                EditActionParameterSelect param = new EditActionParameterSelect(
                                    _editStateMachine.MouseDownTrackIndex,
                                    _editStateMachine.MouseDownTrackIndex,
                                    _editStateMachine.MouseDownTime,
                                    _editStateMachine.MouseDownTime,
                                    KeyboardSelectionType,
                                    true);

                                SequenceModel.DoEditAction(EditActions.CLIP_SELECT, EditActionType.DoIt, param);
                            }
                        }

                        // If the first move is off every track, the state stays waiting and
                        // nothing is captured.
                        if (!DoClipMove(e, EditActionType.Simulate, false, true))
                            return;

                        _editStateMachine.SwitchToNextState();
                        CaptureMouse();
                        e.Handled = true;
                        return;
                    }

                case EditStates.clipMoving:
                case EditStates.clipMovingCancel:
                    // Leaving the track area cancels a running move once and parks in
                    // clipMovingCancel. Returning to the area resumes as clipMoving with a new
                    // Simulate.
                    if (!IsMouseInTrackArea(e))
                    {
                        if (_editStateMachine.EditState == EditStates.clipMoving)
                        {
                            _moveTimer.Stop();
                            SequenceModel.DoEditAction(EditActions.CLIP_MOVE, EditActionType.Cancel);
                        }

                        _editStateMachine.EditState = EditStates.clipMovingCancel;
                        AutoScroll = 0;
                        e.Handled = true;
                        return;
                    }

                    _editStateMachine.EditState = EditStates.clipMoving;

                    // Fast mice send a noMove simulate and let the move timer catch up.
                    if (DoClipMove(e, EditActionType.Simulate, IsMouseFast(), false))
                    {
                        e.Handled = true;
                    }

                    // The floating thumbnail tracks the moved clip during the drag.
                    Refresh_PopupThumbnail();
                    return;

                case EditStates.clipAdjustAreaLeftTransWaitMove:
                case EditStates.clipAdjustAreaRightTransWaitMove:
                    // In trim mode, a transition-edge wait continues only when the press is in the
                    // upper half and the trim code is TrimIn or TrimOut. It then becomes a record
                    // trim flagged as a transition adjust; otherwise it starts a clip adjust.
                    if (MyModel.IsTrimMode)
                    {
                        bool isOverFade = IsPointOverUpperTrackHalf(e);

                        if (isOverFade)
                        {
                            TrimCode trimCode = Sequence.GetTrimCode(trackIndex);
                            if (trimCode == TrimCode.TrimIn || trimCode == TrimCode.TrimOut)
                            {
                                DoClipTrim(e, EditActionType.Simulate, false, true);
                                _adjustTransition = true;
                                _editStateMachine.EditState = EditStates.trimMovingRec;
                            }
                        }
                    }
                    else
                    {
                        DoClipAdjust(e, EditActionType.Simulate, _editStateMachine.EditState == EditStates.clipAdjustBothWaitForMove);
                        _editStateMachine.SwitchToNextState();
                    }

                    CaptureMouse();
                    e.Handled = true;
                    return;

                case EditStates.trimPointFade:
                case EditStates.clipAdjustWaitForMoveLeft:
                case EditStates.clipAdjustWaitForMoveRight:
                case EditStates.clipAdjustBothWaitForMove:
                    // In trim mode the upper half trims the fade, unless the trim code is TrimIn
                    // or TrimOut, which forces a record trim. The state becomes trimMovingFade or
                    // trimMovingRec to match.
                    if (MyModel.IsTrimMode)
                    {
                        bool isOverFade = IsPointOverUpperTrackHalf(e);

                        if (isOverFade)
                        {
                            TrimCode trimCode = Sequence.GetTrimCode(trackIndex);
                            if (trimCode == TrimCode.TrimIn || trimCode == TrimCode.TrimOut)
                            {
                                isOverFade = false;
                            }
                        }

                        DoClipTrim(e, EditActionType.Simulate, isOverFade, false);

                        if (isOverFade)
                            _editStateMachine.EditState = EditStates.trimMovingFade;
                        else
                            _editStateMachine.EditState = EditStates.trimMovingRec;
                    }
                    else
                    {
                        DoClipAdjust(e, EditActionType.Simulate, _editStateMachine.EditState == EditStates.clipAdjustBothWaitForMove);
                        _editStateMachine.SwitchToNextState();
                    }

                    CaptureMouse();
                    e.Handled = true;
                    return;

                case EditStates.clipAdjustAreaLeftTransMoving:
                case EditStates.clipAdjustAreaRightTransMoving:
                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                case EditStates.clipAdjustBothing:
                    DoClipAdjust(e, EditActionType.Simulate, _editStateMachine.EditState == EditStates.clipAdjustBothing);
                    e.Handled = true;
                    return;

                case EditStates.clipAdjustFadeWaitForMoveLeft:
                case EditStates.clipAdjustFadeWaitForMoveRight:
                    // The first fade move simulates and advances to clipAdjustFadeing.
                    DoClipAdjustFade(e, EditActionType.Simulate);
                    _editStateMachine.SwitchToNextState();
                    CaptureMouse();
                    e.Handled = true;
                    return;

                case EditStates.clipAdjustFadeing:
                    DoClipAdjustFade(e, EditActionType.Simulate);
                    return;

                case EditStates.selectionRectSelecting:
                    UpdateSelectionRect(e);
                    // DoAutoScroll sets the scroll speed near the edges; OnStartTimeChanged then
                    // keeps the rectangle following the scroll.
                    DoAutoScroll();
                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// True if the mouse is in the upper half of the track under the mouse, or over a fade area
        /// </summary>
        private bool IsPointOverUpperTrackHalf(MouseEventArgs e)
        {
            bool isOverFade = false;

            BasicTrackControl trackControl = (BasicTrackControl)GetTrackControlUnderMouse(e, typeof(BasicTrackControl));
            if (trackControl != null)
            {
                Point p = e.GetPosition(trackControl);
                // A point above half of the track control's Height counts as the upper half.
                isOverFade = p.Y < trackControl.Height / 2;
            }
            else
            {
                IsMouseOverFadeArea(e, out isOverFade);
            }

            return isOverFade;
        }

        /// <summary>
        /// Move a linked transition from the mouse down time to the current mouse time
        /// </summary>
        private void DoTransitionMove(EditActionType editActionType)
        {
            // The mouse time is read live, so this works without event args. Source and
            // destination track are both the mouse-down track; only the time moves.
            _editStateMachine.MouseToTime = GetMouseTime(null);

            EditActionParameterClipMove param = new EditActionParameterClipMove(
                _editStateMachine.MouseDownTrackIndex,
                _editStateMachine.MouseDownTrackIndex,
                _editStateMachine.MouseDownTime,
                _editStateMachine.MouseToTime,
                false);

            SequenceModel.DoEditAction(EditActions.MOVE_TRANSITION, editActionType, param);
        }

        private void OnTimelineMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A second button released while the left button is held is swallowed, matching
            // mouse-down.
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::basicTimelineControl_MouseUp \n");

            Point p = GetMousePoint(e, this);
            // The mouse-down track is used for every commit, not the track under the release.
            ITrack track = Sequence.GetTrack(_editStateMachine.MouseDownTrackIndex);

            bool isMovedBeyondThreshold = p.X < _editStateMachine.MouseDownPoint.X - CLIPCOPY_MOVEPIXEL ||
                                          p.X > _editStateMachine.MouseDownPoint.X + CLIPCOPY_MOVEPIXEL;

            switch (_editStateMachine.EditState)
            {
                case EditStates.openClipEditor:
                    {
                        UInt32 clipIndex;
                        // The editor opens only if the release is still over a clip on the
                        // mouse-down track; a protected track shows the lock message instead.
                        if (GetClipIndexUnderMouse(e, out clipIndex, _editStateMachine.MouseDownTrackIndex))
                        {
                            if (Sequence.IsTrackProtected(_editStateMachine.MouseDownTrackIndex))
                            {
                                SequenceModel.ShowTrackLockErrorMessage();
                            }
                            else
                            {
                                OpenClipEditor(track, clipIndex);
                            }
                        }

                        e.Handled = true;
                        break;
                    }

                case EditStates.createMaskMoving:
                    DoCreateMask(e, EditActionType.DoIt);
                    e.Handled = true;
                    break;

                case EditStates.clipRolling:
                    DoClipRolling(e, EditActionType.DoIt);
                    e.Handled = true;
                    break;

                case EditStates.clipStretching:
                    DoClipStretch(e, EditActionType.DoIt);
                    e.Handled = true;
                    break;

                case EditStates.trimMovingRec:
                    // The transition flag applies to the final trim as well and is cleared
                    // afterwards.
                    DoClipTrim(e, EditActionType.DoIt, false, _adjustTransition);
                    _adjustTransition = false;
                    e.Handled = true;
                    break;

                case EditStates.trimMovingFade:
                    DoClipTrim(e, EditActionType.DoIt, true, false);
                    e.Handled = true;
                    break;

                // A move already canceled outside the track area commits nothing.
                case EditStates.clipMovingCancel:
                    e.Handled = true;
                    break;

                case EditStates.clipMoving:
                    if (DoClipMove(e, EditActionType.DoIt, false, false))
                    {
                        e.Handled = true;
                    }
                    // The floating thumbnail is hidden once the move ends.
                    IsPopupGridVis = false;
                    break;

                case EditStates.clipAdjustAreaLeftTransMoving:
                case EditStates.clipAdjustAreaRightTransMoving:
                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                case EditStates.clipAdjustBothing:
                    DoClipAdjust(e, EditActionType.DoIt, _editStateMachine.EditState == EditStates.clipAdjustBothing);
                    e.Handled = true;
                    break;

                case EditStates.clipAdjustFadeing:
                    DoClipAdjustFade(e, EditActionType.DoIt);
                    e.Handled = true;
                    break;

                case EditStates.leftTransitionMoving:
                    // A release within the dead zone selects the transition; past it, a linked
                    // transition is moved.
                    if (isMovedBeyondThreshold)
                    {
                        if (IsTransInLinked(track))
                        {
                            DoTransitionMove(EditActionType.DoIt);
                        }
                    }
                    else
                    {
                        SelectTransitionUnderMouseDown(e);
                    }
                    e.Handled = true;
                    break;

                case EditStates.rightTransitionMoving:
                    if (isMovedBeyondThreshold)
                    {
                        if (IsTransOutLinked(track))
                        {
                            DoTransitionMove(EditActionType.DoIt);
                        }
                    }
                    else
                    {
                        SelectTransitionUnderMouseDown(e);
                    }
                    e.Handled = true;
                    break;

                case EditStates.selectionRectSelecting:
                    DoSelectionRect();
                    AutoScroll = 0;
                    // A right-button release stays unhandled, so the context menu can still open.
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        e.Handled = true;
                    }
                    break;

                case EditStates.clipAdjustAreaLeftTransWaitMove:
                case EditStates.clipAdjustAreaRightTransWaitMove:
                case EditStates.clipAdjustWaitForMoveLeft:
                case EditStates.clipAdjustWaitForMoveRight:
                    // A click on an edge without dragging sets a trim point at the press position
                    // in dynamic trim mode or trim mode, unless mouse-down already set one.
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        if (_skipMouseUp)
                        {
                            _skipMouseUp = false;
                        }
                        else
                        {
                            bool fadeArea = IsMouseInFadeArea(e);
                            if (MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode)
                            {
                                SetTrimPointAtMouseDown(fadeArea, false);
                                // The next mouse move is skipped so the state set by this release
                                // is kept.
                                _skipMouseMove = true;
                            }
                            e.Handled = true;
                        }
                    }
                    break;

                case EditStates.clipAdjustFadeWaitForMoveLeft:
                case EditStates.clipAdjustFadeWaitForMoveRight:
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        if (MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode)
                        {
                            // A fade edge click sets a fade trim point that covers both sides.
                            SetTrimPointAtMouseDown(true, true);
                        }
                        e.Handled = true;
                    }
                    break;

                case EditStates.clipAdjustBothWaitForMove:
                    if (e.ChangedButton != MouseButton.Right)
                    {
                        if (MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode)
                        {
                            SetTrimPointAtMouseDown(false, true);
                        }
                        e.Handled = true;
                    }
                    break;

                case EditStates.clipMoveWaitForMove:
                    // Releasing without a move selects the clip under the press. A right click on
                    // a clip that is already selected keeps the existing selection, and the last
                    // flag passes whether the left button was used.
                    if (e.ChangedButton != MouseButton.Right || !_editStateMachine.Selected)
                    {
                        UInt32 clipIndex;
                        if (GetClipIndexUnderMouse(e, out clipIndex, _editStateMachine.MouseDownTrackIndex))
                        {
                            EditActionParameterSelect param = new EditActionParameterSelect(
                                _editStateMachine.MouseDownTrackIndex,
                                _editStateMachine.MouseDownTrackIndex,
                                _editStateMachine.MouseDownTime,
                                _editStateMachine.MouseDownTime,
                                KeyboardSelectionType,
                                e.ChangedButton == MouseButton.Left);

                            SequenceModel.DoEditAction(EditActions.CLIP_SELECT, EditActionType.DoIt, param);
                        }

                        if (e.ChangedButton != MouseButton.Right)
                        {
                            e.Handled = true;
                        }
                    }
                    break;
            }

            // Every release ends by re-detecting the state under the pointer, so the next press
            // starts from hover.
            _editStateMachine.EditState = GetEditStateUnderMouse(e);
            ReleaseMouseCapture();
            AutoScroll = 0;
        }

        private void SetTrimPointAtMouseDown(bool fadeArea, bool both)
        {
            // The trim point goes at the press position and track, not at the release.
            EditActionParameterSetTrimPoint param = new EditActionParameterSetTrimPoint(
                _editStateMachine.MouseDownTime,
                _editStateMachine.MouseDownTrackIndex,
                fadeArea,
                both);

            SequenceModel.DoEditAction(EditActions.TRIM_POINT_SET, EditActionType.DoIt, param);
        }

        private void SelectTransitionUnderMouseDown(MouseButtonEventArgs e)
        {
            // Selects the transition at the mouse-down point through SELECT_TRANSITION, with the
            // same parameters as a clip click.
            EditActionParameterSelect param = new EditActionParameterSelect(
                _editStateMachine.MouseDownTrackIndex,
                _editStateMachine.MouseDownTrackIndex,
                _editStateMachine.MouseDownTime,
                _editStateMachine.MouseDownTime,
                KeyboardSelectionType,
                e.ChangedButton == MouseButton.Left);

            SequenceModel.DoEditAction(EditActions.SELECT_TRANSITION, EditActionType.DoIt, param);
        }

        /// <summary>
        /// Open the matching editor for a double clicked clip
        /// </summary>
        private void OpenClipEditor(ITrack track, UInt32 clipIndex)
        {
            IBaseClip clip = track.GetClip(clipIndex);

            // Multicam clips open only when the multicam editor feature is enabled.
            if (clip.ObjectType == ObjectType.MultiCamClip &&
                FeatureServiceHelper != null &&
                !FeatureServiceHelper.IsFeatureEnabled[PixieFeatureenum.MultiCamEditor.ToString()])
                return;

            IDbObject dbObject = SequenceHelper.GetClipDbObject(clip);
            string editorHint = null;

            IAssetTypeRegistry typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            // A montage template project gets its own editor hint.
            if (dbObject != null && dbObject.Record.AssetType == typeRegistry.GetTypeIdByName(ProjectFileTypes.ProjectMontageTemplateAssetName))
            {
                editorHint = "MontageTemplate";
            }

            IEffectSource effectSource = clip == null ? null : clip.As<IEffectSource>();

            ITransition selectedTransition = null;
            ITransition fadeIn = track.GetFadeIn(clipIndex);
            ITransition fadeOut = track.GetFadeOut(clipIndex);
            bool isClipSelected = track.IsSelected(clipIndex);

            if (fadeIn != null && fadeIn.IsSelect)
            {
                selectedTransition = fadeIn;
            }
            else if (fadeOut != null && fadeOut.IsSelect)
            {
                selectedTransition = fadeOut;
            }

            // A selected fade, or a clip that is not selected, switches the hint to Transition.
            if (selectedTransition != null || !isClipSelected)
            {
                editorHint = "Transition";
            }

            if (effectSource == null)
            {
                // Other clips open a media editor only when none is open for them, no fade is
                // selected and the clip is selected; SubTL is the default hint.
                if (!SequenceModel.IsOpenMediaEditor(_editStateMachine.MouseDownTrackIndex, clipIndex, null, editorHint) &&
                    selectedTransition == null &&
                    isClipSelected)
                {
                    SequenceModel.OpenEditor(_editStateMachine.MouseDownTrackIndex, clipIndex, null, editorHint == null ? "SubTL" : editorHint);
                }
            }
            else
            {
                // Effect sources raise the open-mask event instead of opening an editor here.
                RaiseEvent(new RoutedEventArgs(TimelineOpenMaskClipEvent, this));
            }
        }

        #endregion

        #region Track header drag and drop

        private void trackHeaderTree_CanDrop(object sender, DropEventArgs e)
        {
            // Only drops that come from the header tree itself are accepted; other drags show no
            // effect.
            if (!e.IsSelfDrop)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
            }
        }

        private void trackHeaderTree_Dropped(object sender, DropEventArgs e)
        {
            if (e.DropFlags == DropFlags.None)
                return;

            string dragHandleFormat = "DragHandleSelfBraverenTreeView";
            string selectionFormat = "BraverenTreeViewSelection";

            IDataObject data = e.DragEventArgs.Data;
            // Data without the tree's own drag handle format is not a header drag and is ignored.
            if (!data.GetDataPresent(dragHandleFormat))
                return;

            BraverenTreeView.BraverenTreeViewDragData dragData = (BraverenTreeView.BraverenTreeViewDragData)data.GetData(selectionFormat);
            if (dragData.Item == null || dragData.NodeItemsSource == null)
                return;

            ItemsControl parentNode = trackHeaderTree.GetParentNode(e.RelatedTarget as DependencyObject);
            int targetIndex = parentNode.ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);
            int sourceIndex = dragData.NodeItemsSource.IndexOf(dragData.Item);
            // Holding only Ctrl makes a copy of the track instead of a move.
            bool isCopy = Keyboard.Modifiers == ModifierKeys.Control;

            // For a move, the target is corrected because the source is removed first. Example:
            // moving index 1 before index 4 gives target 3, and moving 4 after 1 gives target 2. A
            // move onto its own position does nothing.
            if (!isCopy)
            {
                if (sourceIndex < targetIndex && e.DropFlags == DropFlags.InsertBefore)
                {
                    targetIndex--;
                }
                else if (targetIndex < sourceIndex && e.DropFlags == DropFlags.InsertAfter)
                {
                    targetIndex++;
                }

                if (targetIndex == sourceIndex)
                    return;
            }
            else if (e.DropFlags == DropFlags.InsertAfter)
            {
                // A copy shifts only for InsertAfter, since nothing is removed.
                targetIndex++;
            }

            EditActionParameterTrackMove param = new EditActionParameterTrackMove(sourceIndex, targetIndex, isCopy);
            SequenceModel.DoEditAction(EditActions.TRACK_MOVE, EditActionType.DoIt, param);
            e.DragEventArgs.Handled = true;
        }

        private void trackHeaderTree_BeginDrag(object sender, DraggingEventArgs e)
        {
            // The Copy effect is offered only when track duplication is enabled.
            if (_pixie.IsFeatureEnabled(PixieFeatureenum.TrackDuplicate))
            {
                e.AllowedEffects |= DragDropEffects.Copy;
            }
        }

        private void trackHeaderTree_CanDrag(object sender, CanDragEventArgs e)
        {
            // No header drag while a track name is being edited or in the multicam edit window.
            e.CanDrag = !_trackNameEditMode && !MyModel.IsMultiCamEditWindow;

            // Ctrl + drag on the header of an empty mask track creates a mask instead
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                BraverenTreeView treeView = sender as BraverenTreeView;
                if (treeView != null)
                {
                    TrackHeaderModel header = treeView.SelectedItem as TrackHeaderModel;
                    if (header != null && header.IsMaskTrack)
                    {
                        int index = treeView.Items.IndexOf(header);
                        ITrack track = Sequence.GetTrack((UInt32)index);
                        if (track.GetClipCount() == 0)
                        {
                            // Ctrl on an empty mask track creates a mask instead, so the header
                            // drag is refused.
                            e.CanDrag = false;
                        }
                    }
                }
            }

            e.Handled = true;
        }

        private bool IsDraggingAllowed(DragEventArgs e)
        {
            return false;
        }

        public bool TrackNameEditMode
        {
            get { return _trackNameEditMode; }
            set { _trackNameEditMode = value; }
        }

        /// <summary>
        /// The name box of a track header shows while its header is in name edit mode; while it
        /// shows, it has the keyboard and no header drag starts.
        /// </summary>
        private void TrackNameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TrackNameEditMode = (bool)e.NewValue;
            if (TrackNameEditMode)
            {
                TextBox box = (TextBox)sender;
                box.Focus();
                box.SelectAll();
            }
        }

        /// <summary>
        /// Enter renames the track through its header model; Enter and Escape leave edit mode.
        /// </summary>
        private void TrackNameBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox box = (TextBox)sender;
            TrackHeaderModel header = box.DataContext as TrackHeaderModel;
            if (header == null || (e.Key != Key.Enter && e.Key != Key.Escape))
                return;
            // The text is handed to the header's rename command only for Enter; Escape leaves edit
            // mode without renaming.
            if (e.Key == Key.Enter)
                header.EditTrackNameCommand.Execute(box.Text);
            header.IsTrackNameEditMode = false;
            e.Handled = true;
        }

        #endregion

        #region Media drag and drop

        /// <summary>
        /// Whether an insert preview is running; the property mirrors it to IsDragMode.
        /// </summary>
        private bool _isInDragSimulateMode;
        /// <summary>
        /// Set when a 3/4-point drag placed the mark in at the drop position; a cancel then clears
        /// the mark in and mark in/out mode again.
        /// </summary>
        private bool _setMarkInWhile34PointDrag;
        /// <summary>
        /// Track control under the current drag position; the insert helpers read the target track
        /// index from it.
        /// </summary>
        private BasicTrackControl trackDropTargetControl;
        /// <summary>
        /// Most recent drag-over args, replayed on the next rendered frame.
        /// </summary>
        private DragEventArgs _dragOverArgs;
        private bool _receiveDragOver;
        /// <summary>
        /// Whether the pointer is in the track area during the drag, as last reported by
        /// QueryContinueDrag.
        /// </summary>
        private bool _isInDragArea;
        /// <summary>
        /// Whether this control reacts to drag-over and listens to QueryContinueDrag.
        /// </summary>
        private bool _isListenToDragging;
        private bool _trackNameEditMode;
        private bool _showDragFeedback = true;
        /// <summary>
        /// The insert-type action currently being previewed; it is canceled when the drag leaves,
        /// and None when nothing is previewed.
        /// </summary>
        private EditActions _insertAction = EditActions.None;
        /// <summary>
        /// True until the first simulate of a 3/4-point drag has run.
        /// </summary>
        private bool _first34PointDragSimulate = true;
        /// <summary>
        /// -1 selects a normal track insert on replay; a value of 0 or more names a new track for
        /// DoDragInsertNewTrack.
        /// </summary>
        private int _dragOverInsertTrack = -1;

        private bool ShowDragFeedback
        {
            get { return _showDragFeedback; }
            set
            {
                // Turning feedback off installs an empty FrameworkElement as the drag manager's
                // feedback override, which hides the default drag visual while the timeline shows
                // its own preview. Turning it on removes the override.
                _showDragFeedback = value;

                if (_showDragFeedback)
                {
                    DragManager.DragFeedbackOverride = null;
                }
                else if (DragManager.DragFeedbackOverride == null)
                {
                    DragManager.DragFeedbackOverride = new FrameworkElement();
                }
            }
        }

        private void ResetDragManagerFeedback()
        {
            ShowDragFeedback = true;
        }

        private void DropFeedbackOn(DragEventArgs e)
        {
            // The Copy effect is shown only for browser drag data outside mask tracks; the drag
            // visual is hidden either way.
            if (MyModel.IsBrowserDragData(e.Data) && !IsMouseInMaskTrackArea())
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            ShowDragFeedback = false;
        }

        private void DropFeedbackOff(DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            ShowDragFeedback = true;
        }

        private void ResetDrag()
        {
            ShowDragFeedback = true;
            AutoScroll = 0;
        }

        private bool IsInDragSimulateMode
        {
            get { return _isInDragSimulateMode; }
            set
            {
                _isInDragSimulateMode = value;
                IsDragMode = value;
            }
        }

        private void DoDragInsertSimulate(DragEventArgs e)
        {
            // In the track area and off mask tracks, the insert preview is shown with the library
            // mark in/out hint. Leaving that area cancels a running preview once.
            DoAutoScroll();

            if (IsMouseInTrackArea(null) && !IsMouseInMaskTrackArea())
            {
                DropFeedbackOn(e);
                IsInDragSimulateMode = true;

                e.Data.SetData(DragDropFormats.InsertClipHint, "UseLibraryMarkInMarkOut");
                DoDragInsert(e, EditActionType.Simulate);
                e.Handled = true;
            }
            else if (IsInDragSimulateMode || IsMouseInMaskTrackArea())
            {
                DropFeedbackOff(e);
                DoDragInsertCancel();
                ResetDrag();
                IsInDragSimulateMode = false;
            }
        }

        private void DoDragInsertCancel()
        {
            // Resets the 3/4-point flags, undoes a mark in set by the drag, and cancels any
            // pending insert action; with nothing pending, no action is sent.
            _first34PointDragSimulate = true;

            if (_setMarkInWhile34PointDrag)
            {
                TimelineModel model = SequenceModel as TimelineModel;
                model.MarkIn = 0;
                model.IsMarkInOutMode = false;
                model.MarkInState = false;
            }

            _setMarkInWhile34PointDrag = false;

            if (_insertAction != EditActions.None)
            {
                SequenceModel.DoEditAction(_insertAction, EditActionType.Cancel);
                ResetDrag();
                _insertAction = EditActions.None;
            }
        }

        private void DoDragInsert(DragEventArgs e, EditActionType actionType)
        {
            // Takes focus first, then routes browser data dropped on a track control to the insert
            // helpers; Cancel goes to DoDragInsertCancel.
            Focus();

            if (actionType == EditActionType.Cancel)
            {
                DoDragInsertCancel();
                return;
            }

            trackDropTargetControl = VisualTree.FindAssignableParent<BasicTrackControl>(e.OriginalSource as DependencyObject);

            if (trackDropTargetControl != null && MyModel.IsBrowserDragData(e.Data))
            {
                DoDragInsertBrowserDragData(e, actionType);
            }
        }

        private void DoDragInsertFilterDragData(DragEventArgs e, EditActionType actionType, double time)
        {
            uint trackIndex = trackDropTargetControl.TrackStructure.TrackIndex;

            // Effects from the browser become EFFECT_ADD on the target track at the drop time.
            _insertAction = EditActions.EFFECT_ADD;

            EditActionParameterEffectAdd param = new EditActionParameterEffectAdd(trackIndex, time, e.Data, false, 0);
            SequenceModel.DoEditActionHandleErrors(_insertAction, actionType, param);
            e.Handled = true;
        }

        /// <summary>
        /// Relies on _insertAction already being MARK_CLIP_INSERT, set by the caller. The
        /// insert flags are cleared before committing.
        /// </summary>
        private void DoDragInsertDoIt(DragEventArgs e, EditActionType actionType, double time)
        {
            bool shiftMode = MyModel.ShiftMode;
            uint trackIndex = trackDropTargetControl.TrackStructure.TrackIndex;
            bool keyboardModeShift = SequenceModel.KeyboardModeShift;

            // The insert, scrub and mark refresh flags set during the preview are cleared before
            // the final insert, together with the 3/4-point state.
            _setMarkInWhile34PointDrag = false;
            _first34PointDragSimulate = true;

            MyModel.IsInsertMode = false;
            MyModel.IsInsertAllowed = false;
            MyModel.IsScrubbing = false;
            MyModel.SkipRefreshMarkInOut = false;

            EditActionParameterClipInsert param = new EditActionParameterClipInsert(
                trackIndex, e.Data, time, false, false, shiftMode, false, keyboardModeShift, true);

            SequenceModel.DoEditActionHandleErrors(_insertAction, actionType, param);
            e.Handled = true;
        }

        private void DoDragInsertTransitionDragData(DragEventArgs e, EditActionType actionType, double time)
        {
            bool shiftMode = MyModel.ShiftMode;
            uint trackIndex = trackDropTargetControl.TrackStructure.TrackIndex;
            bool magneticMode = MyModel.IsMagneticMode;
            bool keyboardModeShift = SequenceModel.KeyboardModeShift;

            // Transition data is inserted as CLIP_INSERT with the shift, magnetic and keyboard
            // shift flags.
            _insertAction = EditActions.CLIP_INSERT;

            EditActionParameterClipInsert param = new EditActionParameterClipInsert(
                trackIndex, e.Data, time, false, true, shiftMode, magneticMode, keyboardModeShift, false);

            SequenceModel.DoEditActionHandleErrors(_insertAction, actionType, param);
            e.Handled = true;
        }

        private void DoDragInsertBrowserDragData(DragEventArgs e, EditActionType actionType)
        {
            // The drop time is the live mouse time. Effects and transitions take their own paths;
            // other media is inserted normally, or in 3/4-point mode as MARK_CLIP_INSERT, which
            // commits only on DoIt and otherwise simulates by marking the main track.
            double time = GetMouseTime(null);

            ResDebug.wPrintf(RD.User, RD.BasicTimelineControl, "BasicTimelineControl::DoDragInsert Time:" + time + "\n");

            if (MyModel.IsFilterDragData(e.Data))
            {
                DoDragInsertFilterDragData(e, actionType, time);
                return;
            }

            if (MyModel.IsTransitionDragData(e.Data))
            {
                DoDragInsertTransitionDragData(e, actionType, time);
                return;
            }

            bool shiftMode = MyModel.ShiftMode;
            uint trackIndex = trackDropTargetControl.TrackStructure.TrackIndex;
            bool magneticMode = MyModel.IsMagneticMode;
            bool keyboardModeShift = SequenceModel.KeyboardModeShift;

            if (MyModel.IsThreeOrFourPointsMode)
            {
                // Mark refresh is held off while the drag sets the marks itself.
                MyModel.SkipRefreshMarkInOut = true;
                _insertAction = EditActions.MARK_CLIP_INSERT;

                // on the first simulate without mark in/out, the mark in follows the drop position
                if (actionType == EditActionType.Simulate &&
                    !MyModel.MarkInState &&
                    !MyModel.MarkOutState &&
                    _first34PointDragSimulate)
                {
                    _first34PointDragSimulate = false;
                    _setMarkInWhile34PointDrag = true;
                }

                // Once set by the first simulate, the mark in keeps following the drop position
                // for the rest of the drag.
                if (_setMarkInWhile34PointDrag)
                {
                    DoDragInsertSetMarkInWhileThreeFourPointDrag(e, actionType, time);
                }

                if (actionType == EditActionType.DoIt)
                {
                    DoDragInsertDoIt(e, actionType, time);
                }
                else if (actionType == EditActionType.Simulate)
                {
                    // During preview only the main track is marked; the actual insert waits for
                    // the drop.
                    SequenceModel.DoEditActionHandleErrors(EditActions.SET_MAIN_TRACK, EditActionType.Simulate, new EditActionParameterTrackIndex(trackIndex));
                }
            }
            else
            {
                _insertAction = EditActions.CLIP_INSERT;

                EditActionParameterClipInsert param = new EditActionParameterClipInsert(
                    trackIndex, e.Data, time, false, true, shiftMode, magneticMode, keyboardModeShift, false);

                SequenceModel.DoEditActionHandleErrors(_insertAction, actionType, param);
            }

            e.Handled = true;
        }

        private void DoDragInsertSetMarkInWhileThreeFourPointDrag(DragEventArgs e, EditActionType actionType, double time)
        {
            uint trackIndex = trackDropTargetControl.TrackStructure.TrackIndex;
            bool magneticMode = MyModel.IsMagneticMode;

            ITrack track = SequenceModel.Sequence.GetTrack(trackIndex);
            Point p = e.GetPosition(trackTreeGrid);

            // snap to the start of an empty track
            if (magneticMode && p.X < 10 && track.GetClipCount() == 0)
            {
                // With magnetic mode, a drop within 10 pixels of the left edge of an empty track
                // snaps to time 0.
                time = 0;
            }

            // Moves mark in to the drop time, switches on mark in/out and insert modes, and moves
            // the view there.
            MyModel.MarkIn = time;
            MyModel.MarkInState = true;
            MyModel.IsMarkInOutMode = true;
            MyModel.MoveView((MTime)time);
            MyModel.InsertScrubberTime = MyModel.MarkIn;
            MyModel.IsInsertMode = true;
            MyModel.IsInsertAllowed = true;

            e.Handled = true;
        }

        private void DoDragInsertNewTrack(DragEventArgs e, EditActionType actionType, uint trackIndex)
        {
            Focus();

            if (actionType == EditActionType.Cancel)
            {
                DoDragInsertCancel();
                return;
            }

            if (MyModel.IsBrowserDragData(e.Data))
            {
                // Variant for inserting onto a new track at the given index; it sends the action
                // through DoEditAction rather than the error-handling variant.
                IsInDragSimulateMode = true;

                double time = GetMouseTime(null);
                _insertAction = EditActions.CLIP_INSERT;

                EditActionParameterClipInsert param = new EditActionParameterClipInsert(trackIndex, e.Data, time, true, true, false);
                SequenceModel.DoEditAction(_insertAction, actionType, param);
                e.Handled = true;
            }
        }

        private bool ReceiveDragOver
        {
            get { return _receiveDragOver; }
            set
            {
                // The rendering handler is always removed first, so repeated true assignments
                // never subscribe twice; true then subscribes exactly once.
                _receiveDragOver = value;

                CompositionTarget.Rendering -= new EventHandler(OnCompositionTargetRendering);
                if (_receiveDragOver)
                {
                    CompositionTarget.Rendering += new EventHandler(OnCompositionTargetRendering);
                }
            }
        }

        private bool IsMouseInMaskTrackArea()
        {
            uint trackIndex;
            // Uses the track under the live mouse; off any track the index stays 0, and track 0's
            // header decides.
            GetTrackIndexUnderMouse(null, out trackIndex);
            return MyModel.TrackHeaderModels[(int)trackIndex].IsMaskTrack;
        }

        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // Runs once per rendered frame while a drag-over waits, so a burst of DragOver events
            // costs one simulate per frame. It unsubscribes itself after the replay and stops
            // listening when over a mask track.
            if (ReceiveDragOver)
            {
                if (_dragOverInsertTrack >= 0)
                {
                    DoDragInsertNewTrack(_dragOverArgs, EditActionType.Simulate, (uint)_dragOverInsertTrack);
                }
                else
                {
                    DoDragInsertSimulate(_dragOverArgs);
                }

                ReceiveDragOver = false;

                if (IsMouseInMaskTrackArea())
                {
                    IsListenToDragging = false;
                }
            }
        }

        private void TriggerDragOverDisplay(DragEventArgs e, int insertTrack)
        {
            _dragOverInsertTrack = insertTrack;
            _dragOverArgs = e;
            ReceiveDragOver = true;
        }

        private void OnBasicTimelineControlDragOver(object sender, DragEventArgs e)
        {
            // Drags this control is not listening to show no effect.
            if (!IsListenToDragging)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if (!IsMouseInTrackArea(null))
                return;

            // holding P toggles the magnetic mode while dragging
            if (Keyboard.IsKeyDown(Key.P))
            {
                // Holding P flips magnetic mode relative to the tool setting for this drag; the
                // args are then queued for the next frame.
                MyModel.IsMagneticMode = !MyModel.IsMagneticToolMode;
            }
            else
            {
                MyModel.IsMagneticMode = MyModel.IsMagneticToolMode;
            }

            TriggerDragOverDisplay(e, -1);
            e.Handled = true;
        }

        private bool IsInDragArea
        {
            get { return _isInDragArea; }
            set
            {
                // Leaving the track area during a drag cancels the insert preview and stops
                // listening; only a new DragEnter with browser data turns listening back on.
                if (_isInDragArea != value)
                {
                    _isInDragArea = value;

                    if (_isInDragArea)
                    {
                        ResetDragManagerFeedback();
                    }
                    else
                    {
                        MyModel.IsInsertMode = false;
                        DoDragInsertCancel();
                        IsListenToDragging = false;
                    }
                }
            }
        }

        private bool IsListenToDragging
        {
            get { return _isListenToDragging; }
            set
            {
                if (_isListenToDragging != value)
                {
                    // Unsubscribing first keeps a toggle from ever doubling the handler.
                    DragManager.QueryContinueDrag -= new QueryContinueDragEventHandler(OnQueryContinueDrag);

                    _isListenToDragging = value;

                    if (_isListenToDragging)
                    {
                        DragManager.QueryContinueDrag += new QueryContinueDragEventHandler(OnQueryContinueDrag);
                    }
                }
            }
        }

        private void OnBasicTimelineControlDragEnter(object sender, DragEventArgs e)
        {
            // Listening starts only for browser data; insert mode turns on when entering over the
            // track area.
            if (MyModel.IsBrowserDragData(e.Data))
            {
                IsListenToDragging = true;
            }

            if (IsMouseInTrackArea(null))
            {
                MyModel.IsInsertMode = true;
            }
        }

        private void OnQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Polled by the drag source during the drag. Escape counts as leaving the area, and
            // the modifier keys are copied into the model as the drag reports them.
            IsInDragArea = IsMouseInTrackArea(null) && !e.EscapePressed;

            MyModel.KeyboardModeAlt = (e.KeyStates & DragDropKeyStates.AltKey) != 0;
            MyModel.KeyboardModeControl = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            MyModel.KeyboardModeShift = (e.KeyStates & DragDropKeyStates.ShiftKey) != 0;
        }

        private void OnBasicTimelineControlDrop(object sender, DragEventArgs e)
        {
            // The frame replay and listening stop before the commit, so no late simulate follows
            // the DoIt insert.
            IsListenToDragging = false;
            ReceiveDragOver = false;

            DoDragInsert(e, EditActionType.DoIt);
            e.Handled = true;

            // The backing field is cleared directly, which skips the cancel logic in the
            // IsInDragArea setter.
            _isInDragArea = false;
            AutoScroll = 0;
        }

        #endregion

        #region Drag mode and cursor mode

        /// <summary>
        /// Read-only to outside code; only this class can set it through the key.
        /// </summary>
        private static readonly DependencyPropertyKey IsDragModePropertyKey = DependencyProperty.RegisterReadOnly(
            "IsDragMode", typeof(bool), typeof(BasicTimelineControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IsDragModeProperty = IsDragModePropertyKey.DependencyProperty;

        public bool IsDragMode
        {
            get { return (bool)GetValue(IsDragModeProperty); }
            private set { SetValue(IsDragModePropertyKey, value); }
        }

        private static readonly DependencyPropertyKey CursorModePropertyKey = DependencyProperty.RegisterReadOnly(
            "CursorMode", typeof(CursorModes), typeof(BasicTimelineControl), new PropertyMetadata(CursorModes.None));

        public static readonly DependencyProperty CursorModeProperty = CursorModePropertyKey.DependencyProperty;

        public CursorModes CursorMode
        {
            get { return (CursorModes)GetValue(CursorModeProperty); }
            private set { SetValue(CursorModePropertyKey, value); }
        }

        private void OnEditStateChanged()
        {
            // Runs on every state change and after each model refresh. It updates the cursor,
            // shows the selection rectangle only in selectionRectSelecting, and turns drag mode on
            // for clipMoving.
            UpdateCursorMode();

            if (MyModel != null)
            {
                MyModel.SelectionRectVisible = _editStateMachine.EditState == EditStates.selectionRectSelecting;
            }

            IsDragMode = _editStateMachine.EditState == EditStates.clipMoving;

            // Only edge-adjust states get a track tooltip; any other state clears it.
            switch (_editStateMachine.EditState)
            {
                case EditStates.clipAdjustAreaLeftTrans:
                case EditStates.clipAdjustAreaLeftTransWaitMove:
                case EditStates.clipAdjustAreaRightTrans:
                case EditStates.clipAdjustAreaRightTransWaitMove:
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustAreaRight:
                case EditStates.clipAdjustWaitForMoveLeft:
                case EditStates.clipAdjustWaitForMoveRight:
                case EditStates.clipAdjustBothArea:
                    break;
                default:
                    MyModel.ToolTipTrackInfo = null;
                    return;
            }

            // In trim mode the tooltip says whether the pointer is over a trim point on a track
            // with a trim selection, elsewhere on such a track, or on a track without one.
            if (MyModel.IsTrimMode)
            {
                ITrack track = Sequence.GetTrack(_editStateMachine.MouseMoveToTrackIndex);
                if (track == null)
                    return;

                uint selectionStart;
                uint selectionEnd;
                TrimType selectionType;
                TrimType selectionEndType;

                if (track.Trim_GetSelection(out selectionStart, out selectionType, out selectionEnd, out selectionEndType))
                {
                    bool isOverLeftPoint = (_editStateMachine.EditState == EditStates.clipAdjustAreaLeft ||
                                            _editStateMachine.EditState == EditStates.clipAdjustAreaLeftTrans) &&
                                           _editStateMachine.IsMouseInTrimRegion;
                    bool isOverRightPoint = (_editStateMachine.EditState == EditStates.clipAdjustAreaRight ||
                                             _editStateMachine.EditState == EditStates.clipAdjustAreaRightTrans) &&
                                            _editStateMachine.IsMouseInTrimRegion;

                    if (isOverLeftPoint || isOverRightPoint)
                    {
                        MyModel.ToolTipTrackInfo = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeOverPoint");
                    }
                    else
                    {
                        MyModel.ToolTipTrackInfo = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeCurrentTrack");
                    }
                }
                else
                {
                    MyModel.ToolTipTrackInfo = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeOtherTrack");
                }

                return;
            }

            // Outside trim mode, the tooltip depends on the dynamic trim setting; nothing changes
            // if the settings service is absent.
            IProjectSettingsInspectorControlPanelModel projectSettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            if (projectSettings == null)
                return;

            if (!projectSettings.IsDynamicTrimMode)
            {
                MyModel.ToolTipTrackInfo = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.AdjustCut");
            }
            else
            {
                MyModel.ToolTipTrackInfo = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.StartTrimMode");
            }
        }

        private void UpdateCursorMode()
        {
            // Maps each state to a cursor. Edge cursors show trim variants when dynamic trim or
            // trim mode is on, and moves show slip, slide or copy depending on the tool and Ctrl.
            switch (_editStateMachine.EditState)
            {
                case EditStates.trimPointEmptyTrack:
                    CursorMode = CursorModes.None;
                    return;
                case EditStates.trimPointFade:
                case EditStates.trimMovingRec:
                case EditStates.trimMovingFade:
                    CursorMode = CursorModes.TrimMode;
                    return;
                case EditStates.clipAdjustAreaLeft:
                case EditStates.clipAdjustWaitForMoveLeft:
                    CursorMode = MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode ? CursorModes.TrimAdjustLeft : CursorModes.AdjustLeft;
                    return;
                case EditStates.clipAdjustAreaLeftTrans:
                case EditStates.clipAdjustAreaLeftTransWaitMove:
                    CursorMode = CursorModes.AdjustFadeLeft;
                    return;
                case EditStates.clipAdjustAreaRight:
                case EditStates.clipAdjustWaitForMoveRight:
                    CursorMode = MyModel.ProjectSettings.IsDynamicTrimMode || MyModel.IsTrimMode ? CursorModes.TrimAdjustRight : CursorModes.AdjustRight;
                    return;
                case EditStates.clipAdjustAreaRightTrans:
                case EditStates.clipAdjustAreaRightTransWaitMove:
                    CursorMode = CursorModes.AdjustFadeRight;
                    return;
                case EditStates.clipAdjustFadeAreaLeft:
                case EditStates.clipAdjustFadeWaitForMoveLeft:
                    CursorMode = CursorModes.AdjustFadeLeft;
                    return;
                case EditStates.clipAdjustFadeAreaRight:
                case EditStates.clipAdjustFadeWaitForMoveRight:
                    CursorMode = CursorModes.AdjustFadeRight;
                    return;
                case EditStates.clipAdjustBothArea:
                case EditStates.clipAdjustBothWaitForMove:
                    CursorMode = CursorModes.TrimAdjustBoth;
                    return;
                case EditStates.clipAdjustAreaLeftTransMoving:
                case EditStates.clipAdjustAreaRightTransMoving:
                case EditStates.clipAdjustingLeft:
                case EditStates.clipAdjustingRight:
                case EditStates.clipAdjustFadeing:
                case EditStates.clipAdjustBothing:
                    CursorMode = CursorModes.Adjusting;
                    return;
                case EditStates.clipMoving:
                    if (MyModel.TimelineEditTool == TimelineEditTools.Slide)
                    {
                        CursorMode = CursorModes.MoveSlide;
                        return;
                    }
                    if (MyModel.TimelineEditTool == TimelineEditTools.Slip)
                    {
                        CursorMode = CursorModes.MoveSlip;
                        return;
                    }
                    CursorMode = MyModel.ControlMode ? CursorModes.MoveCopy : CursorModes.Move;
                    return;
                // Hovering a move region without the slip or slide tool keeps the normal cursor.
                case EditStates.clipMoveArea:
                    if (MyModel.TimelineEditTool == TimelineEditTools.Slide)
                    {
                        CursorMode = CursorModes.MoveSlide;
                        return;
                    }
                    if (MyModel.TimelineEditTool == TimelineEditTools.Slip)
                    {
                        CursorMode = CursorModes.MoveSlip;
                        return;
                    }
                    CursorMode = CursorModes.None;
                    return;
                case EditStates.clipWaitForRolling:
                case EditStates.clipRolling:
                    CursorMode = CursorModes.MoveRolling;
                    return;
                case EditStates.clipWaitForStretch:
                case EditStates.clipStretching:
                    CursorMode = CursorModes.MoveStretch;
                    return;
                case EditStates.transitionWaitMove:
                case EditStates.transitionMoving:
                case EditStates.leftTransitionWaitMove:
                case EditStates.leftTransitionMoving:
                case EditStates.rightTransitionWaitMove:
                case EditStates.rightTransitionMoving:
                    CursorMode = CursorModes.TransitionMove;
                    return;
                case EditStates.createMaskWaitMove:
                case EditStates.createMaskMoving:
                    CursorMode = CursorModes.CreateMask;
                    return;
                case EditStates.transitionWaitDragEdge:
                    CursorMode = CursorModes.Adjusting;
                    return;
                default:
                    CursorMode = CursorModes.None;
                    return;
            }
        }

        #endregion

        #region Keyboard

        private static void OnKeyboardKeyStateChanged(object sender, KeyEventArgs e)
        {
            // Forwards to every loaded instance subscribed through OnLoaded.
            if (KeyboardKeyStateChanged != null)
            {
                KeyboardKeyStateChanged(sender, e);
            }
        }

        private void OnKeyStateChanged(object sender, KeyEventArgs e)
        {
            // Repeated system keys are ignored.
            if (e.Key == Key.System && e.IsRepeat)
                return;

            ModifierKeys modifiers = Keyboard.Modifiers;

            // Insert is tracked both as a plain key and as a system key.
            if ((e.Key == Key.System && e.SystemKey == Key.Insert) || e.Key == Key.Insert)
            {
                MyModel.KeyboardModeIns = e.IsDown;
            }

            // The modifier flags are read from the keyboard as a whole, not from the key in this
            // event.
            MyModel.KeyboardModeAlt = (modifiers & ModifierKeys.Alt) != 0;
            MyModel.KeyboardModeControl = (modifiers & ModifierKeys.Control) != 0;
            MyModel.KeyboardModeShift = (modifiers & ModifierKeys.Shift) != 0;

            // refresh the edit state under the mouse when the control key changes
            if ((e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) && !e.IsRepeat)
            {
                // A Ctrl press or release raises a synthetic MouseMove on this control, so the
                // edit state and cursor update without the mouse moving.
                MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, 0);
                args.RoutedEvent = Mouse.MouseMoveEvent;
                RaiseEvent(args);
            }
        }

        #endregion

        #region Sequence model

        public void OnOpenMediaClip(object sender, EventArgs e)
        {
            // Re-raises the model's event as a routed event from this control.
            RaiseEvent(new RoutedEventArgs(TimelineOpenMideaClipEvent, this));
        }

        protected override void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSequenceModelPropertyChanged(sender, e);

            // The cursor depends on alt, control and trim mode, so those changes refresh it;
            // Document and DoFocusOnTimeline bring focus to the timeline.
            switch (e.PropertyName)
            {
                case "AltMode":
                case "ControlMode":
                case "IsTrimMode":
                    UpdateCursorMode();
                    break;
                case "Document":
                case "DoFocusOnTimeline":
                    DoFocusOnTimeline();
                    break;
                // The clip menu's speed item asks for the speed dialog of the selected clip.
                case "EditSpeed":
                    uint clipIndex = 0;
                    uint trackIndex = MyModel.GetCurSelecteClipTrackIndex(ref clipIndex);
                    // UInt32.MaxValue means no clip is selected, and then no dialog opens.
                    if (trackIndex != UInt32.MaxValue)
                    {
                        SpeedControlDialog.RunDialog(SequenceModel, trackIndex, clipIndex);
                    }
                    break;
            }
        }

        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);

            // Moves the global refresh and audio ducking subscriptions from the old model to the
            // new one, refreshes the master track properties and reapplies the feature flags.
            RefreshSequenceProperties();

            if (e.OldValue != null)
            {
                (e.OldValue as SequenceModel).GlobalRefreshEvent -= new ViewRefreshEventHandler(OnViewRefresh);
                // The shown timeline takes the audio ducking dialog's settings for its sequence.
                if (e.OldValue is TimelineModel)
                    AudioDuckingDialog._OnAudioDuckingEvent -= (e.OldValue as TimelineModel).OnAudioDuckingEvent;
            }

            if (e.NewValue != null)
            {
                (e.NewValue as SequenceModel).GlobalRefreshEvent += new ViewRefreshEventHandler(OnViewRefresh);
                if (e.NewValue is TimelineModel)
                    AudioDuckingDialog._OnAudioDuckingEvent += (e.NewValue as TimelineModel).OnAudioDuckingEvent;
            }

            UpdateFeatures();
        }

        private void RefreshSequenceProperties()
        {
            OnPropertyChanged("AllTracksLocked");
            OnPropertyChanged("AllTracksAudioOffMonitoring");
            OnPropertyChanged("AllTracksVideoOffMonitoring");
        }

        private void OnViewRefresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // Any refresh recomputes the cursor and tooltip. Structural changes that touch this
            // sequence also refresh the master track properties.
            OnEditStateChanged();

            switch (viewChangeState)
            {
                case ViewChangeStates.Modified:
                case ViewChangeStates.Inserted:
                case ViewChangeStates.Removed:
                case ViewChangeStates.Replaced:
                    if (RefreshDetection.IsSequenceInChangedInfos(Sequence, changeInfos))
                    {
                        RefreshSequenceProperties();
                    }
                    break;
            }
        }

        public double RangeStartTime
        {
            get
            {
                // Start of the sequence's active range, or 0 without a sequence or active range.
                if (Sequence != null)
                {
                    MTime start;
                    MTime end;
                    if (Sequence.GetActiveRange(out start, out end))
                    {
                        return (double)start;
                    }
                }

                return 0;
            }
        }

        public double RangeEndTime
        {
            get
            {
                // End of the sequence's active range, or 0 without a sequence or active range.
                if (Sequence != null)
                {
                    MTime start;
                    MTime end;
                    if (Sequence.GetActiveRange(out start, out end))
                    {
                        return (double)end;
                    }
                }

                return 0;
            }
        }

        #endregion

        #region Auto scroll

        private void DoAutoScroll()
        {
            double x = GetMousePoint(null, this).X;
            // Within 50 pixels of the right edge, or of the left edge of the track area when the
            // view is not already at time 0, the scroll speed grows linearly with depth. One full
            // band deep gives a 120th of the visible span.
            double scrollStep = VisibleTimespan / 120;

            if (x > ActualWidth - 50)
            {
                // Example: 60 visible and the pointer 25 pixels into the right band gives (25 /
                // 50) × 0.5 = 0.25. Past the edge the value keeps growing.
                AutoScroll = (x - (ActualWidth - 50)) / 50 * scrollStep;
            }
            else if (x < 50 + trackHeaderTree.ActualWidth && VisibleStartTime > 0)
            {
                // The left band gives negative speeds; anywhere else the speed is 0.
                AutoScroll = (x - (50 + trackHeaderTree.ActualWidth)) / 50 * scrollStep;
            }
            else
            {
                AutoScroll = 0;
            }
        }

        protected bool IsAutoScrolling
        {
            // Any nonzero speed counts as auto scrolling.
            get { return AutoScroll != 0; }
        }

        protected override void OnAutoScrollChanged()
        {
            // Mirrors the auto-scroll state into the model's IsAutoScrolling flag.
            if (SequenceModel != null)
            {
                (SequenceModel as TimelineModel).IsAutoScrolling = IsAutoScrolling;
            }
        }

        #endregion

        #region Popup thumbnail

        /// <summary>
        /// Bindable state of the floating thumbnail; each setter notifies only when the value
        /// changes.
        /// </summary>
        public bool IsPopupGridVis
        {
            get
            {
                return _isPopupGridVis;
            }
            set
            {
                if (_isPopupGridVis != value)
                {
                    _isPopupGridVis = value;
                    OnPropertyChanged("IsPopupGridVis");
                }
            }
        }

        /// <summary>
        /// Counter bumped after each successful refresh, so bindings reload even when track, clip
        /// and position stayed the same.
        /// </summary>
        public int PopupReloadTrigger
        {
            get
            {
                return _popupReloadTrigger;
            }
            set
            {
                if (_popupReloadTrigger != value)
                {
                    _popupReloadTrigger = value;
                    OnPropertyChanged("PopupReloadTrigger");
                }
            }
        }

        public uint PopupTrackIndex
        {
            get
            {
                return _popupTrackIndex;
            }
            set
            {
                if (_popupTrackIndex != value)
                {
                    _popupTrackIndex = value;
                    OnPropertyChanged("PopupTrackIndex");
                }
            }

        }

        public uint PopupClipIndex
        {
            get
            {
                return _popupClipIndex;
            }
            set
            {
                if (_popupClipIndex != value)
                {
                    _popupClipIndex = value;
                    OnPropertyChanged("PopupClipIndex");
                }
            }
        }

        public MTime PopupPosition
        {
            get
            {
                return _popupPosition;
            }
            private set
            {
                if (_popupPosition != value)
                {
                    _popupPosition = value;
                    OnPropertyChanged("PopupPosition");
                }
            }
        }

        public IImageSource PopupSource
        {
            get
            {
                return _popupSource;
            }
            private set
            {
                if (_popupSource != value)
                {
                    _popupSource = value;
                    OnPropertyChanged("PopupSource");
                }
            }
        }

        /// <summary>
        /// Thickness is a struct; Refresh_PopupThumbnailMargin edits this field in place, so it
        /// raises the change notification itself.
        /// </summary>
        Thickness _popupMargin = new Thickness(0,0,0,0);

        public Thickness PopupMargin
        {
            get
            {
                return _popupMargin;
            }
            set
            {
                if (_popupMargin != value)
                {
                    _popupMargin = value;
                    OnPropertyChanged("PopupMargin");
                }
            }
        }



        bool _isPopupGridVis;
        int _popupReloadTrigger;
        UInt32 _popupTrackIndex;
        UInt32 _popupClipIndex;
        MTime _popupPosition;
        IImageSource _popupSource;



        private void Refresh_PopupThumbnail()
        {
            IRuntime runtime = PublicInterface.Get<IRuntime>();
            // The popup is hidden whenever the runtime turns the floating preview off.
            if ((runtime != null) && (runtime.FloatingPreviewThumbnail == false))
            {
                IsPopupGridVis = false;
                return;
            }

            // It needs a selected clip near the scrubber whose preceding clip ends right where the
            // next one starts; only then are margin, source and trigger updated.
            if (Check_PopupThumbnailTrackClipIndex()
             && Check_PopupThumbnailPosition())
            {
                Refresh_PopupThumbnailMargin();
                Refresh_PopupThumbnailSource();
                PopupReloadTrigger += 1;
            }
        }

        private void Refresh_PopupThumbnailSource()
        {
            if (Sequence == null)
            {
                return;
            }

            // The popup shows the sequence itself as its image source.
            PopupSource = Sequence.As<IImageSource>();
        }

        private void Refresh_PopupThumbnailMargin()
        {
            TimelineModel model = DataContext as TimelineModel;
            if (model == null || SequenceModel == null)
            {
                return;
            }

            //margin
            double popupVMarginInThumbnail = model.GetHeightByTrackIndex((int)_popupTrackIndex)
                                           - popupThumbnailGrid.ActualHeight;

            // The top margin is the model's height for the popup track minus the popup height. The
            // left margin places the popup left of the scrubber by its own width plus 30. Example:
            // scrubber at x 700, header 200, popup width 160 gives 700 − 200 − 160 − 30 = 310.
            double popupHMarginInThumbnail = GetXFromTime(SequenceModel.ScrubberTime)
                                           - trackHeaderTree.ActualWidth
                                           - popupThumbnailGrid.ActualWidth
                                           - 30;                                        // minus a thumbnailImage

            // Negative margins clamp to 0, so the popup never leaves the area.
            _popupMargin.Top = (popupVMarginInThumbnail < 0) ? (0) : (popupVMarginInThumbnail);
            _popupMargin.Left = (popupHMarginInThumbnail < 0) ? (0) : (popupHMarginInThumbnail);

            OnPropertyChanged("PopupMargin");

        }


        private Boolean Check_PopupThumbnailPosition()
        {
            if (Sequence == null)
            {
                IsPopupGridVis = false;
                return false;
            }

            ITrack track = Sequence.GetTrack(_popupTrackIndex);
            if (track == null)
            {
                IsPopupGridVis = false;
                return false;
            }

            MTime recIn = track.GetRecIn(_popupClipIndex);
            MTime recInToLastFrame = recIn + track.GetDuration(_popupClipIndex) - SequenceModel.VideoFormat.FrameLength;
            MTime nextRecIn = track.GetRecIn(_popupClipIndex + 1);

            // Shown only when the next clip starts at most one frame after the last frame of the
            // popup clip. Example with a 0.04 frame: clip 0 to 4 and next clip at 4 put the last
            // frame at 3.96, a gap of exactly one frame, so the popup shows that frame.
            if (nextRecIn - recInToLastFrame > SequenceModel.VideoFormat.FrameLength)
            {
                IsPopupGridVis = false;
                return false;
            }

            PopupPosition =  recInToLastFrame;

            return true;

        }


        /// <summary>
        /// get the nearest selected tc to CTI, and then compute the track/clip idx for popup thumbnail
        /// </summary>
        /// <returns></returns>
        private Boolean Check_PopupThumbnailTrackClipIndex()
        {
            // Scans every selected clip on every track for the start closest to the scrubber; the
            // popup targets the clip just before that one.
            if (Sequence == null || SequenceModel == null)
            {
                IsPopupGridVis = false;
                return false;
            }

            // Visible is set early and cleared again below when no clip qualifies.
            IsPopupGridVis = true;

            UInt32 trackCount = Sequence.GetTrackCount();
            double selectedTrackTmpDistance = double.MaxValue;
            bool isNexttoPreClipFound = false;

            for (UInt32 i = 0; i < trackCount; ++i)
            {
                ITrack track = Sequence.GetTrack(i);
                UInt32 clipCount = track.GetClipCount();

                for (UInt32 j = 0; j < clipCount; ++j)
                {
                    if (track.IsSelected(j))
                    {
                        MTime tmpDistance = (MTime)Math.Abs((double)(track.GetRecIn(j) - (MTime)SequenceModel.ScrubberTime));

                        // Only a strictly closer start replaces the current best, so ties keep the
                        // clip found first.
                        if (tmpDistance < (MTime)selectedTrackTmpDistance)
                        {
                            selectedTrackTmpDistance = (double)tmpDistance;

                            if (j > 0)
                            {
                                isNexttoPreClipFound = true;
                                PopupTrackIndex = i;
                                PopupClipIndex = j - 1;
                            }
                            else
                            {
                                //when CTI is ahead of first tc in the selected track [tc11]
                                // popup would not be displayed in this track
                                isNexttoPreClipFound = false;
                            }
                        }
                    }
                }
            }

            // If the closest start belongs to the first clip on its track, no clip precedes it and
            // no popup shows.
            if (!isNexttoPreClipFound)
            {
                IsPopupGridVis = false;
                return false;
            }

            return true;
        }

        #endregion

        #region Features

        private bool _allowDropOnRuler = false;

        private bool AllowDropOnRuler
        {
            get { return _allowDropOnRuler; }
            // Also switches drops on the ruler; IsMouseInTrackArea then counts the ruler height as
            // part of the track area.
            set { _allowDropOnRuler = value; this.ruler.AllowDrop = _allowDropOnRuler; }
        }

        /// <summary>
        /// If features are defined, read them and set the UI appropriately
        /// </summary>
        private void UpdateFeatures()
        {
            // Reads the model's feature flags: track headers are disabled when requested, and
            // ruler drops follow AllowInfoPalette. Nothing here shows headers again once disabled.
            if (SequenceModel != null)
            {
                TimelineFeatures features = ((SequenceModel as TimelineModel).Features);

                if ((features & TimelineFeatures.DisableTrackHeaders) != 0)
                {
                    DisableTrackHeaders();
                }

                AllowDropOnRuler = ((features & TimelineFeatures.AllowInfoPalette) != 0);
            }
        }

        private void DisableTrackHeaders()
        {
            // Collapses the header tree and its expander and sets the first column of the scrubber
            // grid to zero width.
            trackHeaderTree.Visibility = Visibility.Collapsed;
            trackExpanderGrid.Visibility = Visibility.Collapsed;
            scrubberGrid.ColumnDefinitions[0].Width = new GridLength(0);
        }

        #endregion

        #region GetIodeLayoutMode

        public GenericPanelRenderLogic RenderLogic
        {
            get { return GenericPanelRenderLogic.FullControl; }
        }

        #endregion

        #region Misc interface properties

        #region Key Frames

        private void OnKeyframesViewCloseClick(object sender, RoutedEventArgs e)
        {
            // Closing the keyframe view re-enables timeline mouse edits, which mouse-down skips
            // while it is shown.
            SequenceModel.HideViewkeyframes();
        }

        #endregion

        #region Context menu stuff

        /// <summary>
        /// Holding the left button suppresses the menu. Clip visuals use the base handling (a clip
        /// control opens its own menu). When a clip covers the mouse time without a clip visual
        /// under the pointer, a clip context menu is built, with the "Mask" hint for effect sources.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
            }

            // Outside the track area nothing more happens, and the base handler is not called.
            if (IsMouseInTrackArea(null) == false)
            {
                return;
            }

            // If the mouse is on a Clip...
            IBasicClipRenderInfo clipItem = VisualTree.FindAssignableParent(e.OriginalSource as DependencyObject, typeof(IBasicClipRenderInfo)) as IBasicClipRenderInfo;
            if (clipItem == null)
            {
                UInt32 trackIndex;
                UInt32 clipIndex;
                // Uses the live mouse position. The event is handled only when a clip lies at the
                // mouse time and a menu view was shown.
                if (GetTrackIndexUnderMouse(null, out trackIndex) && GetClipIndexUnderMouse(null, out clipIndex, trackIndex)
                    && OpenClipContextMenu(this.MyModel, trackIndex, clipIndex))
                {
                    e.Handled = true;
                    return;
                }
            }

            base.OnContextMenuOpening(e);
        }

        /// <summary>
        /// Opens the context menu of a clip of the timeline, with the "Mask" hint for effect
        /// sources; false when no view shows the menu. The clip controls open theirs with it too.
        /// </summary>
        internal static bool OpenClipContextMenu(TimelineModel model, uint trackIndex, uint clipIndex)
        {
            ISequenceClipModel clipModel = new TimelineClipModel(model, trackIndex, clipIndex);
            IModel contextMenuModel = new ClipContextMenuModel(clipModel);

            IEffectSource effectSourceItem = clipModel.BaseClip == null ? null : clipModel.BaseClip.As<IEffectSource>();
            string hint = effectSourceItem != null ? "Mask" : string.Empty;
            // The view comes from the model view manager at expert level; any view that is not a
            // BaseContextMenuView yields false.
            IView modelView = ModelViewManager.GetView(contextMenuModel, new MvViewHint(MvExpertLevel.Expert, hint));

            BaseContextMenuView contextMenuView = modelView as BaseContextMenuView;
            if (contextMenuView != null)
            {
                contextMenuView.PrepareOpen();
                contextMenuView.MenuElement.IsOpen = true;
                return true;
            }
            return false;
        }
        #endregion

        #endregion

        #region TC/AC master gain and filmscroll markinout knobs
        private void OnMasterVolumeKnobClick(object sender, AudioComboMouseButtonEventArgs e)
        {
            // A double click on the knob part resets the volume through the model command and ends
            // the slider's editing state.
            if (e.ClickCount == 2 &&
                e.ClickedArea == AudioComboKnobClickedArea.Knob)
            {
                if (MyModel.ResetVolumeCommand != null)
                {
                    MyModel.ResetVolumeCommand.Execute(null);
                }

                InspectorItemMutableAudioComboSliderA inspectorItem = sender as InspectorItemMutableAudioComboSliderA;
                if (inspectorItem != null)
                {
                    inspectorItem.SetEditingState(false);
                }

                e.Handled = true;
            }
        }

        private void MarkInOut_SetMarkInOut(double markIn, double markOut, bool simulation)
        {
            // Forwards to the TimelineModel that is LayoutRoot's data context; other contexts are
            // ignored.
            if (LayoutRoot.DataContext != null && LayoutRoot.DataContext is TimelineModel)
            {
                (LayoutRoot.DataContext as TimelineModel).SetMarkInOut(markIn, markOut, simulation);
            }
        }
        #endregion

        #region Linked transition determination

        /// <summary>
        /// return whether a transition in on a clip can be linked
        /// </summary>
        private bool IsTransInLinked(ITrack track)
        {
            if (track != null && Sequence != null)
            {
                uint trackStart;
                uint trackEnd;
                // The clip at the mouse-down time is the one whose transition in is checked. An
                // unlinked transition can always move; a linked one only when this clip's mark in
                // minus the previous clip's mark out is under one frame. Example with a 0.04
                // frame: 10.00 minus 9.98 gives 0.02, so it can move.
                Sequence.GetRange(Sequence.GetTrackIndex(track), (MTime)_editStateMachine.MouseDownTime, (MTime)_editStateMachine.MouseDownTime, out trackStart, out trackEnd);
                
                double transPreroll = 0.0;
                double transPossiblePre = 0.0;
                double transPossiblePost = 0.0;
                Boolean transLink = false;

                if (track.GetClipTransitionIn(trackStart, ref transPreroll, ref transPossiblePre, ref transPossiblePost, ref transLink))
                {
                    if (transLink)
                    {
                        if (trackStart > 0)
                        {
                            double mod = track.GetClipTime(trackStart, (int)e_HILO_AB_TAG.TT_MARK_IN);
                            double prior = track.GetClipTime(trackStart - 1, (int)e_HILO_AB_TAG.TT_MARK_OUT);

                            if (mod - prior < MyModel.FrameLength)
                                return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// return whether a transition out on a clip can be linked
        /// </summary>
        private bool IsTransOutLinked(ITrack track)
        {
            if (track != null && Sequence != null)
            {
                uint trackStart;
                uint trackEnd;
                // Mirror for the transition out, measured against the next clip's mark in; the
                // last clip on a track with a linked transition gives false.
                Sequence.GetRange(Sequence.GetTrackIndex(track), (MTime)_editStateMachine.MouseDownTime, (MTime)_editStateMachine.MouseDownTime, out trackStart, out trackEnd);

                double transPreroll = 0.0;
                double transPossiblePre = 0.0;
                double transPossiblePost = 0.0;
                Boolean transLink = false;

                if (track.GetClipTransitionOut(trackStart, ref transPreroll, ref transPossiblePre, ref transPossiblePost, ref transLink))
                {
                    if (transLink)
                    {
                        if (trackStart+1 < track.GetClipCount())
                        {
                            double mod = track.GetClipTime(trackStart, (int)e_HILO_AB_TAG.TT_MARK_OUT);
                            double post = track.GetClipTime(trackStart + 1, (int)e_HILO_AB_TAG.TT_MARK_IN);

                            if (post - mod < MyModel.FrameLength)
                                return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
    }
}
