/*
 * Connects a storyline panel to a storyline model for mouse drag and drop, clipboard commands,
 * keyboard modifier tracking and time-to-screen synchronisation with another view. A drag works in
 * steps: the DropManager callbacks ask the model whether the data can be dropped.
 * CreateDropZoneInfo turns the pointer position into a target index and preview gaps ("fake
 * insertions"). The model simulates the drop on each DragOver, applies it on Drop, and cancels it
 * on leave or Escape. Key events for every UIElement are routed through one static event to each
 * live instance, so Shutdown must run to detach them. The connection-pin half turns two MTime
 * values into screen points whenever the panel scrolls or re-lays out.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.Diagnostics;
using Braveren.PinnacleServices;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Braveren.AppFramework.WPF.Converters;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class StorylineView : View, IViewRangeConnectionPin<MTime>
    {
        /// <summary>
        /// Drop zone description that also carries what the panel needs to preview a drop: the gaps
        /// to open between clips and whether the panel must re-lay out to show them.
        /// </summary>
        private class UIStorylineDropZoneInfo : StorylineDropZoneInfo
        {
            /// <summary>
            /// Hides the base Invalid and copies its three fields into the derived type, so a UI
            /// caller gets the same invalid target with FakeInsertions left null and AffectsLayout
            /// left false.
            /// </summary>
            public new static UIStorylineDropZoneInfo Invalid
            {
                get
                {
                    var zoneInfo = StorylineDropZoneInfo.Invalid;
                    return new UIStorylineDropZoneInfo
                    {
                        StorylineClipIndex = zoneInfo.StorylineClipIndex,
                        IsOverClip = zoneInfo.IsOverClip,
                        IsTryToReplace = zoneInfo.IsTryToReplace,
                    };
                }
            }

            /// <summary>
            /// At most two entries are ever produced: the part of the feedback width shown before
            /// the target index and the rest shown after it. The value is null when no gap should
            /// be shown.
            /// </summary>
            public IEnumerable<FakeInsertionInfo> FakeInsertions;
            /// <summary>
            /// Set only by the ClipInsert branches. When it is false, OnStorylineDragOver and
            /// OnStorylineDropped skip Panel.InvalidateLayout.
            /// </summary>
            public bool AffectsLayout;
        }

        // Drag feedback Opacity (0.0 = transparent, 1.0 = opaque)
        private const double DRAG_FEEDBACK_OPACITY = 0.7;

        // Drag feedback Ratio (0.1 = min, 1.0 = max)
        private const double DRAG_FEEDBACK_SCALE_RATIO = 2.0d / 3.0d;

        /// <summary>
        /// Margin in pixels inside the control's edges. A pointer within this margin counts as
        /// outside the drop area.
        /// </summary>
        private const double INTERNAL_DROPAREA_PADDING = 5;

        private readonly StorylineViewControl _uiElement;
        /// <summary>
        /// Width of the dragged feedback in panel units. CreateDropZoneInfo centres this span on
        /// the pointer. It is set on BeginDrag (clip size times 2/3) and by ScaleDragFeedback, and
        /// is reset to zero when a drop completes or when there is no attached feedback.
        /// </summary>
        private Size _dragFeedbackSize;
        /// <summary>
        /// Guards ScaleDragFeedback so it rescales the attached feedback once per drag.
        /// RestoreDragFeedbackOverride clears it when the drag ends.
        /// </summary>
        private bool _bOverrideDefaultDragFeedback = false;
        /// <summary>
        /// DragManager's offset saved before it is overridden, and put back when the drag ends.
        /// </summary>
        private Point? _initialDragFeedbackOverrideOffset = null;
        /// <summary>
        /// Created once in the constructor so StorylineCanDragCallback hands XAML the same delegate
        /// instance every time.
        /// </summary>
        private readonly Func<bool> _storylineCanDragCallback;

        private readonly DropManager _dropManager;
        private readonly DragManager _dragManager;
        private readonly ClipboardManager _clipboardManager;
        private readonly ModelCommand _storylineLoadedCommand;
        private readonly ModelCommand _storylineOpenContextMenuCommand;

        // Required to define the connection
        private MTime _connectionStartValue;
        /// <summary>
        /// Time bounds set through SetConnectionRange. NotifyConnectionChanged turns them into
        /// ConnectionStart and ConnectionEnd each time it runs.
        /// </summary>
        private MTime _connectionEndValue;

        // User is required to provide ConnectionStart and ConnectionEnd values.
        // These can be either considered the UI hook-up points on the view, or
        // the bounds of the connection.

        // Keep in mind that the ConnectionStart and ConnectionEnd values will ultimately
        // be used by an ILineRenderer to render the line from one view to the other. If
        // is this rendered line that must be synchronized within the view.
        private Point _connectionStart;
        /// <summary>
        /// Screen-space points recomputed by NotifyConnectionChanged. Their setters raise
        /// PropertyChanged only when a value really changes.
        /// </summary>
        private Point _connectionEnd;

        // Indicates whether the synchronization should be enabled
        private bool _isConnected = false;

        // Sync request pending callback
        private Action _pendingSyncRequestCallback = null;

        /// <summary>
        /// Registered with handledEventsToo set to true, so preview key down and up events reach
        /// this class even after another handler marks them handled. This covers every UIElement in
        /// the application, not only the storyline.
        /// </summary>
        static StorylineView()
        {
            // Handle all key state change events
            EventManager.RegisterClassHandler(
                typeof(UIElement),
                System.Windows.UIElement.PreviewKeyDownEvent,
                new KeyEventHandler(OnKeyboardKeyStateChanged),
                true);
            // Key-up is routed too, so a modifier's release clears its mode as well as its press
            // setting it.
            EventManager.RegisterClassHandler(
                typeof(UIElement),
                System.Windows.UIElement.PreviewKeyUpEvent,
                new KeyEventHandler(OnKeyboardKeyStateChanged),
                true);
        }

        /// <summary>
        /// Every instance subscribes to the static key event and to the QueryContinueDrag and
        /// DragEnded events reached through DragManager. Those subscriptions stay until Shutdown
        /// removes them.
        /// </summary>
        public StorylineView()
        {
            // The second argument is null, so neither command has a can-execute check.
            _storylineLoadedCommand = new ModelCommand(ExecuteStorylineLoaded, null);
            _storylineOpenContextMenuCommand = new ModelCommand(ExecuteStorylineOpenContextMenu, null);

            _storylineCanDragCallback = StorylineCanDrag;

            _dragFeedbackSize = new Size(0, 0);

            _uiElement = new StorylineViewControl();
            // The view is its own data context, so the XAML binds to the command properties and
            // StorylineCanDragCallback exposed here.
            _uiElement.DataContext = this;

            // Manage drop operations
            _dropManager = new DropManager(_uiElement);
            // The built-in drop feedback is turned off because the panel previews drops itself
            // through FakeInsertions.
            _dropManager.IsShowingDropFeedback = false;
            _dropManager.AllowDropFlags = DropFlags.Media | DropFlags.File | DropFlags.Text;
            _dropManager.CanDrop += OnStorylineCanDrop;
            // CanDropRepeated reuses the same handler, so the Copy/Move effect check is run again
            // for every repeated query.
            _dropManager.CanDropRepeated += OnStorylineCanDrop;
            _dropManager.DragLeave += OnStorylineDragLeave;
            _dropManager.DragOver += OnStorylineDragOver;
            _dropManager.Dropped += OnStorylineDropped;

            // Manage drag operations
            _dragManager = new DragManager(Panel);
            _dragManager.CanDrag += OnStorylineCanDrag;
            _dragManager.BeginDrag += OnStorylineBeginDrag;
            DragManager.QueryContinueDrag += OnDragManagerQueryContinueDrag;
            DragManager.DragEnded += OnDragManagerDragEnded;

            // Manage clipboard operations
            _clipboardManager = new ClipboardManager(_uiElement, ClipboardManager.Activation.WhenFocus);
            _clipboardManager.Activated += OnClipboardManagerActivated;
            _clipboardManager.Copy += OnCopy;
            _clipboardManager.Paste += OnPaste;
            _clipboardManager.Cut += OnCut;

            KeyboardKeyStateChanged += OnKeyStateChanged;
        }

        /// <summary>
        /// Removes the subscriptions that would otherwise keep this instance reachable from the
        /// static key event and from DragManager. Clipboard and drop handlers are attached to owned
        /// objects and are not removed here.
        /// </summary>
        public override void Shutdown()
        {
            KeyboardKeyStateChanged -= OnKeyStateChanged;
            DragManager.QueryContinueDrag -= OnDragManagerQueryContinueDrag;
            DragManager.DragEnded -= OnDragManagerDragEnded;

            base.Shutdown();
        }

        /// <summary>
        /// Copy and Cut are always offered when the control gains focus. Paste is offered only when
        /// the clipboard currently holds a data object.
        /// </summary>
        private void OnClipboardManagerActivated(object sender, ClipboardEventArgs e)
        {
            _clipboardManager.CanCopy = true;
            _clipboardManager.CanCut = true;
            _clipboardManager.CanPaste = (e.DataObject != null);
        }

        /// <summary>
        /// After a cut the model decides whether pasting is possible, so the clipboard's paste
        /// state follows the model's answer rather than the system clipboard's.
        /// </summary>
        private void OnCut(object sender, ClipboardEventArgs e)
        {
            StorylineModel.DoEditAction(EditActions.SELECTION_CUT);
            _clipboardManager.CanPaste = StorylineModel.CanDoEditAction(EditActions.SELECTION_PASTE).CanDo;
        }

        private void OnCopy(object sender, ClipboardEventArgs e)
        {
            StorylineModel.DoEditAction(EditActions.SELECTION_COPY);
            _clipboardManager.CanPaste = StorylineModel.CanDoEditAction(EditActions.SELECTION_PASTE).CanDo;
        }

        /// <summary>
        /// Paste does not update CanPaste, so the paste state from the last activation, copy or cut
        /// still applies.
        /// </summary>
        private void OnPaste(object sender, ClipboardEventArgs e)
        {
            StorylineModel.DoEditAction(EditActions.SELECTION_PASTE);
        }

        ////////////////////////////////////////////
        // IView implementation

        public override FrameworkElement UIElement
        {
            get { return _uiElement; }
        }

        ////////////////////////////////////////////
        // Other Properties

        private GenericStorylinePanel Panel
        {
            get { return _uiElement.Panel;  }
        }

        ////////////////////////////////////////////
        // IView implementation

        public override string ViewName { get { return "StorylineView"; } }

        ////////////////////////////////////////////
        // IViewModelSite implementation

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // The model's UI dispatcher is set only when the new model implements
                // IStorylineModelInternal. Other model types are stored without one.
                base.Model = value;
                if (StorylineModel != null)
                {
                    StorylineModel.UIDispatcher = _uiElement.Dispatcher;
                }
            }
        }

        /// <summary>
        /// Null whenever Model is null or does not implement the internal storyline interface.
        /// </summary>
        protected IStorylineModelInternal StorylineModel { get { return Model as IStorylineModelInternal; } }

        public override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // When the model enters logical drag mode while the left button is held, the clip
                // under the pointer becomes the single selection, so the drag acts on that clip.
                case "IsLogicalDragMode":
                    // Select the clip under the mouse pointer
                    if (StorylineModel.IsLogicalDragMode && Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        // TranslatePoint returns uint.MaxValue when the pointer is not over a
                        // clip, and that case is skipped.
                        var storylineIndex = Panel.TranslatePoint(GetMousePosition(Panel));
                        if (storylineIndex != uint.MaxValue)
                        {
                            // An already selected clip is left alone, which keeps a multi-clip
                            // selection intact for the drag.
                            if (!StorylineModel.IsSelected(storylineIndex))
                            {
                                StorylineModel.DoEditAction(
                                    EditActions.StorylineSelectionSet,
                                    EditActionType.DoIt,
                                    new EditActionStorylineSelectionSetParameter(storylineIndex, storylineIndex, storylineIndex, SelectionType.Single));
                            }
                        }
                    }
                    break;
            }
        }

        ////////////////////////////////////////////
        // Commands mapping for XAML

        public Func<bool> StorylineCanDragCallback { get { return _storylineCanDragCallback; } }

        /// <summary>
        /// Called repeatedly while a drag is running. It copies the Alt, Ctrl and Shift states from
        /// the drag key states into the model and turns Escape or a cancel action into a
        /// model-level cancel.
        /// </summary>
        private void OnDragManagerQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (StorylineModel == null) { return; }

            // Each flag tests one bit of the DragDropKeyStates mask. For example, KeyStates of
            // ControlKey | ShiftKey sets Control and Shift true and Alt false.
            StorylineModel.KeyboardModeAlt = (((int)e.KeyStates) & (int)DragDropKeyStates.AltKey) > 0;
            StorylineModel.KeyboardModeControl = (((int)e.KeyStates) & (int)DragDropKeyStates.ControlKey) > 0;
            StorylineModel.KeyboardModeShift = (((int)e.KeyStates) & (int)DragDropKeyStates.ShiftKey) > 0;

            if (e.EscapePressed || e.Action == DragAction.Cancel)
            {
                OnStorylineCancelDrag();
            }
        }

        #region Key State Monitoring

        /// <summary>
        /// Static fan-out point. The one class handler raises this event, and each live instance
        /// reacts through OnKeyStateChanged.
        /// </summary>
        private static event Action<object, KeyEventArgs> KeyboardKeyStateChanged;

        private static void OnKeyboardKeyStateChanged(object sender, KeyEventArgs e)
        {
            // The delegate is copied to a local first, so an instance that unsubscribes after the
            // null check cannot cause a null invocation.
            var handler = KeyboardKeyStateChanged;
            if (handler != null) { handler(sender, e); }
        }

        private void OnKeyStateChanged(object sender, KeyEventArgs e)
        {
            // Windows sends ALT repeatedly until the user releases it
            // Just ignore repeat request!
            if (e.Key == Key.System && e.IsRepeat) { return; }

            // The repeat filter runs before the model check, so Alt auto-repeat is dropped even
            // for a view with no storyline model.
            if (StorylineModel == null) { return; }

            // The modifiers are read from the keyboard's current state rather than from e.Key. Any
            // key event therefore refreshes all three modes, including the release of a different
            // key.
            ModifierKeys pressedKeys = Keyboard.Modifiers;

            // Handle Override Mode (INSERT)
            if (e.Key == Key.System && e.SystemKey == Key.Insert || e.Key == Key.Insert)
            {
                // Insert is matched both as a plain key and as Key.System with SystemKey Insert,
                // which is how WPF reports it while Alt is held. The mode stays true only while
                // the key is down.
                StorylineModel.KeyboardModeIns = e.IsDown;
            }

            // Handle Logical Drag Mode (ALT)
            StorylineModel.KeyboardModeAlt = ((pressedKeys & ModifierKeys.Alt) > 0);

            // Handle Logical Drag Copy Mode (CTRL)
            StorylineModel.KeyboardModeControl = ((pressedKeys & ModifierKeys.Control) > 0);

            // Handle Logical Drag Overwrite Mode( SHIFT)
            StorylineModel.KeyboardModeShift = ((pressedKeys & ModifierKeys.Shift) > 0);
        }

        #endregion

        public ICommand StorylineLoadedCommand { get { return _storylineLoadedCommand; } }

        /// <summary>
        /// Centres the visible region on the first selected clip in index order. With no selection,
        /// or no model, nothing changes.
        /// </summary>
        private void ExecuteStorylineLoaded(object parameter)
        {
            if (StorylineModel != null)
            {
                var count = StorylineModel.ClipsCount;
                for (uint storylineIndex = 0; storylineIndex < count; ++storylineIndex)
                {
                    if (StorylineModel.IsSelected(storylineIndex))
                    {
                        StorylineModel.VisibleCenterIndex = storylineIndex;
                        break;
                    }
                }
            }
        }

        public ICommand StorylineOpenContextMenuCommand { get { return _storylineOpenContextMenuCommand; } }

        /// <summary>
        /// Marks the opening event handled while the model disables context menus, which stops the
        /// menu from opening. It does nothing when the parameter cannot be cast.
        /// </summary>
        private void ExecuteStorylineOpenContextMenu(object parameter)
        {
            var p = EventCommandParameter<object, RoutedEventArgs>.Cast(parameter);
            if (p != null && StorylineModel.IsContextMenuDisabled)
            {
                p.EventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Uses strict comparisons. For a 600-pixel-wide control, X must lie between 5 and 595
        /// exclusive, and the same applies vertically with ActualHeight.
        /// </summary>
        private bool IsInsideDragArea()
        {
            var p = GetMousePosition(_uiElement);
            return
                p.X > INTERNAL_DROPAREA_PADDING &&
                p.Y > INTERNAL_DROPAREA_PADDING &&
                p.X < (_uiElement.ActualWidth - INTERNAL_DROPAREA_PADDING) &&
                p.Y < (_uiElement.ActualHeight - INTERNAL_DROPAREA_PADDING);
        }
        /// <summary>
        /// Rejects the drop unless the source allows Copy or Move and the pointer is inside the
        /// padded area. Only then does it ask the model. On success both effects are offered and
        /// the event is marked handled.
        /// </summary>
        private void OnStorylineCanDrop(object sender, DropEventArgs e)
        {
            if ((e.DragEventArgs.AllowedEffects & DragDropEffects.Copy) == 0 && (e.DragEventArgs.AllowedEffects & DragDropEffects.Move) == 0)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                return;
            }

            if (!IsInsideDragArea())
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                return;
            }

            StorylineDragDropAction dragDropAction;
            if (StorylineModel.CanDoDrop(e.DragEventArgs.Data, true, out dragDropAction))
            {
                e.DragEventArgs.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
            }
        }

        private Point GetMousePosition(Visual relativeTo)
        {
            return MouseUtil.GetPosition(relativeTo);
        }

        /// <summary>
        /// Turns the pointer position into a drop target for the given action. The panel-hidden
        /// case returns index 0 and not over a clip. With animation, the visible clips are scanned
        /// in order and the first matching case wins. Without animation, one TranslatePoint lookup
        /// is used. The Invalid result is reached only when an animated drag uses an action other
        /// than the three handled.
        /// </summary>
        private UIStorylineDropZoneInfo CreateDropZoneInfo(StorylineDragDropAction action)
        {
            if (!Panel.IsVisible)
            {
                return new UIStorylineDropZoneInfo()
                {
                    IsOverClip = false,
                    StorylineClipIndex = 0,
                };
            }

            var p = GetMousePosition(Panel);
            // x and y are the left and right edges of a span _dragFeedbackSize.Width wide, centred
            // on the pointer. With the pointer at 300 and a width of 80, x is 260 and y is 340. A
            // zero width makes both equal to the pointer X.
            var x = p.X - _dragFeedbackSize.Width / 2.0d;
            var y = p.X + _dragFeedbackSize.Width / 2.0d;

            if (StorylineModel.IsAnimated)
            {
                var visibleRegionStartIndex = StorylineModel.VisibleStartIndex;
                var visibleRegionEndIndex = StorylineModel.VisibleEndIndex;

                switch (action)
                {
                    case StorylineDragDropAction.ClipInsert:
                        // A single list is used for the whole scan. Each branch adds at most two
                        // entries and then returns, so the list never mixes results from different
                        // clips.
                        IList<FakeInsertionInfo> insertionResult = new List<FakeInsertionInfo>();
                        for (var storylineIndex = visibleRegionStartIndex; storylineIndex <= visibleRegionEndIndex; storylineIndex++)
                        {
                            var rect = Panel.GetRectByIndex(storylineIndex);

                            // When the left edge has passed the panel's start, the whole feedback
                            // width is opened as one gap before the first visible clip.
                            if (x < 0)
                            {
                                insertionResult.Add(new FakeInsertionInfo { Size = _dragFeedbackSize.Width, StorylineIndex = storylineIndex });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = insertionResult,
                                    AffectsLayout = true,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }

                            // Drop area is before 1st clip (start index)
                            if (storylineIndex == 0 && y < rect.Left)
                            {
                                // The feedback width is split by how far x lies into the first
                                // clip. The secondPart goes before index 0 and the firstPart
                                // before index 1, and together they always add up to the full
                                // width.
                                var firstPart = (x - 0) * _dragFeedbackSize.Width / rect.Width;
                                var secondPart = _dragFeedbackSize.Width - firstPart;
                                insertionResult.Add(new FakeInsertionInfo { Size = secondPart, StorylineIndex = storylineIndex });
                                insertionResult.Add(new FakeInsertionInfo { Size = firstPart, StorylineIndex = storylineIndex + 1 });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = insertionResult,
                                    AffectsLayout = true,
                                    IsOverClip = false,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }

                            // Drop area is connected to a clip start point
                            if (rect.Left > x && rect.Left < y)
                            {
                                // The split uses the gap between the previous clip's right edge (0
                                // for the first clip) and x, scaled by this clip's width. For
                                // example, a previous right of 240, x of 260, a clip width of 150
                                // and a feedback width of 80 give a firstPart of about 10.7 and a
                                // secondPart of about 69.3.
                                var firstPart = (x - (storylineIndex > 0 ? Panel.GetRectByIndex(storylineIndex - 1).Right : 0)) * _dragFeedbackSize.Width / rect.Width;
                                var secondPart = _dragFeedbackSize.Width - firstPart;
                                insertionResult.Add(new FakeInsertionInfo { Size = secondPart, StorylineIndex = storylineIndex });
                                insertionResult.Add(new FakeInsertionInfo { Size = firstPart, StorylineIndex = storylineIndex + 1 });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = insertionResult,
                                    AffectsLayout = true,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }

                            // Drop area is within a clip
                            if (rect.Left <= x && rect.Right >= y)
                            {
                                // Reached when the whole span fits inside the clip. For example, a
                                // clip spanning 250 to 400 with x of 260 and y of 340 matches.
                                // Over a normal clip the drop is flagged as a replace at that
                                // index. Over a gap, the target moves to the next clip when there
                                // is one.
                                var firstPart = (x - (storylineIndex > 0 ? Panel.GetRectByIndex(storylineIndex - 1).Right : 0)) * _dragFeedbackSize.Width / rect.Width;
                                var secondPart = _dragFeedbackSize.Width - firstPart;
                                insertionResult.Add(new FakeInsertionInfo { Size = secondPart, StorylineIndex = storylineIndex });
                                insertionResult.Add(new FakeInsertionInfo { Size = firstPart, StorylineIndex = storylineIndex + 1 });
                                var isGap = StorylineModel.IsGap(storylineIndex);
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = insertionResult,
                                    AffectsLayout = true,
                                    IsOverClip = true,
                                    IsTryToReplace = !isGap,
                                    StorylineClipIndex = !isGap ? storylineIndex : (storylineIndex + 1 < StorylineModel.ClipsCount ? storylineIndex + 1 : storylineIndex),
                                };
                            }

                            // Drop area is connected to a clip end point
                            if (x < rect.Right && rect.Right < y)
                            {
                                // The span straddles the clip's right edge, so the target becomes
                                // the next clip. The last clip keeps its own index.
                                var firstPart = (x - (storylineIndex > 0 ? Panel.GetRectByIndex(storylineIndex - 1).Right : 0)) * _dragFeedbackSize.Width / rect.Width;
                                var secondPart = _dragFeedbackSize.Width - firstPart;
                                insertionResult.Add(new FakeInsertionInfo { Size = secondPart, StorylineIndex = storylineIndex });
                                insertionResult.Add(new FakeInsertionInfo { Size = firstPart, StorylineIndex = storylineIndex + 1 });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = insertionResult,
                                    AffectsLayout = true,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex + 1 < StorylineModel.ClipsCount ? storylineIndex + 1 : storylineIndex,
                                };
                            }

                            // Drop area is in the space after a clip
                            if (x > rect.Right && storylineIndex < StorylineModel.ClipsCount - 1)
                            {
                                // Matches only when the span lies wholly in the space between this
                                // clip and the next. The two preview parts are then placed before
                                // the next two indexes. This case is skipped for the last clip
                                // because of the ClipsCount - 1 bound.
                                if (Panel.GetRectByIndex(storylineIndex + 1).Left > y)
                                {
                                    var firstPart = (x - rect.Right) * _dragFeedbackSize.Width / rect.Width;
                                    var secondPart = _dragFeedbackSize.Width - firstPart;
                                    insertionResult.Add(new FakeInsertionInfo { Size = secondPart, StorylineIndex = storylineIndex + 1 });
                                    insertionResult.Add(new FakeInsertionInfo { Size = firstPart, StorylineIndex = storylineIndex + 2 });
                                    return new UIStorylineDropZoneInfo()
                                    {
                                        FakeInsertions = insertionResult,
                                        AffectsLayout = true,
                                        IsOverClip = false,
                                        StorylineClipIndex = storylineIndex + 1,
                                    };
                                }
                            }
                        }

                        // No visible clip matched, so the target falls back to the last clip, or 0
                        // for an empty storyline, with no preview gaps.
                        return new UIStorylineDropZoneInfo
                        {
                            AffectsLayout = true,
                            IsOverClip = false,
                            StorylineClipIndex = StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : 0,
                        };

                    // A move always opens one gap of the full feedback width and never sets
                    // AffectsLayout, so the panel is not asked to re-lay out for a move.
                    case StorylineDragDropAction.ClipMove:
                        IList<FakeInsertionInfo> result = new List<FakeInsertionInfo>();

                        for (var storylineIndex = visibleRegionStartIndex; storylineIndex <= visibleRegionEndIndex; storylineIndex++)
                        {
                            var rect = Panel.GetRectByIndex(storylineIndex);
                            // Each clip is split at its midpoint. A left edge in the clip's first
                            // half targets this clip. A right edge in its second half targets the
                            // next clip, or this one if it is the last.
                            var middleX = rect.Left + rect.Width / 2.0;
                            if (rect.Left > y)
                            {
                                result.Add(new FakeInsertionInfo { Size = _dragFeedbackSize.Width, StorylineIndex = storylineIndex });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = result,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }
                            // For example, a clip spanning 250 to 400 has its midpoint at 325.
                            // With x of 260 the left edge lies in the first half, so the target is
                            // this clip.
                            if (middleX > x && rect.Left < x)
                            {
                                result.Add(new FakeInsertionInfo { Size = _dragFeedbackSize.Width, StorylineIndex = storylineIndex });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = result,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }
                            if (middleX < y && rect.Right > y)
                            {
                                result.Add(new FakeInsertionInfo { Size = _dragFeedbackSize.Width, StorylineIndex = storylineIndex + 1 < StorylineModel.ClipsCount ? storylineIndex + 1 : storylineIndex });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = result,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex + 1 < StorylineModel.ClipsCount ? storylineIndex + 1 : storylineIndex,
                                };
                            }
                            // Reached when the right edge lies in the first half of the clip, so
                            // the target stays this clip.
                            if (rect.Right > y && rect.Left < y)
                            {
                                result.Add(new FakeInsertionInfo { Size = _dragFeedbackSize.Width, StorylineIndex = storylineIndex });
                                return new UIStorylineDropZoneInfo()
                                {
                                    FakeInsertions = result,
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }
                        }

                        result.Add(new FakeInsertionInfo { Size = _dragFeedbackSize.Width, StorylineIndex = StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : 0 });
                        return new UIStorylineDropZoneInfo()
                        {
                            FakeInsertions = result,
                            IsOverClip = false,
                            StorylineClipIndex = StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : 0,
                        };

                    // Filters target a single clip, so the raw pointer X is used instead of the
                    // span, and no preview gaps are produced.
                    case StorylineDragDropAction.FilterInsert:
                        for (var storylineIndex = visibleRegionStartIndex; storylineIndex <= visibleRegionEndIndex; storylineIndex++)
                        {
                            var rect = Panel.GetRectByIndex(storylineIndex);
                            if (rect.Left <= p.X && rect.Right >= p.X)
                            {
                                return new UIStorylineDropZoneInfo()
                                {
                                    IsOverClip = true,
                                    StorylineClipIndex = storylineIndex,
                                };
                            }
                        }

                        return new UIStorylineDropZoneInfo
                        {
                            IsOverClip = false,
                            StorylineClipIndex = StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : 0,
                        };
                }
            }
            else
            {
                // compareX stays 0 for an action not listed, which resolves to whatever clip lies
                // at the panel's left edge.
                double compareX = 0;
                switch (action)
                {
                    case StorylineDragDropAction.ClipInsert:
                        compareX = x;
                        break;
                    case StorylineDragDropAction.ClipMove:
                        compareX = x;
                        break;
                    case StorylineDragDropAction.FilterInsert:
                        compareX = p.X;
                        break;
                }
                // Only the X coordinate matters. Y is fixed at 0 for the lookup.
                var index = Panel.TranslatePoint(new Point(compareX, 0));
                // Without animation, the replace mode follows the Shift key, and a miss
                // (uint.MaxValue) targets the last clip or 0.
                return new UIStorylineDropZoneInfo()
                {
                    IsOverClip = (index == uint.MaxValue) ? false : true,
                    IsTryToReplace = StorylineModel.KeyboardModeShift,
                    StorylineClipIndex = (index == uint.MaxValue) ? (StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : 0) : index,
                };
            }

            return UIStorylineDropZoneInfo.Invalid;
        }

        /// <summary>
        /// Collects at most useChildrenLimit visible clip elements to show as drag feedback, with
        /// the clip under the pointer always included first when it is visible.
        /// </summary>
        private UIElement CreateDragFeedback(int useChildrenLimit)
        {
            var childrenResult = new List<UIElement>(useChildrenLimit);

            var draggedCount = useChildrenLimit;

            var pointedStorylineIndex = Panel.TranslatePoint(GetMousePosition(Panel));
            var pointedElement = Panel.GetChildFromIndex(pointedStorylineIndex);
            // A missing element sets the pointed index to uint.MaxValue. An element that exists
            // but is hidden keeps its index, so the loop below skips it as well.
            if (pointedElement == null)
            {
                // To avoid duplicating an element in the for() loop below
                pointedStorylineIndex = uint.MaxValue;
            }
            else if (pointedElement.IsVisible)
            {
                childrenResult.Add(pointedElement);
                --draggedCount;
            }
            // Selected visible clips are inserted at the front, so the pointed clip ends up last.
            // For example, with a limit of 3, pointer on clip 5 and clips 2, 3 and 4 selected, the
            // list becomes 3, 2, 5 and clip 4 is left out.
            for (var storylineIndex = StorylineModel.VisibleStartIndex; storylineIndex <= StorylineModel.VisibleEndIndex && draggedCount > 0; ++storylineIndex)
            {
                // Skip index of element already added
                if (storylineIndex != pointedStorylineIndex && StorylineModel.IsSelected(storylineIndex))
                {
                    var child = Panel.GetChildFromIndex(storylineIndex);
                    if (child != null && child.IsVisible)
                    {
                        childrenResult.Insert(0, child);
                        --draggedCount;
                    }
                }
            }

            // Scaled to 2/3 around its centre to match the feedback size set on BeginDrag.
            return new DragFeedbackControl(childrenResult, 1, false)
            {
                RenderTransform = new ScaleTransform(DRAG_FEEDBACK_SCALE_RATIO, DRAG_FEEDBACK_SCALE_RATIO),
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
        }

        /// <summary>
        /// For drags of inserts (media or filters), shrinks the feedback supplied by the drag
        /// source once per drag so that it matches the panel's clip width, and records the
        /// resulting size for drop-zone maths. Moves are skipped because BeginDrag already sized
        /// their feedback.
        /// </summary>
        private void ScaleDragFeedback(StorylineDragDropAction action)
        {
            if (action == StorylineDragDropAction.ClipInsert ||
                action == StorylineDragDropAction.FilterInsert)
            {
                if (!_bOverrideDefaultDragFeedback)
                {
                    // With no attached feedback the width is zeroed, and the override flag stays
                    // clear so scaling is tried again on the next DragOver.
                    if (DragManager.AttachedDragFeedback == null)
                    {
                        _dragFeedbackSize = new Size(0, 0);
                        return;
                    }

                    _initialDragFeedbackOverrideOffset = DragManager.DragFeedbackOverrideOffset;

                    var oldDragFeedbackSize = DragManager.AttachedDragFeedback.RenderSize;
                    // The scale comes from the clip width when it is a usable number of at least
                    // 1, otherwise from the control height. For example, a clip width of 120 and a
                    // feedback width of 200 give 2/3 × 120/200 = 0.4.
                    var scaleDown = !double.IsNaN(Panel.ClipSize.Width) && Panel.ClipSize.Width >= 1 ? DRAG_FEEDBACK_SCALE_RATIO * (Panel.ClipSize.Width / oldDragFeedbackSize.Width) : DRAG_FEEDBACK_SCALE_RATIO * (_uiElement.ActualHeight / oldDragFeedbackSize.Height);
                    DragManager.AttachedDragFeedback.RenderTransform = new ScaleTransform(scaleDown, scaleDown);
                    DragManager.AttachedDragFeedback.RenderTransformOrigin = new Point(0.5, 0.5);
                    // The offset is the half-size of the unscaled element. Together with the
                    // centred scale origin, this keeps the shrunk feedback centred on the pointer.
                    DragManager.DragFeedbackOverrideOffset = new Point(oldDragFeedbackSize.Width / 2.0, oldDragFeedbackSize.Height / 2.0);
                    _bOverrideDefaultDragFeedback = true;
                    // Stores the on-screen size after scaling. Using the example above, a 200-wide
                    // feedback becomes 80 wide.
                    _dragFeedbackSize = new Size(oldDragFeedbackSize.Width * scaleDown, oldDragFeedbackSize.Height * scaleDown);
                }
            }
        }

        /// <summary>
        /// Runs when a drag ends. It puts back DragManager's saved offset and clears the flag, so
        /// the next insert drag scales its own feedback again.
        /// </summary>
        private void RestoreDragFeedbackOverride()
        {
            if (_bOverrideDefaultDragFeedback)
            {
                DragManager.DragFeedbackOverrideOffset = _initialDragFeedbackOverrideOffset;
                _initialDragFeedbackOverrideOffset = null;

                _bOverrideDefaultDragFeedback = false;
            }
        }
        /// <summary>
        /// On every DragOver that the model accepts, the drop is simulated against the current zone
        /// and the zone's preview gaps are pushed to the panel. e.IsSelfDrop marks the event so the
        /// drop manager treats the storyline as the receiver.
        /// </summary>
        private void OnStorylineDragOver(object sender, DropEventArgs e)
        {
            StorylineDragDropAction dragDropAction;

            if (StorylineModel.CanDoDrop(e.DragEventArgs.Data, false, out dragDropAction))
            {
                // The scaling must come before CreateDropZoneInfo, because the zone calculation
                // reads _dragFeedbackSize.
                ScaleDragFeedback(dragDropAction);

                var dropZoneInfo = CreateDropZoneInfo(dragDropAction);
                StorylineModel.DoDragDrop(e.DragEventArgs.Data, EditActionType.Simulate, dropZoneInfo);
                // Assigned on every pass, so a zone without gaps (null) removes the preview left
                // by the previous position.
                Panel.FakeInsertions = dropZoneInfo.FakeInsertions;
                if (dropZoneInfo.AffectsLayout)
                {
                    Panel.InvalidateLayout();
                }

                e.IsSelfDrop = true;
                e.DragEventArgs.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Recomputes the zone at the release point and applies the drop for real. It then removes
        /// the preview gaps and zeroes the feedback size for the next drag.
        /// </summary>
        private void OnStorylineDropped(object sender, DropEventArgs e)
        {
            StorylineDragDropAction dragDropAction;
            if (StorylineModel.CanDoDrop(e.DragEventArgs.Data, false, out dragDropAction))
            {
                var dropZoneInfo = CreateDropZoneInfo(dragDropAction);
                StorylineModel.DoDragDrop(e.DragEventArgs.Data, EditActionType.DoIt, dropZoneInfo);
                Panel.FakeInsertions = null;
                if (dropZoneInfo.AffectsLayout)
                {
                    Panel.InvalidateLayout();
                }
                _dragFeedbackSize = new Size(0, 0);

                e.Handled = true;
            }
        }

        /// <summary>
        /// DragLeave can be raised while the pointer is still over the control, for example when it
        /// crosses child elements. The preview is cancelled only when the pointer is outside the
        /// padded area and the model is in drag-and-drop mode.
        /// </summary>
        private void OnStorylineDragLeave(object sender, DropEventArgs e)
        {
            if (!IsInsideDragArea() && StorylineModel.IsDragDropMode)
            {
                StorylineModel.DoDragDrop(e.DragEventArgs.Data, EditActionType.Cancel, StorylineDropZoneInfo.Invalid);
                Panel.FakeInsertions = null;
                Panel.InvalidateLayout();
            }
        }

        /// <summary>
        /// Used for Escape or a cancelled drag action. It passes no data, and the preview is
        /// cleared only while the model is in drag-and-drop mode.
        /// </summary>
        private void OnStorylineCancelDrag()
        {
            if (StorylineModel != null && StorylineModel.IsDragDropMode)
            {
                StorylineModel.DoDragDrop(null, EditActionType.Cancel, StorylineDropZoneInfo.Invalid);
                Panel.FakeInsertions = null;
                Panel.InvalidateLayout();
            }
        }

        private void OnDragManagerDragEnded(object sender, DraggingEventArgs e)
        {
            RestoreDragFeedbackOverride();
        }

        /// <summary>
        /// Builds a zone from the pointer and lets the model decide. A pointer between clips passes
        /// uint.MaxValue as the index, with IsOverClip false.
        /// </summary>
        private bool StorylineCanDrag()
        {
            if (!Panel.IsVisible)
            {
                return false;
            }

            var mousePosition = GetMousePosition(Panel);
            var storylineIndex = Panel.TranslatePoint(mousePosition);
            return StorylineModel.CanDoDrag(new StorylineDropZoneInfo
            {
                IsOverClip = (storylineIndex == uint.MaxValue) ? false : true,
                StorylineClipIndex = storylineIndex
            });
        }

        void OnStorylineCanDrag(object sender, CanDragEventArgs e)
        {
            e.CanDrag = StorylineCanDrag();
        }

        /// <summary>
        /// The payload is the constant 0 under the storyline format. The format itself marks the
        /// drag as an internal storyline move.
        /// </summary>
        private IDataObject CreateStorylineMoveDataObject()
        {
            var dragDropData = new DataObject();
            DataObjectHelper.SetData(dragDropData, DragDropFormats.Storyline, 0);
            return dragDropData;
        }

        /// <summary>
        /// Starts an internal move. Nothing is set up when the pointer is not over a clip. An
        /// unselected clip becomes the only selection and only that clip is shown. An already
        /// selected clip shows up to the control's preferred number of selected clips.
        /// </summary>
        private void OnStorylineBeginDrag(object sender, DraggingEventArgs e)
        {
            var p = GetMousePosition(Panel);

            var storylineIndex = Panel.TranslatePoint(p);
            if (storylineIndex == uint.MaxValue) { return; }

            // Move feedback is 2/3 of a clip. This gives CreateDropZoneInfo a width before
            // ScaleDragFeedback runs, and ScaleDragFeedback does not run for moves.
            _dragFeedbackSize = new Size(Panel.ClipSize.Width * DRAG_FEEDBACK_SCALE_RATIO, Panel.ClipSize.Height * DRAG_FEEDBACK_SCALE_RATIO);

            // If the clip is previously not selected, then select it
            UIElement dragFeedback;
            if (!StorylineModel.IsSelected(storylineIndex))
            {
                StorylineModel.DoEditAction(
                    EditActions.StorylineSelectionSet,
                    EditActionType.DoIt,
                    new EditActionStorylineSelectionSetParameter(storylineIndex, storylineIndex, storylineIndex, SelectionType.Single));

                dragFeedback = CreateDragFeedback(1);
            }
            else
            {
                dragFeedback = CreateDragFeedback(DragFeedbackControl.PreferredMaximumNumberOfUIElements);
            }

            e.DragFeedback = dragFeedback;
            // The offset is half the unscaled clip size. DragFeedbackControl scales around its
            // centre, so this keeps the pointer at the feedback's middle.
            e.DragFeedbackOffset = new Point(Panel.ClipSize.Width / 2.0, Panel.ClipSize.Height / 2.0);
            e.DragFeedbackOpacity = DRAG_FEEDBACK_OPACITY;
            // Only Move is allowed at the source, which meets the Copy-or-Move check in
            // OnStorylineCanDrop.
            e.AllowedEffects = DragDropEffects.Move;
            e.DataObject = CreateStorylineMoveDataObject();
        }

        ////////////////////////////////////////////
        // IViewRangeConnectionPin<MTime> / INotifyPropertyChanged interface

        public Point ConnectionStart
        {
            get { return _connectionStart; }
            // The setter is private. Only NotifyConnectionChanged updates the point, and bound
            // lines are notified only on a real change.
            private set
            {
                if (!_connectionStart.Equals(value))
                {
                    _connectionStart = value;
                    OnPropertyChanged("ConnectionStart");
                }
            }
        }

        public Point ConnectionEnd
        {
            get { return _connectionEnd; }
            private set
            {
                if (!_connectionEnd.Equals(value))
                {
                    _connectionEnd = value;
                    OnPropertyChanged("ConnectionEnd");
                }
            }
        }

        /// <summary>
        /// First runs a sync callback left by CheckSyncReady, but only once the panel has no scroll
        /// request outstanding (RequestScrollToOffset is NaN). The callback is cleared before it is
        /// invoked, so it runs once. The two connection points are then recomputed from the stored
        /// time values.
        /// </summary>
        private void NotifyConnectionChanged()
        {
            if (_pendingSyncRequestCallback != null && double.IsNaN(Panel.RequestScrollToOffset))
            {
                var pendingSyncRequestCallback = _pendingSyncRequestCallback;
                _pendingSyncRequestCallback = null;
                pendingSyncRequestCallback();
            }
            // Because the evaluation is performed on the UI thread,
            // we are guaranteed that the values are constant through this method
            // Do NOT use the public properties, but use the protected fields instead
            // to indicate the validity of the data.
            ConnectionStart = TranslateValue(_connectionStartValue);
            ConnectionEnd = TranslateValue(_connectionEndValue);
        }

        private void ConnectControl()
        {
            // Disconnecting first means repeated calls never add the panel handlers twice.
            Disconnect();

            _isConnected = true;

            Panel.VisibleRangeChanged += NotifyConnectionChanged;
            Panel.LayoutUpdated += OnStorylinePanelLayoutUpdated;
            // Computes the points right away rather than waiting for the first scroll or layout
            // pass.
            NotifyConnectionChanged();
        }

        /// <summary>
        /// Removes the panel handlers and drops any waiting sync callback. Removing handlers that
        /// were never added is harmless, so this can be called at any time.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;
            _pendingSyncRequestCallback = null;

            Panel.VisibleRangeChanged -= NotifyConnectionChanged;
            Panel.LayoutUpdated -= OnStorylinePanelLayoutUpdated;
        }

        /// <summary>
        /// Layout passes can move clips without changing the visible range, so the points are
        /// recomputed on each one.
        /// </summary>
        private void OnStorylinePanelLayoutUpdated(object sender, EventArgs e)
        {
            NotifyConnectionChanged();
        }

        /// <summary>
        /// Reports whether the panel is free to sync. While a scroll request is outstanding, it
        /// keeps the callback and returns false, and NotifyConnectionChanged invokes the callback
        /// once the request clears. A later call replaces any earlier waiting callback.
        /// </summary>
        public bool CheckSyncReady(Action syncReadyCallback)
        {
            if (!double.IsNaN(Panel.RequestScrollToOffset))
            {
                _pendingSyncRequestCallback = syncReadyCallback;
                return false;
            }
            _pendingSyncRequestCallback = null;
            return true;
        }

        ///Synchronize the storyline to the storyline slave view

        public void SyncValue(MTime value, Point p)
        {
            // Scrolls the panel so that the time value sits under screen point p. Nothing happens
            // without a scroll owner. The scroll is skipped when the panel is hidden or the value
            // already maps to p's X.
            if (Panel.ScrollOwner == null) { return; }
            if (Panel.IsVisible)
            {
                var translateValue = TranslateValue(value);
                if (translateValue.X != p.X)
                {
                    // The new offset is the panel position of the time minus p's distance from the
                    // viewport's left edge. For example, a time at 1000, p at 300 in panel
                    // coordinates and a current offset of 200 give 1000 − (300 − 200) = 900.
                    Panel.ScrollOwner.ScrollToHorizontalOffset(Panel.TranslateTime(value) - (Panel.PointFromScreen(p).X - Panel.ScrollOwner.HorizontalOffset));
                    // The explicit scroll replaces any scroll request still pending, so the
                    // waiting callback is dropped and the request is marked done with NaN.
                    _pendingSyncRequestCallback = null;
                    Panel.RequestScrollToOffset = double.NaN;
                }
            }
            // Points are refreshed only while connected, since an unconnected view has no range to
            // report.
            if (_isConnected)
            {
                NotifyConnectionChanged();
            }
        }
        /// <summary>
        /// The first call connects the view and so computes the points once. The extra notify after
        /// that repeats the computation with the same values.
        /// </summary>
        public void SetConnectionRange(MTime startValue, MTime endValue)
        {
            _connectionStartValue = startValue;
            _connectionEndValue = endValue;
            if (!_isConnected)
            {
                ConnectControl();
            }
            NotifyConnectionChanged();
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether the value lies outside
        /// the visible time range.
        /// </summary>
        private Point TranslateValue(MTime value)
        {
            bool bOutOfView;
            return TranslateValue(value, out bOutOfView);
        }

        /// <summary>
        /// Returns the screen point for a time on the panel, with the X value truncated to a whole
        /// unit and Y at the panel's top. A hidden panel yields (0, 0) and is reported as out of
        /// view.
        /// </summary>
        public Point TranslateValue(MTime value, out bool bOutOfView)
        {
            bOutOfView = true;

            if (!Panel.IsVisible)
            {
                return new Point();
            }

            // Out of view means the time is before VisibleStartTime or after VisibleEndTime. The
            // point is still computed in that case.
            bOutOfView = StorylineModel.VisibleStartTime > value || StorylineModel.VisibleEndTime < value;

            return Panel.PointToScreen(new Point(Math.Truncate(Panel.TranslateTime(value)), 0));
        }
    }
}
