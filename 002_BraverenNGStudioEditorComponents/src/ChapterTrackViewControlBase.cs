/*
 * Shows chapter markers on a time strip as a WPF list box and lets the user drag a marker to a new
 * time, either on the strip or on an optional overlay element. A DragManager decides whether a
 * drag can start from the item under the pointer, then packs that marker into a DVDMarker data
 * object. Drag-over and drop events, from the overlay or passed on by the strip's own overrides,
 * turn the pointer's x into a time and store it as pending state. A per-frame
 * CompositionTarget.Rendering handler hands that pending time to the ChapterMarkerModel taken from
 * DataContext, previewing the move while dragging and committing it on drop. Leaving both drop
 * areas, or ending a drag without a drop, cancels the preview and removes the frame hook.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.MovieEditor;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class ChapterTrackViewControlBase : BraverenListBox
    {
        /// <summary>
        /// Only Marker and None are ever assigned to _dropType in this class; the cancel checks
        /// also accept Link and Button.
        /// </summary>
        private enum dropTypes
        {
            Marker,
            Link,
            Button,
            None
        }

        /// <summary>
        /// Registered with a default of 0 and no change callback, so setting it does not call
        /// Refresh the way the timing properties do.
        /// </summary>
        public static readonly DependencyProperty IntroVideoMarkerWidthProperty = DependencyProperty.Register(
            "IntroVideoMarkerWidth", typeof (double), typeof (ChapterTrackViewControlBase),
            new FrameworkPropertyMetadata((0.0)));

        /// <summary>
        /// A read-only dependency property: only SetMyModel, which holds the key, can set it, while
        /// outside code can still read or bind to MyModelProperty.
        /// </summary>
        private static readonly DependencyPropertyKey MyModelPropertyKey =
            DependencyProperty.RegisterReadOnly("MyModel", typeof (ChapterMarkerModel),
                                                typeof (ChapterTrackViewControlBase),
                                                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty MyModelProperty = MyModelPropertyKey.DependencyProperty;

        public double IntroVideoMarkerWidth
        {
            get { return (double) GetValue(IntroVideoMarkerWidthProperty); }
            set { SetValue(IntroVideoMarkerWidthProperty, value); }
        }

        private FrameworkElement _overlayDropControl;
        private bool _isLoaded;

        private DragManager _dragManagerItemsControl;
        private ItemsPresenter _itemsPresenter;

        public FrameworkElement OverlayDropControl
        {
            get { return _overlayDropControl; }
            // Handlers are wired here only if the control is already loaded; otherwise OnLoaded
            // wires them later through the same method.
            set
            {
                _overlayDropControl = value;
                _overlayDropControl.AllowDrop = true;
                SetupDropManagerForOverlay();
            }
        }

        public ChapterMarkerModel MyModel
        {
            get { return (ChapterMarkerModel) GetValue(MyModelProperty); }
        }

        private void SetMyModel(ChapterMarkerModel value)
        {
            SetValue(MyModelPropertyKey, value);
        }

        #region Chapter battling

        /// <summary>
        /// Each item is wrapped in a ChapterTrackListBoxItem, which is the type
        /// GetChapterListItemAtPosition walks up to when it looks for the marker under the pointer.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ChapterTrackListBoxItem();
        }

        /// <summary>
        /// The drag handlers and the frame handler share this state: _receiveDragOver marks a
        /// position the next frame has not yet applied, _dragOverItem and _dragOverTime hold that
        /// position, and _commit marks it as the final drop, not a preview.
        /// </summary>
        private bool _receiveDragOver;
        private IChapterMarkerItem _dragOverItem;
        private MTime _dragOverTime;
        /// <summary>
        /// Holds the last time the frame handler applied. HookRendering resets it to Unassigned so
        /// that the first frame of a new hook always reaches the model.
        /// </summary>
        private MTime _prevDragOverTime = MTime.Unassigned;
        private bool _commit;
        private dropTypes _dropType = dropTypes.None;

        #endregion // Chapter battling

        #region <Layout // Timing>

        public double VisibleStartTime
        {
            get { return (double) GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// The visible window runs from VisibleStartTime to VisibleStartTime + VisibleTimespan
        /// across the control's width. A change to either property redraws the control through
        /// OnTimingChanged.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof (double), typeof (ChapterTrackViewControlBase),
                                        new FrameworkPropertyMetadata((0.0),
                                                                      FrameworkPropertyMetadataOptions.None,
                                                                      OnTimingChanged));

        public double VisibleTimespan
        {
            get { return (double) GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof (double), typeof (ChapterTrackViewControlBase),
                                        new FrameworkPropertyMetadata((10.0),
                                                                      FrameworkPropertyMetadataOptions.None,
                                                                      OnTimingChanged));

        public double PlayerPos
        {
            get { return (double) GetValue(PlayerPosProperty); }
            set { SetValue(PlayerPosProperty, value); }
        }

        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register("PlayerPos", typeof (double), typeof (ChapterTrackViewControlBase),
                                        new FrameworkPropertyMetadata((0.0),
                                                                      FrameworkPropertyMetadataOptions.None,
                                                                      OnPlayerPositionChanged));

        #endregion // <Layout // Timing>

        /// <summary>
        /// Marker dragging is driven by the DragManager created here. Its CanDrag, BeginDrag and
        /// EndDrag events decide whether a drag may start, set it up, and clean up after it.
        /// </summary>
        public ChapterTrackViewControlBase() : base(false)
        {
            DataContextChanged += OnDataContextChanged;

            AllowDropFlags = DropFlags.Copy;
            AllowDragFlags = DragFlags.None;
            _dragManagerItemsControl = new DragManager(this);
            _dragManagerItemsControl.CanDrag += OnMarkerCanDrag;
            _dragManagerItemsControl.BeginDrag += OnMarkerBeginDrag;
            _dragManagerItemsControl.EndDrag += OnMarkerEndDrag;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded can be raised again after Unloaded. The flag, which OnUnloaded clears, keeps
            // the overlay wiring tied to the loaded state.
            if (_isLoaded) return;

            _isLoaded = true;

            SetupDropManagerForOverlay();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // MyModel follows DataContext only when it is a ChapterMarkerModel. Any other value
            // gives null, which blocks new drags in OnMarkerCanDrag and skips every model call.
            if (e.NewValue is ChapterMarkerModel)
            {
                SetMyModel(e.NewValue as ChapterMarkerModel);
            }
            else
            {
                SetMyModel(null);
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnHookRendering();
            _isLoaded = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no PART_ItemsPresenter this stays null, so
            // GetChapterListItemAtPosition finds no item and no marker drag can start.
            _itemsPresenter = Template.FindName("PART_ItemsPresenter", this) as ItemsPresenter;
        }

        private void SetupDropManagerForOverlay()
        {
            // Called both from the OverlayDropControl setter and from OnLoaded. Removing each
            // handler before adding it keeps a single subscription however often this runs, and
            // passing true still delivers drag events that another element has already marked
            // handled.
            if (!_isLoaded) return;

            if (OverlayDropControl != null)
            {
                OverlayDropControl.RemoveHandler(DragOverEvent, new DragEventHandler(OnOverlayDropControl_DragOver));
                OverlayDropControl.RemoveHandler(DropEvent, new DragEventHandler(OnOverlayDropControl_Drop));
                OverlayDropControl.AddHandler(DragOverEvent, new DragEventHandler(OnOverlayDropControl_DragOver), true);
                OverlayDropControl.AddHandler(DropEvent, new DragEventHandler(OnOverlayDropControl_Drop), true);
            }
        }

        protected override void OnCanDrop(object sender, DropEventArgs e)
        {
            if (IsDropMarker(e.DragEventArgs.Data))
            {
                e.DragEventArgs.Effects = DragDropEffects.Link;
            }
        }

        /// <summary>
        /// Drag events on the strip itself go through the same handlers as the overlay, so both
        /// surfaces store pending state in the same way.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            OnOverlayDropControl_DragOver(this, e);
        }

        protected override void OnDropped(object sender, DropEventArgs e)
        {
            OnOverlayDropControl_Drop(this, e.DragEventArgs);
        }

        private void OnMarkerCanDrag(object sender, CanDragEventArgs e)
        {
            // When the press lands on a marker item and a model is present, the drag is allowed
            // and the event is marked handled; a press anywhere else is refused.
            var Position = e.MouseButtonEventArgs.GetPosition(this);
            e.WantNoDragEvent = true;
            ChapterTrackListBoxItem ListBoxItem;
            IChapterMarkerItem ListItem = GetChapterListItemAtPosition(Position, out ListBoxItem);
            if (ListItem != null && MyModel != null)
            {
                e.CanDrag = true;
                e.Handled = true;
            }
            else
            {
                e.CanDrag = false;
            }
        }

        private void OnMarkerBeginDrag(object sender, DraggingEventArgs e)
        {
            var Position = e.StartPoint;
            ChapterTrackListBoxItem ListBoxItem;
            IChapterMarkerItem ListItem = GetChapterListItemAtPosition(Position, out ListBoxItem);
            if (ListItem != null)
            {
                var itemContainerGenerator = this.ItemContainerGenerator;
                // The drag feedback is built from the first visual child of the item's content
                // presenter. The press point is translated into that element's coordinates so the
                // feedback keeps the same grab offset under the pointer.
                ContentPresenter container =
                    VisualTree.FindAssignableChild<ContentPresenter>(ListBoxItem);
                UIElement element = VisualTreeHelper.GetChild(container, 0) as UIElement;
                if (element != null)
                {
                    Point position = base.TranslatePoint(e.StartPoint, element);
                    e.DragFeedbackOffset = new Point(position.X, position.Y);
                    e.DragFeedback = new DragFeedbackControl(element);
                    e.AllowedEffects = DragDropEffects.Link;
                    e.DragFeedbackOpacity = DragManager.DefaultDragFeedbackOpacity;
                    e.DataObject = new DataObject(DragDropFormats.DVDMarker, ListItem);
                    // Removing before adding keeps one subscription if a new drag begins before
                    // the last one's EndDrag has run.
                    DragManager.QueryContinueDrag -= MarkerDragManager_QueryContinueDrag;
                    DragManager.QueryContinueDrag += MarkerDragManager_QueryContinueDrag;
                }
            }
        }

        private void MarkerDragManager_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            HitTestOverlayThenStrip();
        }

        /// <summary>
        /// Hit-tests the overlay first, when there is one, and the strip second; null when the
        /// pointer is over neither.
        /// </summary>
        private HitTestResult HitTestOverlayThenStrip()
        {
            Point position;
            HitTestResult result = null;
            if (OverlayDropControl != null)
            {
                position = MouseUtil.GetPosition(OverlayDropControl);
                result = VisualTreeHelper.HitTest(OverlayDropControl, position);
            }
            if (result == null)
            {
                position = MouseUtil.GetPosition(this);
                result = VisualTreeHelper.HitTest(this, position);
            }
            return result;
        }

        /// <summary>
        /// Hit-tests inside the items presenter and walks up from the visual hit to its
        /// ChapterTrackListBoxItem. The out parameter and the return value are both null when
        /// nothing is hit or the item's content is not an IChapterMarkerItem.
        /// </summary>
        private IChapterMarkerItem GetChapterListItemAtPosition(Point Position, out ChapterTrackListBoxItem ListBoxItem)
        {
            if (_itemsPresenter != null)
            {
                var hitResult = VisualTreeHelper.HitTest(_itemsPresenter, Position);
                if (hitResult != null)
                {
                    ListBoxItem = VisualTree.FindParent<ChapterTrackListBoxItem>(hitResult.VisualHit);
                    if (ListBoxItem != null && ListBoxItem.Content is IChapterMarkerItem)
                    {
                        return ListBoxItem.Content as IChapterMarkerItem;
                    }
                }
            }

            ListBoxItem = null;
            return null;
        }

        private void OnMarkerEndDrag(object sender, DraggingEventArgs e)
        {
            // Drops the subscription that OnMarkerBeginDrag added for this drag.
            DragManager.QueryContinueDrag -= MarkerDragManager_QueryContinueDrag;

            // If a drop is still waiting for its frame the hook stays in place, so the commit runs
            // on the next frame; otherwise the hooks are dropped right away and any preview still
            // shown is cancelled.
            if (!_receiveDragOver || !_commit)
            {
                // A preview is cancelled only if the frame hook is active and the last drag-over
                // was a marker; otherwise the model has nothing pending.
                if (_hooked && MyModel != null && _dropType == dropTypes.Marker)
                {
                    MyModel.ChapterCommand_Cancel();
                }
                UnHookRendering();
            }
        }

        private void OnOverlayDropControl_DragOver(object sender, DragEventArgs e)
        {
            // Any drag-over carrying marker data starts the frame hook, even before the time is
            // known; HookRendering does nothing if the hook is already in place.
            if (IsDropMarker(e.Data))
            {
                HookRendering();

                _dropType = dropTypes.Marker;

                // Hides the floating drag feedback while the pointer is over a drop surface.
                // OnDragManager_QueryContinueDrag restores the default opacity once the pointer
                // leaves both surfaces.
                _dragManagerItemsControl.DragFeedbackOpacity = 0;

                IChapterMarkerItem chapterItem = GetMarkerDropData(e);
                MTime time = GetTimeAtMousePosition(e);
                if (time.IsAssigned)
                {
                    _dragOverTime = time;
                    _dragOverItem = chapterItem;
                    // This is only a preview position: _commit stays false, so the next frame
                    // applies it without committing.
                    _commit = false;
                    _receiveDragOver = true;

                    e.Effects = DragDropEffects.Link;
                    e.Handled = true;
                    return;
                }
            }

            // Non-marker data, or a time that is not assigned, lands here. Effects is set to None
            // only if no earlier handler has already claimed the event.
            _dropType = dropTypes.None;
            if (!e.Handled)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        private void OnOverlayDropControl_Drop(object sender, DragEventArgs e)
        {
            if (IsDropMarker(e.Data))
            {
                _dropType = dropTypes.Marker;

                IChapterMarkerItem chapterItem = GetMarkerDropData(e);
                MTime time = GetTimeAtMousePosition(e);
                if (time.IsAssigned)
                {
                    _dragOverTime = time;
                    _dragOverItem = chapterItem;
                    // Setting _commit makes the next frame commit the move; OnMarkerEndDrag sees
                    // the pending commit and leaves the hook in place for it.
                    _commit = true;
                    _receiveDragOver = true;
                }
            }
        }

        private bool _hooked;

        private void HookRendering()
        {
            // A second drag-over while the hook is active must not reset _prevDragOverTime, or the
            // frame handler would resend an unchanged time.
            if (_hooked)
                return;
            UnHookRendering();
            _prevDragOverTime = MTime.Unassigned;
            CompositionTarget.Rendering += OnCompositionTarget_Rendering;
            DragManager.QueryContinueDrag += OnDragManager_QueryContinueDrag;
            _hooked = true;
        }

        private void UnHookRendering()
        {
            // Unsubscribing a handler that is not attached does nothing, so this can run whether
            // or not HookRendering ran first. It also clears _receiveDragOver, which discards any
            // pending position.
            CompositionTarget.Rendering -= OnCompositionTarget_Rendering;
            DragManager.QueryContinueDrag -= OnDragManager_QueryContinueDrag;
            _receiveDragOver = false;
            _hooked = false;
        }

        private void OnDragManager_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Runs throughout the drag loop. When the pointer is over neither the overlay nor the
            // strip, the feedback is shown again, the frame hook is removed, and any preview the
            // model holds is cancelled.
            HitTestResult result = HitTestOverlayThenStrip();
            if (result == null)
            {
                _receiveDragOver = false;
                _dragManagerItemsControl.DragFeedbackOpacity = DragManager.DefaultDragFeedbackOpacity;
                UnHookRendering();
                if (MyModel != null)
                {
                    if ((_dropType == dropTypes.Marker) ||
                        (_dropType == dropTypes.Link) ||
                        (_dropType == dropTypes.Button))
                    {
                        MyModel.ChapterCommand_Cancel();
                    }
                }
            }
        }

        private void OnCompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_receiveDragOver)
            {
                // Many drag-over events can arrive between frames, but only the latest position is
                // applied. For example, two drag-overs at 7.5 s are applied once, and the next
                // frame is skipped unless the time changes or a drop has set _commit.
                if ((_prevDragOverTime == _dragOverTime) && !_commit)
                {
                    return;
                }
                _prevDragOverTime = _dragOverTime;

                // When the model refuses the move, or the last event was not a marker, any preview
                // is cancelled. After either branch, _receiveDragOver is cleared so later frames
                // wait for new input.
                if ((_dropType == dropTypes.Marker) &&
                    (MyModel != null) &&
                     MyModel.MoveChapterCommand_CanDo(_dragOverItem, _dragOverTime))
                {
                    MyModel.MovechapterCommand_Do(_dragOverItem, _dragOverTime, _commit);
                    if (_commit)
                    {
                        // After a commit the hook is removed, so later frames no longer reach the
                        // model.
                        UnHookRendering();
                    }
                }
                else if (MyModel != null)
                {
                    MyModel.ChapterCommand_Cancel();
                }
                _receiveDragOver = false;
            }
        }

        private IChapterMarkerItem GetMarkerDropData(DragEventArgs e)
        {
            // Yields null when the data lacks the DVDMarker format or its value is not an
            // IChapterMarkerItem.
            IChapterMarkerItem chapterItem =
                DataObjectHelper.GetData(e.Data, DragDropFormats.DVDMarker) as IChapterMarkerItem;
            return chapterItem;
        }

        private IDVDButtonInfo GetButtonDropData(DragEventArgs e)
        {
            // Yields null when the data lacks the DVDButton format or its value is not an
            // IDVDButtonInfo.
            IDVDButtonInfo buttonInfo =
                DataObjectHelper.GetData(e.Data, DragDropFormats.DVDButton) as IDVDButtonInfo;
            return buttonInfo;
        }

        private MTime GetTimeAtMousePosition(DragEventArgs e)
        {
            // Get the x-coordinate of the mouse position.
            Point p = e.GetPosition(this);
            // x is clamped to the control's width, so a pointer on the overlay beyond either edge
            // maps to the visible start or end time.
            if (p.X < 0)
                p.X = 0;
            if (p.X > this.ActualWidth)
                p.X = this.ActualWidth;

            // The seconds from GetTimeFromX are converted back to MTime; IsAssigned is then
            // checked by the callers before the time is used.
            MTime result =
                (MTime)GetTimeFromX(p.X, this.ActualWidth);

            return result;
        }

        /// <summary>
        /// Maps linearly from x to seconds over the visible window. For example, with
        /// VisibleStartTime 5, VisibleTimespan 10, dWidth 200 and x 50, the result is 5 + 50 × 10 /
        /// 200 = 7.5. A width of zero or less returns 0 rather than dividing by it.
        /// </summary>
        public double GetTimeFromX(double x, double dWidth)
        {
            if (dWidth > 0)
            {
                MTime t = new MTime(this.VisibleStartTime + ((x * this.VisibleTimespan)) / dWidth);
                return t.Seconds;
            }
            return 0;
        }

        /// <summary>
        /// The DVDMarker format is the one OnMarkerBeginDrag puts in its data object, so only
        /// marker drags pass this test.
        /// </summary>
        private bool IsDropMarker(IDataObject Data)
        {
            if (Data.GetDataPresent(DragDropFormats.DVDMarker))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A change to the visible start or timespan alters the time-to-x mapping, so the control
        /// redraws.
        /// </summary>
        private static void OnTimingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {           
                (d as ChapterTrackViewControlBase).Refresh();
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        private static void OnPlayerPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The width is the divisor in GetTimeFromX, so a resize also alters the mapping and
        /// requires a redraw.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            Refresh();
        }

        protected void Refresh()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Registered with no change callback; setting it does not redraw the control.
        /// </summary>
        public bool IsScrubbing
        {
            get { return (bool) GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }

        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof (bool), typeof (ChapterTrackViewControlBase),
                                        new FrameworkPropertyMetadata((false),
                                                                      FrameworkPropertyMetadataOptions.None,
                                                                      null));
    }
}
