/*
 * Shows a storyline of clips in a templated scroll viewer and items panel and binds to a storyline
 * model taken from the DataContext. It keeps the visible-range properties (indices and times) in
 * step with scrolling in both directions. When the user scrolls, OnScrollChanged writes those
 * properties while IsExternalScrollingDisabled is set, so their change callbacks do not scroll
 * back. When a caller sets one of them, its callback converts it to a pixel offset through
 * RequestScrollToOffset and scrolls the viewer. Drag and drop, clipboard commands and key state go
 * to the model as edit actions, simulated drops and keyboard-mode flags. OnApplyTemplate must have
 * found the panel before layout or input handlers run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Storyline list box.
    /// </summary>
    internal class StorylineListBox : UserControl, IModelChangeTrackerTarget<StorylineListBox>
    {
        /// <summary>
        /// Margin in device-independent units used by IsInsideDragArea. A point within 5 of any
        /// edge of the control counts as outside. For example, with a control 400 wide, X must lie
        /// strictly between 5 and 395.
        /// </summary>
        private const double INTERNAL_DROPAREA_PADDING = 5.0;

        /// <summary>
        /// Set from the PART_ScrollViewer template part. While it is null, the viewport helpers
        /// fall back to this control's ActualWidth and ActualHeight and an offset of 0, and scroll
        /// requests do nothing.
        /// </summary>
        private ScrollViewer      _scrollOwner;
        /// <summary>
        /// The PART_ItemsPanel template part. It does every point-to-index and time-to-pixel
        /// translation, and the handlers that use it expect OnApplyTemplate to have set it.
        /// </summary>
        private IStorylinePanel   _panel;
        /// <summary>
        /// Keeps OnLoaded from adding the static event subscriptions twice when Loaded fires again
        /// before Unloaded.
        /// </summary>
        private bool              _isLoaded;
        /// <summary>
        /// Scaled size of the current drag feedback. CreateDropZoneInfo uses its width as a span
        /// centred on the mouse. It is set when a drag begins or when an insert override is built,
        /// and reset to zero after a drop.
        /// </summary>
        private Size              _dragFeedbackSize;
        /// <summary>
        /// True while this control has replaced the drag manager's feedback for an insert drag, so
        /// DragOver does not rebuild the override on every call.
        /// </summary>
        private bool              _bOverrideDefaultDragFeedback;
        /// <summary>
        /// Drag manager feedback and offset captured just before CheckCreateDragFeedbackOverride
        /// replaces them; cleared again by CheckRemoveDragFeedbackOverride.
        /// </summary>
        private UIElement         _initialDragFeedbackOverride;
        private Point?            _initialDragFeedbackOverrideOffset;

        /// <summary>
        /// Bound to StorylineCanDrag in the constructor and exposed through CanDragCallback.
        /// </summary>
        private readonly Func<bool>                         _canDragCallback;

        /// <summary>
        /// The drop, drag and clipboard managers are created in the constructor, which also wires
        /// every one of their events to handlers in this class.
        /// </summary>
        private readonly DropManager                        _dropManager;
        private readonly DragManager                        _dragManager;
        private readonly ClipboardManager                   _clipboardManager;
        /// <summary>
        /// Calls OnStorylineModelPropertyChanged when the tracked model raises property changes.
        /// </summary>
        private readonly ModelChangeTracker<StorylineListBox> _storylineModelTracker;

        // Keyboard state change handlers. These are static event handlers for convenient global state update.
        private static event Action<object, KeyEventArgs>   KeyboardKeyStateChanged;

        /// <summary>
        /// Registered in the static constructor. The index and time properties carry change
        /// callbacks that turn a new value into a scroll request.
        /// </summary>
        public static readonly DependencyProperty DragFeedbackOpacityProperty;
        public static readonly DependencyProperty DragFeedbackScaleRatioProperty;
        public static readonly DependencyProperty InsertionIndicatorOffsetProperty;
        public static readonly DependencyProperty ScrubberOffsetOffsetProperty;
        public static readonly DependencyProperty IsScrollingProperty;
        public static readonly DependencyProperty VisibleStartIndexProperty;
        public static readonly DependencyProperty VisibleEndIndexProperty;
        public static readonly DependencyProperty VisibleCenterIndexProperty;
        public static readonly DependencyProperty VisibleStartTimeProperty;
        public static readonly DependencyProperty VisibleEndTimeProperty;
        public static readonly DependencyProperty RequestScrollToOffsetProperty;

        /// <summary>
        /// Set only while OnScrollChanged rewrites the visible range. The visible-range callbacks
        /// check it, so values that come from the scroll position do not ask the viewer to scroll
        /// to where it already is.
        /// </summary>
        private bool IsExternalScrollingDisabled;

        /// <summary>
        /// Static Constructor.
        /// </summary>
        static StorylineListBox()
        {
            // Default feedback opacity is 0.7 and default scale is 2/3. OnStorylineBeginDrag,
            // CreateDragFeedback and the insert override all read them.
            DragFeedbackOpacityProperty = DependencyProperty.Register("DragFeedbackOpacity", typeof(double), typeof(StorylineListBox), new PropertyMetadata(0.7));
            DragFeedbackScaleRatioProperty = DependencyProperty.Register("DragFeedbackScaleRatio", typeof(double), typeof(StorylineListBox), new PropertyMetadata(2.0 / 3.0));

            // The offset and scrolling properties have private CLR setters.
            // InsertionIndicatorOffset and ScrubberOffset are recomputed in ArrangeOverride, and
            // ScrubberOffset also when the model's ScrubberTime changes.
            InsertionIndicatorOffsetProperty = DependencyProperty.Register("InsertionIndicatorOffset", typeof(double), typeof(StorylineListBox));
            ScrubberOffsetOffsetProperty = DependencyProperty.Register("ScrubberOffset", typeof(double), typeof(StorylineListBox));
            IsScrollingProperty = DependencyProperty.Register("IsScrolling", typeof(bool), typeof(StorylineListBox));

            // Changing any of the three indices moves the viewport: the start index goes to the
            // left edge, the end index to the right edge and the centre index to the middle.
            VisibleStartIndexProperty = DependencyProperty.Register("VisibleStartIndex", typeof(uint), typeof(StorylineListBox), new PropertyMetadata(OnVisibleStartIndexChanged));
            VisibleEndIndexProperty = DependencyProperty.Register("VisibleEndIndex", typeof(uint), typeof(StorylineListBox), new PropertyMetadata(OnVisibleEndIndexChanged));
            VisibleCenterIndexProperty = DependencyProperty.Register("VisibleCenterIndex", typeof(uint), typeof(StorylineListBox), new PropertyMetadata(OnVisibleCenterIndexChanged));

            // The time counterparts of the index properties: the start time goes to the left edge
            // and the end time to the right edge.
            VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(MTime), typeof(StorylineListBox), new PropertyMetadata(OnVisibleStartTimeChanged));
            VisibleEndTimeProperty = DependencyProperty.Register("VisibleEndTime", typeof(MTime), typeof(StorylineListBox), new PropertyMetadata(OnVisibleEndTimeChanged));

            // The default is NaN, and the callback ignores NaN, so nothing scrolls until a real
            // offset is requested. WPF raises the callback only when the value changes, so asking
            // twice for the same offset does not scroll a second time.
            RequestScrollToOffsetProperty = DependencyProperty.Register("RequestScrollToOffset", typeof(double), typeof(StorylineListBox), new PropertyMetadata(double.NaN, OnRequestScrollToOffsetChanged));

            // Class handlers with handledEventsToo set to true, so every PreviewKeyDown and
            // PreviewKeyUp on any UIElement reaches the static relay, even when another element
            // has marked the event handled.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnKeyboardKeyStateChanged), true);
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.PreviewKeyUpEvent, new KeyEventHandler(OnKeyboardKeyStateChanged), true);

            ModelChangeTracker<StorylineListBox>.Init();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StorylineListBox()
        {
            // Loaded and Unloaded attach and detach this instance from the static keyboard and
            // drag events.
            Loaded   += OnLoaded;
            Unloaded += OnUnloaded;

            _storylineModelTracker  = new ModelChangeTracker<StorylineListBox>(this, OnStorylineModelPropertyChanged);

            _canDragCallback         = StorylineCanDrag;

            _dragFeedbackSize        = new Size(0, 0);
            _bOverrideDefaultDragFeedback = false;
            _initialDragFeedbackOverrideOffset = null;

            // Drops are limited to the Storyline flag, and the manager's own drop feedback is off.
            // CanDrop and CanDropRepeated share one handler, so a repeated query runs the same
            // checks.
            _dropManager = new DropManager(this)
            {
                IsShowingDropFeedback = false,
                AllowDropFlags = DropFlags.Storyline
            };
            _dropManager.CanDrop        += OnStorylineCanDrop;
            _dropManager.CanDropRepeated += OnStorylineCanDrop;
            _dropManager.DragLeave      += OnStorylineDragLeave;
            _dropManager.DragOver       += OnStorylineDragOver;
            _dropManager.Dropped        += OnStorylineDropped;

            _dragManager = new DragManager(this);
            _dragManager.CanDrag        += OnStorylineCanDrag;
            _dragManager.BeginDrag      += OnStorylineBeginDrag;

            // Uses global activation. OnClipboardManagerActivated decides which commands are
            // enabled.
            _clipboardManager = new ClipboardManager(this, ClipboardManager.Activation.Global);
            _clipboardManager.Activated += OnClipboardManagerActivated;
            _clipboardManager.Copy      += OnCopy;
            _clipboardManager.Paste     += OnPaste;
            _clipboardManager.Cut       += OnCut;
        }

        /// <summary>
        /// Applied as the drag feedback opacity in OnStorylineBeginDrag.
        /// </summary>
        public double DragFeedbackOpacity
        {
            get { return (double)GetValue(StorylineListBox.DragFeedbackOpacityProperty); }
            set { SetValue(StorylineListBox.DragFeedbackOpacityProperty, value); }
        }

        /// <summary>
        /// Multiplies the clip size for the begin-drag feedback and serves as the base factor for
        /// the insert-drag override.
        /// </summary>
        public double DragFeedbackScaleRatio
        {
            get { return (double)GetValue(StorylineListBox.DragFeedbackScaleRatioProperty); }
            set { SetValue(StorylineListBox.DragFeedbackScaleRatioProperty, value); }
        }

        /// <summary>
        /// Pixel position of the model's insert index, relative to this control, taken from the
        /// start time of that clip.
        /// </summary>
        public double InsertionIndicatorOffset
        {
            get { return (double)GetValue(StorylineListBox.InsertionIndicatorOffsetProperty); }
            private set { SetValue(StorylineListBox.InsertionIndicatorOffsetProperty, value); }
        }

        /// <summary>
        /// Pixel position of the model's scrubber time, relative to this control.
        /// </summary>
        public double ScrubberOffset
        {
            get { return (double)GetValue(StorylineListBox.ScrubberOffsetOffsetProperty); }
            private set { SetValue(StorylineListBox.ScrubberOffsetOffsetProperty, value); }
        }

        public bool IsScrolling
        {
            get { return (bool)GetValue(StorylineListBox.IsScrollingProperty); }
            private set { SetValue(StorylineListBox.IsScrollingProperty, value); }
        }

        /// <summary>
        /// UpdateVisibleRange writes this from the scroll position. A caller that sets it scrolls
        /// so that the start of this clip sits at the left edge.
        /// </summary>
        public uint VisibleStartIndex
        {
            get { return (uint)GetValue(StorylineListBox.VisibleStartIndexProperty); }
            set { SetValue(StorylineListBox.VisibleStartIndexProperty, value); }
        }

        /// <summary>
        /// Converts the clip's start time to a pixel offset and requests a scroll there. For
        /// example, a clip starting at 640 px gives offset 640.
        /// </summary>
        private static void OnVisibleStartIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as StorylineListBox;
            if (self != null && !self.IsExternalScrollingDisabled)
            {
                MTime time = self.StorylineModel.GetStart(self.VisibleStartIndex);
                self.RequestScrollToOffset = self.TranslateTime(time);
            }
        }

        public uint VisibleEndIndex
        {
            get { return (uint)GetValue(StorylineListBox.VisibleEndIndexProperty); }
            set { SetValue(StorylineListBox.VisibleEndIndexProperty, value); }
        }

        /// <summary>
        /// Aligns the end of the clip with the right edge: the offset is the end pixel minus the
        /// viewport width. A clip ending at 1200 px in a 500 px viewport gives offset 700.
        /// </summary>
        private static void OnVisibleEndIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as StorylineListBox;
            // Skipped when the model has no clips, so GetStart and GetDuration are only asked for
            // an index that can exist.
            if (self != null && !self.IsExternalScrollingDisabled && self.StorylineModel.ClipsCount > 0)
            {
                MTime time = self.StorylineModel.GetStart(self.VisibleEndIndex) + self.StorylineModel.GetDuration(self.VisibleEndIndex);
                self.RequestScrollToOffset = self.TranslateTime(time) - self.ViewportWidth;
            }
        }
        public uint VisibleCenterIndex
        {
            get { return (uint)GetValue(StorylineListBox.VisibleCenterIndexProperty); }
            set { SetValue(StorylineListBox.VisibleCenterIndexProperty, value); }
        }

        /// <summary>
        /// Centres the clip: the offset is the clip's midpoint pixel minus half the viewport. A
        /// clip spanning 800 to 1000 px in a 400 px viewport has midpoint 900 and gives offset 700.
        /// </summary>
        private static void OnVisibleCenterIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as StorylineListBox;
            if (self != null && !self.IsExternalScrollingDisabled && self.StorylineModel.ClipsCount > 0)
            {
                MTime time = self.StorylineModel.GetStart(self.VisibleCenterIndex) + self.StorylineModel.GetDuration(self.VisibleCenterIndex) / 2;
                self.RequestScrollToOffset = self.TranslateTime(time) - self.ViewportWidth / 2;
            }
        }

        public MTime VisibleStartTime
        {
            get { return (MTime)GetValue(StorylineListBox.VisibleStartTimeProperty); }
            set { SetValue(StorylineListBox.VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// Puts the given time at the left edge of the viewport.
        /// </summary>
        private static void OnVisibleStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as StorylineListBox;
            if (self != null && !self.IsExternalScrollingDisabled)
            {
                self.RequestScrollToOffset = self.TranslateTime(self.VisibleStartTime);
            }
        }

        public MTime VisibleEndTime
        {
            get { return (MTime)GetValue(StorylineListBox.VisibleEndTimeProperty); }
            set { SetValue(StorylineListBox.VisibleEndTimeProperty, value); }
        }

        /// <summary>
        /// Puts the given time at the right edge, by subtracting the viewport width from its pixel
        /// position.
        /// </summary>
        private static void OnVisibleEndTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as StorylineListBox;
            if (self != null && !self.IsExternalScrollingDisabled)
            {
                self.RequestScrollToOffset = self.TranslateTime(self.VisibleEndTime) - self.ViewportWidth;
            }
        }

        /// <summary>
        /// Every externally driven visible-range change passes through this property before it
        /// reaches the scroll viewer.
        /// </summary>
        public double RequestScrollToOffset
        {
            get { return (double)GetValue(StorylineListBox.RequestScrollToOffsetProperty); }
            private set { SetValue(StorylineListBox.RequestScrollToOffsetProperty, value); }
        }

        /// <summary>
        /// NaN means no pending request. Any other new value scrolls the viewer to that horizontal
        /// offset.
        /// </summary>
        private static void OnRequestScrollToOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as StorylineListBox;
            if (!double.IsNaN(self.RequestScrollToOffset))
            {
                self.RequestScrollToHorizontalOffset(self.RequestScrollToOffset);
            }
        }

        private void RequestScrollToHorizontalOffset(double offset)
        {
            if (_scrollOwner != null)
            {
                _scrollOwner.ScrollToHorizontalOffset(offset);
            }
        }

        /// <summary>
        /// Inclusive count, so start 2 and end 6 give 5. The unsigned subtraction expects the end
        /// index to be at least the start index.
        /// </summary>
        private uint VisibleClipsCount { get { return VisibleEndIndex - VisibleStartIndex + 1; } }

        /// <summary>
        /// These helpers read the scroll viewer when there is one. Otherwise the viewport is the
        /// whole control and the offsets are 0.
        /// </summary>
        private double ViewportWidth { get { return _scrollOwner != null ? _scrollOwner.ViewportWidth : ActualWidth; } }

        private double ViewportHeight { get { return _scrollOwner != null ? _scrollOwner.ViewportHeight : ActualHeight; } }

        private double HorizontalOffset { get { return _scrollOwner != null ? _scrollOwner.HorizontalOffset : 0; } }

        private double VerticalOffset { get { return _scrollOwner != null ? _scrollOwner.VerticalOffset : 0; } }

        #region IModelChangeTrackerTarget<StorylineListBox> Members

        /// <summary>
        /// Part of the tracker-target interface. It returns the delegate bound to StorylineCanDrag.
        /// </summary>
        public Func<bool> CanDragCallback { get { return _canDragCallback; } }

        public ModelChangeTracker<StorylineListBox> ChangeTracker { get { return _storylineModelTracker; } }

        #endregion

        #region Control overrides

        /// <summary>
        /// Looks up both template parts. When a scroll viewer exists, it hands the viewer to the
        /// panel and subscribes to its scroll changes, which expects the template to supply the
        /// panel as well.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _panel = Template.FindName("PART_ItemsPanel", this) as IStorylinePanel;
            _scrollOwner = Template.FindName("PART_ScrollViewer", this) as ScrollViewer;

            if (_scrollOwner != null)
            {
                _panel.ScrollOwner = _scrollOwner;
                _scrollOwner.ScrollChanged += OnScrollChanged;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The model is whatever DataContext holds, cast to the internal interface. It is null for
        /// any other DataContext, and most handlers here read it directly.
        /// </summary>
        protected IStorylineModelInternal StorylineModel { get { return DataContext as IStorylineModelInternal; } }
        #endregion

        #region Event handlers

        /// <summary>
        /// Reacts only to the two property names below. Other model changes are ignored here.
        /// </summary>
        private void OnStorylineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // When the model enters logical drag mode while the left button is down, the clip
                // under the mouse becomes the single selection if it is not already selected, so
                // the drag carries that clip. The panel returns uint.MaxValue when no clip lies
                // under the point.
                case "IsLogicalDragMode":
                    if (StorylineModel.IsLogicalDragMode && Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        uint index = _panel.TranslatePoint(GetPanelMousePosition());
                        if (index != uint.MaxValue && !StorylineModel.IsSelected(index))
                        {                        
                            StorylineModel.DoEditAction(
                                EditActions.StorylineSelectionSet,
                                EditActionType.DoIt,
                                new EditActionStorylineSelectionSetParameter(
                                    index,
                                    index,
                                    index,
                                    SelectionType.Single
                                )
                            );
                        }
                    }
                    break;

                // Keeps the scrubber line at the pixel position of the model's scrubber time.
                case "ScrubberTime":
                    ScrubberOffset = _panel.TranslateTime(StorylineModel.ScrubberTime, this);
                    break;
            }
        }

        /// <summary>
        /// Recomputed on every arrange so both indicator offsets follow any layout change that
        /// shifts the panel's time-to-pixel mapping.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            ScrubberOffset = _panel.TranslateTime(StorylineModel.ScrubberTime, this);
            InsertionIndicatorOffset = _panel.TranslateTime(StorylineModel.GetStart(StorylineModel.InsertStorylineIndex), this);
            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Translates the viewport's left and right edges into clip indices, then clamps the result
        /// and derives the dependent values.
        /// </summary>
        private void UpdateVisibleRange()
        {
            VisibleStartIndex = _panel.TranslatePoint(new Point(HorizontalOffset, 0));
            VisibleEndIndex = _panel.TranslatePoint(new Point(HorizontalOffset + ViewportWidth, 0));
            ConstraintVisibleRange();
        }

        /// <summary>
        /// Clamps the end index to the last clip, then sets the centre and the time range. For
        /// example, with 8 clips and a right edge past the last clip, the end becomes 7. For start
        /// 4 and end 10, the count is 7 and the centre is 10 - 3 = 7.
        /// </summary>
        private void ConstraintVisibleRange()
        {
            if (VisibleEndIndex > StorylineModel.ClipsCount - 1)
            {
                VisibleEndIndex = StorylineModel.ClipsCount - 1;
            }
            VisibleCenterIndex = VisibleEndIndex - VisibleClipsCount / 2;

            // The time range runs from the start of the first visible clip to the end of the last.
            VisibleStartTime = StorylineModel.GetStart(VisibleStartIndex);
            VisibleEndTime = StorylineModel.GetStart(VisibleEndIndex) + StorylineModel.GetDuration(VisibleEndIndex);
        }

        /// <summary>
        /// When the extent height changes, the horizontal extent is rescaled, so the offset is
        /// scaled by the same factor to keep the same relative position. For example, an extent
        /// that grows from 1500 to 2000 with offset 300 gives 2000 / 1500 × 300 = 400.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ExtentHeightChange != 0)
            {
                // Only when the same event did not also scroll horizontally. ExtentWidth must
                // exceed ExtentWidthChange so the old width used as the divisor is positive.
                if (e.HorizontalChange == 0 && e.ExtentWidth > 0 && e.ExtentWidth > e.ExtentWidthChange)
                {
                    double scrollOffset = e.ExtentWidth / (e.ExtentWidth - e.ExtentWidthChange) * e.HorizontalOffset;
                    ScrollToHorizontalOffset(scrollOffset, true);
                }

                // Re-runs ArrangeOverride so the scrubber and insertion offsets match the resized
                // clips.
                InvalidateArrange();
            }

            // Suppresses the visible-range callbacks while the properties are written from the
            // actual scroll position, then re-enables them.
            IsExternalScrollingDisabled = true;
            UpdateVisibleRange();
            IsExternalScrollingDisabled = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }

            // Subscriptions to static events keep this instance reachable, so OnUnloaded removes
            // both of them.
            KeyboardKeyStateChanged += OnKeyStateChanged;
            DragManager.QueryContinueDrag += OnDragManagerQueryContinueDrag;

            _isLoaded = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;

            KeyboardKeyStateChanged -= OnKeyStateChanged;
            DragManager.QueryContinueDrag -= OnDragManagerQueryContinueDrag;
        }

        /// <summary>
        /// Copy and cut are always offered. Paste is offered only when the activation carries a
        /// data object.
        /// </summary>
        private void OnClipboardManagerActivated(object sender, ClipboardEventArgs e)
        {
            _clipboardManager.CanCopy = true;
            _clipboardManager.CanCut = true;
            _clipboardManager.CanPaste = e.DataObject != null;
        }

        /// <summary>
        /// After a cut or copy, paste availability is taken from the model rather than from the
        /// system clipboard.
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

        private void OnPaste(object sender, ClipboardEventArgs e)
        {
            StorylineModel.DoEditAction(EditActions.SELECTION_PASTE);
        }

        /// <summary>
        /// Relays every class-handled key event to all loaded instances subscribed to the static
        /// event.
        /// </summary>
        private static void OnKeyboardKeyStateChanged(object sender, KeyEventArgs e)
        {
            if (KeyboardKeyStateChanged != null)
            {
                KeyboardKeyStateChanged(sender, e);
            }
        }

        /// <summary>
        /// Ignores auto-repeat of system keys. Insert, whether plain or arriving as a system key
        /// with Alt held, sets insert mode for as long as it is down. The Alt, Control and Shift
        /// flags are refreshed from Keyboard.Modifiers on every key event.
        /// </summary>
        private void OnKeyStateChanged(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.IsRepeat)
            {
                return;
            }

            ModifierKeys modifiers = Keyboard.Modifiers;
            // The && binds tighter than ||, so this reads as a system Insert or a plain Insert.
            if (e.Key == Key.System && e.SystemKey == Key.Insert || e.Key == Key.Insert)
            {
                StorylineModel.KeyboardModeIns = e.IsDown;
            }
            StorylineModel.KeyboardModeAlt = (modifiers & ModifierKeys.Alt) > 0;
            StorylineModel.KeyboardModeControl = (modifiers & ModifierKeys.Control) > 0;
            StorylineModel.KeyboardModeShift = (modifiers & ModifierKeys.Shift) > 0;
        }

        /// <summary>
        /// Marks the event handled, so no context menu opens while the model is protected or in
        /// static trim mode.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (StorylineModel.IsProtected || StorylineModel.IsStaticTrimMode)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// During a drag, the modifier flags come from the drag's key states. Escape or a cancel
        /// action makes the model cancel the drag.
        /// </summary>
        private void OnDragManagerQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            StorylineModel.KeyboardModeAlt = (e.KeyStates & DragDropKeyStates.AltKey) > 0;
            StorylineModel.KeyboardModeControl = (e.KeyStates & DragDropKeyStates.ControlKey) > 0;
            StorylineModel.KeyboardModeShift = (e.KeyStates & DragDropKeyStates.ShiftKey) > 0;

            if (e.EscapePressed || e.Action == DragAction.Cancel)
            {
                OnStorylineCancelDrag();
            }
        }

        private Point GetMousePosition(Visual relativeTo)
        {
            return MouseUtil.GetPosition(relativeTo);
        }

        private Point GetPanelMousePosition()
        {
            return GetMousePosition(_panel as Visual);
        }

        /// <summary>
        /// Strict comparisons against this control's size inset by the padding. A point on the
        /// margin counts as outside.
        /// </summary>
        private bool IsInsideDragArea(Point p)
        {
            return
                p.X > INTERNAL_DROPAREA_PADDING && p.Y > INTERNAL_DROPAREA_PADDING &&
                p.X < ActualWidth - INTERNAL_DROPAREA_PADDING &&
                p.Y < ActualHeight - INTERNAL_DROPAREA_PADDING;
        }

        /// <summary>
        /// Chooses the clip index a drag targets. Without media it targets index 0, not over a
        /// clip. Otherwise it uses a span as wide as the feedback, centred on the mouse. For
        /// example, feedback 120 wide at x 300 gives a span from 240 to 360.
        /// </summary>
        private StorylineDropZoneInfo CreateDropZoneInfo(StorylineDragDropAction action)
        {
            if (StorylineModel.IsMediaPresent == false)
            {
                return new StorylineDropZoneInfo { IsOverClip = false, StorylineClipIndex = 0 };
            }

            Point panelPt = GetPanelMousePosition();

            double left = panelPt.X - _dragFeedbackSize.Width / 2;
            double right = panelPt.X + _dragFeedbackSize.Width / 2;

            // In animated mode, it scans the rectangles of the model's visible clips. Otherwise it
            // asks the panel to translate a single point.
            if (StorylineModel.IsAnimated)
            {
                uint startIndex = StorylineModel.VisibleStartIndex;
                uint endIndex = StorylineModel.VisibleEndIndex;

                switch (action)
                {
                    // The tests run in order and the first clip that matches wins. A span past the
                    // left edge takes the first visible clip. A left clip edge inside the span, or
                    // a span lying wholly inside the clip, replaces the clip, but a gap targets
                    // the next clip. A right clip edge inside the span inserts after the clip. For
                    // example, a clip from 200 to 400 with a span from 240 to 360 is replaced.
                    case StorylineDragDropAction.ClipInsert:
                        for (uint i = startIndex; i <= endIndex; i++)
                        {
                            Rect rect = _panel.GetRectByIndex(i);

                            if (left < 0)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = i };
                            }

                            if (rect.Left > left && rect.Left < right)
                            {
                                if (StorylineModel.IsGap(i))
                                {
                                    // A gap is never replaced. The target moves to the next clip,
                                    // or stays on the gap when it is the last item.
                                    return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = (i + 1 < StorylineModel.ClipsCount ? i + 1 : i) };
                                }
                                else
                                {
                                    return new StorylineDropZoneInfo { IsOverClip = true, IsTryToReplace = true, StorylineClipIndex = i };
                                }
                            }

                            // Is drop zone within the clip?.
                            if (rect.Left <= left && rect.Right >= right)
                            {
                                if (StorylineModel.IsGap(i))
                                {
                                    return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = (i + 1 < StorylineModel.ClipsCount ? i + 1 : i) };
                                }
                                else
                                {
                                    return new StorylineDropZoneInfo { IsOverClip = true, IsTryToReplace = true, StorylineClipIndex = i };
                                }
                            }

                            if (left < rect.Right && rect.Right < right)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = (i + 1 < StorylineModel.ClipsCount ? i + 1 : i) };
                            }
                        }
                        // When no visible clip matches, the drop is not over a clip and targets
                        // the last index, or 0 when there are no clips.
                        return new StorylineDropZoneInfo { IsOverClip = false, StorylineClipIndex = (StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : (uint)0) };

                    // Compares the span against each clip's centre. For example, a clip from 200
                    // to 400 (centre 300) with a span from 250 to 370: its left edge 200 is not
                    // past 370, the centre 300 is past 250 and 200 is left of 250, so it targets
                    // that clip.
                    case StorylineDragDropAction.ClipMove:
                        for (uint i = startIndex; i <= endIndex; i++)
                        {
                            Rect rect = _panel.GetRectByIndex(i);
                            double center = rect.Left + rect.Width / 2;

                            if (rect.Left > right)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = i };
                            }

                            if (center > left && rect.Left < left)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = i };
                            }

                            if (center < right && rect.Right > right)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = (i + 1 < StorylineModel.ClipsCount ? i + 1 : i) };
                            }

                            if (rect.Right > right && rect.Left < right)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = i };
                            }
                        }
                        return new StorylineDropZoneInfo { IsOverClip = false, StorylineClipIndex = (StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : (uint)0) };

                    // Filters target the clip under the mouse point itself, not the feedback span.
                    case StorylineDragDropAction.FilterInsert:
                        for (uint i = startIndex; i <= endIndex; i++)
                        {
                            Rect rect = _panel.GetRectByIndex(i);
                            if (rect.Left <= panelPt.X && rect.Right >= panelPt.X)
                            {
                                return new StorylineDropZoneInfo { IsOverClip = true, StorylineClipIndex = i };
                            }
                        }
                        return new StorylineDropZoneInfo { IsOverClip = false, StorylineClipIndex = (StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : (uint)0) };


                    default:
                        return StorylineDropZoneInfo.Invalid;
                }
            }
            else
            {
                // Clip actions translate the span's left edge and filters translate the mouse X.
                // Shift requests a replace. Any other action translates point 0.
                double p = 0;
                switch (action)
                {
                    case StorylineDragDropAction.ClipInsert:
                    case StorylineDragDropAction.ClipMove:
                        p = left;
                        break;

                    case StorylineDragDropAction.FilterInsert:
                        p = panelPt.X;
                        break;
                }

                // uint.MaxValue means no clip lies at the point, so the drop falls back to the
                // last index, or 0 when there are no clips.
                uint index = _panel.TranslatePoint(new Point(p, 0));
                return new StorylineDropZoneInfo
                {
                    IsOverClip = index != uint.MaxValue,
                    IsTryToReplace = StorylineModel.KeyboardModeShift,
                    StorylineClipIndex = index != uint.MaxValue ? index : (StorylineModel.ClipsCount > 0 ? StorylineModel.ClipsCount - 1 : (uint)0)
                };
            }
        }

        /// <summary>
        /// Done once per insert drag: it swaps the drag manager's feedback for a scaled copy of the
        /// attached feedback. Without a usable clip width (NaN or below 1), the scale follows the
        /// control height; otherwise it follows the clip width. For example, ratio 2/3, clip width
        /// 150 and feedback width 300 give a scale of 1/3, so the feedback becomes 100 wide.
        /// </summary>
        private void CheckCreateDragFeedbackOverride(StorylineDragDropAction action)
        {
            if (action == StorylineDragDropAction.ClipInsert || action == StorylineDragDropAction.FilterInsert)
            {
                if (!_bOverrideDefaultDragFeedback)
                {
                    _initialDragFeedbackOverride = DragManager.DragFeedbackOverride;
                    _initialDragFeedbackOverrideOffset = DragManager.DragFeedbackOverrideOffset;

                    Size feedbackSize = DragManager.AttachedDragFeedback.RenderSize;
                    double scaleRatio = (double.IsNaN(this._panel.ClipSize.Width) || this._panel.ClipSize.Width < 1)
                        ? (this.DragFeedbackScaleRatio * (this.ActualHeight / feedbackSize.Height)) :
                        (this.DragFeedbackScaleRatio * (this._panel.ClipSize.Width / feedbackSize.Width));

                    DragManager.DragFeedbackOverride = new DragFeedbackControl(DragManager.AttachedDragFeedback)
                    {
                        RenderTransform = new ScaleTransform(scaleRatio, scaleRatio),
                        RenderTransformOrigin = new Point(0.5, 0.5),
                    };
                    // The scale is applied about the centre, so the centre of the scaled copy
                    // stays at half the unscaled size, which this offset uses.
                    DragManager.DragFeedbackOverrideOffset = new Point((feedbackSize.Width) / 2, (feedbackSize.Height) / 2);
                    _bOverrideDefaultDragFeedback = true;
                    // Stores the scaled size so CreateDropZoneInfo sizes its span to what is
                    // drawn.
                    _dragFeedbackSize = new Size(feedbackSize.Width * scaleRatio, feedbackSize.Height * scaleRatio);
                }
            }
        }

        /// <summary>
        /// Clears the captured override values and the flag, so the next insert drag builds a fresh
        /// override.
        /// </summary>
        private void CheckRemoveDragFeedbackOverride()
        {
            if (_bOverrideDefaultDragFeedback)
            {
                _initialDragFeedbackOverride = null;
                _initialDragFeedbackOverrideOffset = null;
                _bOverrideDefaultDragFeedback = false;
            }
        }

        /// <summary>
        /// Puts the visible clip under the mouse in the list first, then inserts visible selected
        /// clips at the front, so the mouse clip ends up last. The total stays within the limit.
        /// With a limit of 1 and a visible mouse clip, only that clip is shown.
        /// </summary>
        private UIElement CreateDragFeedback(int useChildrenLimit)
        {
            List<UIElement> children = new List<UIElement>(useChildrenLimit);
            int usedChildrenLimit = useChildrenLimit;

            uint mouseStorylineIndex = _panel.TranslatePoint(GetPanelMousePosition());
            UIElement mouseClip = _panel.GetChildFromIndex(mouseStorylineIndex);
            if (mouseClip == null)
            {
                // When the panel has no element for the index, nothing is excluded from the
                // selected-clip pass below.
                mouseStorylineIndex = uint.MaxValue;
            }
            else if (mouseClip.IsVisible)
            {
                children.Add(mouseClip);
                --usedChildrenLimit;
            }

            // Consolidate selected clips first.

            uint visibleStartIndex = StorylineModel.VisibleStartIndex;
            uint visibleEndIndex = StorylineModel.VisibleEndIndex;

            // Walks the model's visible range and stops early once the limit is used up.
            for (uint index = visibleStartIndex; index <= visibleEndIndex && usedChildrenLimit > 0; index++)
            {
                uint clipIndex = StorylineModel.StorylineIndexToClipIndex(index);
                if (index != mouseStorylineIndex && StorylineModel.IsSelected(index))
                {
                    UIElement child = _panel.GetChildFromIndex(index);
                    if (child != null && child.IsVisible)
                    {
                        children.Insert(0, child);
                        --usedChildrenLimit;
                    }
                }
            }

            return new DragFeedbackControl(children, 1)
            {
                RenderTransform = new ScaleTransform(DragFeedbackScaleRatio, DragFeedbackScaleRatio),
                RenderTransformOrigin = new Point(0.5, 0.5),
            };
        }

        /// <summary>
        /// Refuses the drop unless the source allows copy or move, the mouse is inside the padded
        /// area and the model accepts the data.
        /// </summary>
        private void OnStorylineCanDrop(object sender, DropEventArgs e)
        {
            if ((e.DragEventArgs.AllowedEffects & (DragDropEffects.Copy | DragDropEffects.Move)) == 0)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                return;
            }

            if (!IsInsideDragArea(GetPanelMousePosition()))
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                return;
            }

            StorylineDragDropAction action;
            if (StorylineModel.CanDoDrop(e.DragEventArgs.Data, true, out action))
            {
                e.DragEventArgs.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Simulates the drop at the current zone so the model can preview it, and builds the
        /// insert feedback override on the first accepted DragOver.
        /// </summary>
        private void OnStorylineDragOver(object sender, DropEventArgs e)
        {
            StorylineDragDropAction action;
            if (StorylineModel.CanDoDrop(e.DragEventArgs.Data, false, out action))
            {
                CheckCreateDragFeedbackOverride(action);

                StorylineModel.DoDragDrop(e.DragEventArgs.Data, EditActionType.Simulate, CreateDropZoneInfo(action));
                e.IsSelfDrop = true;
                e.DragEventArgs.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Performs the drop for real at the current zone, then resets the feedback size and the
        /// override state.
        /// </summary>
        private void OnStorylineDropped(object sender, DropEventArgs e)
        {
            StorylineDragDropAction action;
            if (StorylineModel.CanDoDrop(e.DragEventArgs.Data, false, out action))
            {
                StorylineModel.DoDragDrop(e.DragEventArgs.Data, EditActionType.DoIt, CreateDropZoneInfo(action));
                _dragFeedbackSize = new Size(0, 0);
                CheckRemoveDragFeedbackOverride();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A leave event cancels the simulated drop only when the mouse is really outside the
        /// padded area. Leave events raised while the mouse is still inside are ignored.
        /// </summary>
        private void OnStorylineDragLeave(object sender, DropEventArgs e)
        {
            if (!IsInsideDragArea(GetPanelMousePosition()))
            {
                StorylineModel.DoDragDrop(e.DragEventArgs.Data, EditActionType.Cancel, StorylineDropZoneInfo.Invalid);
                CheckRemoveDragFeedbackOverride();
            }
        }

        /// <summary>
        /// Runs only when a model exists and is in drag-drop mode, so repeated cancel queries do
        /// not cancel twice.
        /// </summary>
        private void OnStorylineCancelDrag()
        {
            if (StorylineModel != null && StorylineModel.IsDragDropMode)
            {
                StorylineModel.DoDragDrop(null, EditActionType.Cancel, StorylineDropZoneInfo.Invalid);
                CheckRemoveDragFeedbackOverride();
            }
        }

        /// <summary>
        /// No drag without media. Otherwise the model decides from the clip under the mouse, and
        /// uint.MaxValue marks a drag that is not over a clip.
        /// </summary>
        private bool StorylineCanDrag()
        {
            if (StorylineModel.IsMediaPresent == false)
            {
                return false;
            }

            uint index = _panel.TranslatePoint(GetPanelMousePosition());
            return StorylineModel.CanDoDrag(new StorylineDropZoneInfo {
                IsOverClip = index != uint.MaxValue, 
                StorylineClipIndex = index });
        }

        private void OnStorylineCanDrag(object sender, CanDragEventArgs e)
        {
            e.CanDrag = StorylineCanDrag();
        }

        /// <summary>
        /// Holds only the Storyline format, with the value 0.
        /// </summary>
        private IDataObject CreateStorylineMoveDataObject()
        {
            DataObject dataObject = new DataObject();
            DataObjectHelper.SetData(dataObject, DragDropFormats.Storyline, 0);
            return dataObject;
        }

        /// <summary>
        /// Does nothing when no clip lies under the mouse, and leaves the event arguments unset.
        /// Otherwise it sizes the feedback as the clip size times the scale ratio and offers a move
        /// only.
        /// </summary>
        private void OnStorylineBeginDrag(object sender, DraggingEventArgs e)
        {
            Point p = GetPanelMousePosition();
            uint index = _panel.TranslatePoint(p);
            if (index == uint.MaxValue)
            {
                return;
            }

            _dragFeedbackSize = new Size(_panel.ClipSize.Width * DragFeedbackScaleRatio, _panel.ClipSize.Height * DragFeedbackScaleRatio);

            // Drag the current one and selected ones.
            // If current one is not selected, it is supposed to be deselect everything else first.
            UIElement dragFeedback;
            // An unselected clip becomes the single selection and is shown alone. A selected clip
            // brings along up to the preferred maximum number of selected clips.
            if (!StorylineModel.IsSelected(index))
            {
                StorylineModel.DoEditAction( 
                    EditActions.StorylineSelectionSet,
                    EditActionType.DoIt,
                    new EditActionStorylineSelectionSetParameter(
                        index,
                        index,
                        index,
                        SelectionType.Single
                    )
                );

                dragFeedback = CreateDragFeedback(1);
            }
            else
            {
                dragFeedback = CreateDragFeedback(DragFeedbackControl.PreferredMaximumNumberOfUIElements);
            }

            e.DragFeedback = dragFeedback;
            // Half the clip size, so the feedback is centred on the grab point.
            e.DragFeedbackOffset = new Point(_panel.ClipSize.Width / 2, _panel.ClipSize.Height / 2);
            e.DragFeedbackOpacity = DragFeedbackOpacity;
            e.AllowedEffects = DragDropEffects.Move;
            e.DataObject = CreateStorylineMoveDataObject();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// A hard scroll goes through SoftScrollViewer when the viewer is one. Other requests, or a
        /// plain ScrollViewer, use the normal scroll. Nothing happens without a viewer.
        /// </summary>
        public void ScrollToHorizontalOffset(double offset, bool bScrollHard)
        {
            SoftScrollViewer softScrollViewer = _scrollOwner as SoftScrollViewer;
            if (bScrollHard && softScrollViewer != null)
            {
                ((SoftScrollViewer)_scrollOwner).ScrollToHorizontalOffsetHard(offset);
            }
            else if (_scrollOwner != null)
            {
                _scrollOwner.ScrollToHorizontalOffset(offset);
            }
        }

        /// <summary>
        /// Converts a model time to a horizontal pixel position relative to this control, using the
        /// panel's mapping.
        /// </summary>
        public double TranslateTime(MTime time)
        {
            return _panel.TranslateTime(time, this);
        }
        #endregion
    }
}
