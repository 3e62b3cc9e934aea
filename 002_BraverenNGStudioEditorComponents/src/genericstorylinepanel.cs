/*
 * Lays out a storyline as one horizontal row of items: each item's size comes from the panel
 * height and SequenceModel.AspectRatio, gap items are narrower by GapSizeRatio, and optional extra
 * spacing can be placed before given storyline indices. UpdateLayoutInfo turns these sizes into
 * one left offset per storyline index in _layoutInfo and keeps the previous set in _oldLayoutInfo
 * as the start point for animation. Measure, child rectangles, the scrubber and
 * insertion-indicator offsets, and the time/offset conversions all read those offsets. Changes
 * from the storyline model and from the scroll owner trigger refreshes, and each refresh creates
 * or reuses child containers only for the visible index range. Setting a Visible* property from
 * outside becomes a clamped RequestScrollToOffset that scrolls the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    internal class GenericStorylinePanel : GenericSequencePanel, IStorylinePanel
    {
        /// <summary>
        /// Left offsets from the layout pass before the latest one. Moved items start their
        /// animation from here.
        /// </summary>
        private IList<double> _oldLayoutInfo;
        /// <summary>
        /// Left x offset of each storyline item, indexed by storyline index and ascending. Rebuilt
        /// by UpdateLayoutInfo.
        /// </summary>
        private IList<double> _layoutInfo;
        /// <summary>
        /// Kept sorted by StorylineIndex so that UpdateLayoutInfo can consume it in a single pass
        /// in step with the item loop.
        /// </summary>
        private IEnumerable<FakeInsertionInfo> _fakeInsertions;
        private Size _clipSize;
        private Size _gapClipSize;
        /// <summary>
        /// Total row width and the height from the last layout pass. MeasureOverride returns this
        /// as the desired size.
        /// </summary>
        private Size _panelSize;
        /// <summary>
        /// Cached copy of the StorylineModel dependency property, read by most methods without a
        /// dependency-property lookup. The panel needs it before layout runs.
        /// </summary>
        private IStorylineModelInternal _storylineModelRef;
        private ScrollViewer _scrollOwnerRef;
        private double _initialItemsOffset;
        /// <summary>
        /// Set only while OnUpdateInternalChildrenCore writes the Visible* properties itself, so
        /// that those writes do not turn back into scroll requests.
        /// </summary>
        private bool IsExternalScrollDisabled;

        public GenericStorylinePanel()
        {
            _initialItemsOffset = 0;
            _clipSize = new Size(0, 0);
            _gapClipSize = new Size(0, 0);
            _panelSize = new Size(0, 0);
        }

        public double ColumnWidth
        {
            get { return _clipSize.Width; }
        }

        public Size ClipSize
        {
            get
            {
                // Falls back to a square of the current height when no clip size has been stored.
                return (_clipSize.IsEmpty) ? new Size(ActualHeight, ActualHeight) : _clipSize;
            }
        }

        public Size GapClipSize
        {
            get { return _gapClipSize; }
        }

        public IEnumerable<FakeInsertionInfo> FakeInsertions
        {
            get
            {
                return _fakeInsertions;
            }
            set
            {
                if (value != null)
                {
                    // OrderBy is deferred, so the sort runs again on each enumeration of the
                    // stored sequence. A null value clears all fake insertions.
                    value = value.OrderBy(x => x.StorylineIndex);
                }
                _fakeInsertions = value;
            }
        }

        public void InvalidateLayout()
        {
            // Passing true moves the current offsets into _oldLayoutInfo before recomputing, so
            // animations can start from the previous positions.
            UpdateLayoutInfo(RenderSize, true);
            InvalidateMeasure();

            // The scrubber and indicator offsets are derived from _layoutInfo, so they are
            // refreshed after it has been rebuilt.
            UpdateScrubberOffset();
            UpdateInsertionIndicatorOffset();
        }

        #region Storyline Model

        public IStorylineModelInternal StorylineModel
        {
            get { return (IStorylineModelInternal)GetValue(StorylineModelProperty); }
            set { SetValue(StorylineModelProperty, value); }
        }

        public static readonly DependencyProperty StorylineModelProperty =
          DependencyProperty.Register("StorylineModel", typeof(IStorylineModelInternal), typeof(GenericStorylinePanel),
              new PropertyMetadata(OnStorylineModelChanged));

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so the panel
        /// never listens to a model it no longer shows.
        /// </summary>
        private static void OnStorylineModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            IStorylineModelInternal oldModel = e.OldValue as IStorylineModelInternal;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= panel.OnStorylineModelPropertyChanged;
            }

            IStorylineModelInternal newModel = e.NewValue as IStorylineModelInternal;
            if (newModel != null)
            {
                newModel.PropertyChanged += panel.OnStorylineModelPropertyChanged;
            }

            panel._storylineModelRef = panel.StorylineModel;
        }

        private void OnStorylineModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The scrubber follows the model's time through TranslateTime. No relayout is
                // needed.
                case "ScrubberTime":
                    UpdateScrubberOffset();
                    break;
                case "InsertStorylineIndex":
                    // While fake insertions are set, the insertion point is shown by their extra
                    // spacing, so index changes do not move the indicator.
                    if (_fakeInsertions == null)
                    {
                        UpdateInsertionIndicatorOffset();
                    }
                    break;
                case "IsReplaceMode":
                    UpdateInsertionIndicatorOffset();
                    break;
                case "IsDragDropMode":
                    // Items are refreshed only when drag-and-drop mode turns off.
                    if (!_storylineModelRef.IsDragDropMode)
                    {
                        RefreshTrigger(ViewChangeStates.ItemsOnly);
                    }
                    break;
                default:
                    break;
            }
        }

        #endregion Storyline Model

        #region Storyline Offset for Wpf Arrange & Measure

        /// <summary>
        /// Item sizes, and through them the offsets, are recomputed from the available height on
        /// each measure. The desired size is the full row width, so a horizontal ScrollViewer sees
        /// the whole extent.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            UpdateItemSizes(availableSize);

            foreach (UIElement child in InternalChildren)
            {
                if (child.Visibility == Visibility.Visible)
                {
                    // Each child's Width and Height are set explicitly in
                    // OnSetInternalContainerSize, so measuring with the full available size does
                    // not change its item size.
                    child.Measure(availableSize);
                }
            }

            return _panelSize;
        }

        #endregion Storyline Offset for Wpf Arrange & Measure

        #region virtualization implement

        protected override void OnSingleLoaded()
        {
            base.OnSingleLoaded();
            // The first refresh after loading builds the visible containers.
            RefreshTrigger(ViewChangeStates.ItemsOnly);
        }

        /// <summary>
        /// Handles ScrollChanged from the scroll owner. It keeps the relative horizontal position
        /// when the extent is rescaled, clears a scroll request once it has been reached, and
        /// refreshes visible items.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A change in extent height with no horizontal scroll means the items were resized,
            // because item width follows height. The old extent width must be positive so the
            // ratio below has no zero divisor.
            if (!DoubleUtil.IsZero(e.ExtentHeightChange)
                && e.HorizontalChange == 0
                && e.ExtentWidth > 0
                && e.ExtentWidth > e.ExtentWidthChange)
            {
                // Scales the offset by newExtent/oldExtent. With ExtentWidth 1500,
                // ExtentWidthChange 500 and HorizontalOffset 200, the old extent was 1000 and the
                // new offset is 1500/1000*200 = 300, which keeps the same point in view.
                double offset = e.ExtentWidth / (e.ExtentWidth - e.ExtentWidthChange) * e.HorizontalOffset;
                if (!double.IsNaN(offset))
                {
                    // A SoftScrollViewer owner is moved through its ScrollToHorizontalOffsetHard.
                    // Any other ScrollViewer uses the standard call.
                    if (_scrollOwnerRef is SoftScrollViewer)
                    {
                        (_scrollOwnerRef as SoftScrollViewer).ScrollToHorizontalOffsetHard(offset);
                    }
                    else if (_scrollOwnerRef != null)
                    {
                        _scrollOwnerRef.ScrollToHorizontalOffset(offset);
                    }
                }
            }

            // A request counts as done within one pixel of the target. NaN then marks that no
            // request is pending.
            if (Math.Abs(e.HorizontalOffset - RequestScrollToOffset) <= 1)
            {
                RequestScrollToOffset = double.NaN;
            }

            // Horizontal scrolling, viewport width changes and item resizes all change which items
            // are visible, so each one triggers a refresh of items and width.
            if (!DoubleUtil.IsZero(e.HorizontalChange)
                || !DoubleUtil.IsZero(e.ViewportWidthChange)
                || !DoubleUtil.IsZero(e.ExtentHeightChange))
            {
                Refresh(null, ViewChangeStates.ItemsOnly | ViewChangeStates.Width, true);
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            DebugLog.Traceln(DL.StorylineUser, DL.StorylinePanelLayout, "SizeChanged: OldWidth={0}, NewWidth={1}", sizeInfo.PreviousSize.Width, sizeInfo.NewSize.Width);
            base.OnRenderSizeChanged(sizeInfo);
            // Item width is derived from height, so only a height change requires item sizes to be
            // refreshed. A change in width alone only exposes more or fewer items.
            if (sizeInfo.HeightChanged)
            {
                RefreshTrigger(ViewChangeStates.ItemsSize);
            }

        }

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnIsVisibleChanged(sender, e);
            // On becoming hidden, the visible range is still recomputed, because
            // OnUpdateInternalChildrenCore returns early while the panel is not visible.
            if (!IsVisible)
            {
                UpdateVisibleRange();
            }
        }

        private Size GetItemSize(uint storylineIndex)
        {
            // Gap items use the narrower gap size. All other items share _clipSize.
            if (_storylineModelRef.IsGap(storylineIndex))
            {
                return _gapClipSize;
            }

            return _clipSize;
        }

        public Rect GetRectByIndex(uint storylineIndex)
        {
            Size itemSize = GetItemSize(storylineIndex);
            double offset = GetStorylineClipOffset(storylineIndex);
            // Items are centred vertically in the viewport. With ViewportHeight 120 and item
            // height 90, the top is (120-90)/2 = 15.
            return new Rect(offset, (ViewportHeight - itemSize.Height) / 2, itemSize.Width, itemSize.Height);
        }

        protected override void OnSetInternalContainerSize(FrameworkElement element, IReuseRequest request)
        {
            // The request is expected to be a StorylineReuseRequest. That is what
            // OnUpdateInternalChildrenCore creates for every visible item.
            IStorylineReuseRequest storylineReuseRequest = request as StorylineReuseRequest;
            Size itemSize = GetItemSize(storylineReuseRequest.StorylineClipIndex);
            element.Width = itemSize.Width;
            element.Height = itemSize.Height;
        }

        protected override void OnSetContainerProperties(FrameworkElement element, IReuseRequest request)
        {
            base.OnSetContainerProperties(element, request);

            IStorylineClipModel storylineClip = element as IStorylineClipModel;
            if (storylineClip != null)
            {
                // Reused containers are given the current model and their new storyline index, so
                // a recycled child shows the item it now represents.
                storylineClip.StorylineModel = _storylineModelRef;

                IStorylineReuseRequest storylineReuseRequest = request as StorylineReuseRequest;
                storylineClip.StorylineClipIndex = storylineReuseRequest.StorylineClipIndex;
            }
        }

        protected override void OnSetZOrder(UIElement element)
        {
            IStorylineClipModel storylineClip = element as IStorylineClipModel;
            if (storylineClip != null)
            {
                // Higher storyline indices draw above lower ones when containers overlap, for
                // example while moving during animation.
                Panel.SetZIndex(element, (int)storylineClip.StorylineClipIndex);
            }
        }

        protected override Rect OnGetInternalChildPositionRect(FrameworkElement element, IBasicControlInfo info)
        {
            IStorylineClipModel clipControlInfo = info as IStorylineClipModel;

            return GetRectByIndex(clipControlInfo.StorylineClipIndex);
        }

        /// <summary>
        /// Gives the rectangle a container starts from when the layout animates. Track changes
        /// start at the origin, added items start shrunk inside their final rect, moved items start
        /// at their old offset, and all others stay where they are.
        /// </summary>
        protected override Rect OnGetInternalChildOldPositionRect(FrameworkElement element, IBasicControlInfo info)
        {
            IStorylineClipModel clipModel = info as IStorylineClipModel;

            if (_storylineModelRef.ChangeData.IsTrackChanged)
            {
                Size itemSize = GetItemSize(clipModel.StorylineClipIndex);
                return new Rect(0, 0, itemSize.Width, itemSize.Height);
            }

            // An added item starts at 70% of its final size, centred in the final rect. A 100x90
            // rect at (300,5) becomes 70x63 at (315,18.5).
            bool bAdded = _storylineModelRef.ChangeData.AddedIndexes.Count(x => x == clipModel.StorylineClipIndex) > 0;
            if (bAdded)
            {
                Rect rectInner = OnGetInternalChildPositionRect(element, info);
                return new Rect(rectInner.X + rectInner.Width * (1 - 0.7) / 2, rectInner.Y + rectInner.Height * (1 - 0.7) / 2, rectInner.Width * 0.7, rectInner.Height * 0.7);
            }

            // IndexChanges pairs are <oldIndex, newIndex>. The old index of this item selects its
            // previous offset in _oldLayoutInfo.
            IEnumerable<KeyValuePair<uint, uint>> changes = _storylineModelRef.ChangeData.IndexChanges.Where(x => x.Value == clipModel.StorylineClipIndex);
            if (changes.Count() > 0)
            {
                uint oldStorylineIndex = changes.First().Key;
                Size itemSize = GetItemSize(clipModel.StorylineClipIndex);
                return new Rect(GetOldStorylineClipOffset(oldStorylineIndex), (ViewportHeight - itemSize.Height) / 2, itemSize.Width, itemSize.Height);
            }

            return OnGetInternalChildPositionRect(element, info);
        }
        #endregion  virtualization implement

        #region Drop Indicator and Local to Storyline Index/Time

        public double InsertionIndicatorOffset
        {
            get { return (double)GetValue(InsertionIndicatorOffsetProperty); }
            private set { SetValue(InsertionIndicatorOffsetProperty, value); }
        }
        public static readonly DependencyProperty InsertionIndicatorOffsetProperty =
            DependencyProperty.Register("InsertionIndicatorOffset", typeof(double), typeof(GenericStorylinePanel));

        public double ScrubberOffset
        {
            get { return (double)GetValue(ScrubberOffsetOffsetProperty); }
            private set { SetValue(ScrubberOffsetOffsetProperty, value); }
        }
        public static readonly DependencyProperty ScrubberOffsetOffsetProperty =
            DependencyProperty.Register("ScrubberOffset", typeof(double), typeof(GenericStorylinePanel));

        private void UpdateScrubberOffset()
        {
            // Converts the model's scrubber time to an x offset within the row.
            ScrubberOffset = TranslateTime((MTime)_storylineModelRef.ScrubberTime);
        }

        private void UpdateInsertionIndicatorOffset()
        {
            // uint.MaxValue in InsertStorylineIndex means there is no insertion point, and the
            // indicator keeps its last value.
            if (_storylineModelRef.InsertStorylineIndex != uint.MaxValue)
            {
                if (_storylineModelRef.InsertStorylineIndex == 0 || ClipsCount == 0)
                {
                    InsertionIndicatorOffset = _initialItemsOffset;
                }
                else
                {
                    // The indicator sits at the right edge of the item before the insertion index,
                    // and that item is clamped to the last one. With items at 0, 100 and 200, each
                    // 100 wide, index 3 gives 300, and index 10 is also clamped to item 2 and
                    // gives 300.
                    uint newValue = Math.Min(ClipsCount - 1, _storylineModelRef.InsertStorylineIndex - 1);
                    InsertionIndicatorOffset = GetStorylineClipOffset(newValue)
                        + GetItemSize(newValue).Width;
                }
            }
        }

        #endregion Drop Indicator and Local to Storyline Index/Time

        #region Layout & Offset & TimeRange

        private void OnLayoutRefresh()
        {
            UpdateScrubberOffset();
            UpdateInsertionIndicatorOffset();
        }

        private double GetStorylineClipOffset(uint storylineIndex)
        {
            // An index with no stored offset, or layout not yet computed, gives 0 instead of
            // throwing.
            if (_layoutInfo == null || _layoutInfo.Count <= storylineIndex)
            {
                return 0;
            }
            return _layoutInfo[(int)storylineIndex];
        }

        private double GetOldStorylineClipOffset(uint storylineIndex)
        {
            if (_oldLayoutInfo == null || _oldLayoutInfo.Count <= storylineIndex)
            {
                return 0;
            }

            return _oldLayoutInfo[(int)storylineIndex];
        }

        /// <summary>
        /// Maps a time to x by linear interpolation inside the closest item. For an item at 300,
        /// 100 wide, starting at 10 s and lasting 4 s, time 11 s gives 300 + 100*(1/4) = 325.
        /// </summary>
        public double TranslateTime(MTime time)
        {
            uint storylineIndex = _storylineModelRef.GetClosestStorylineIndex(time);
            double clipOffset = GetStorylineClipOffset(storylineIndex);
            double localOffset = (double)((MTime)GetItemSize(storylineIndex).Width * (time - _storylineModelRef.GetStart(storylineIndex)) / _storylineModelRef.GetDuration(storylineIndex));
            return clipOffset + localOffset;
        }

        public double TranslateTime(MTime time, UIElement relativeTo)
        {
            // Converts the panel-local x to the coordinate space of relativeTo. The vertical
            // component is ignored.
            return TranslatePoint(new Point(TranslateTime(time), 0), relativeTo).X;
        }

        /// <summary>
        /// The inverse of TranslateTime. It finds the item under the offset and scales the local
        /// distance by duration/width, then adds the item's start time.
        /// </summary>
        public MTime TranslateOffset(double offset)
        {
            uint storylineIndex = GetStorylineIndexFromOffset(offset);
            double clipLocalOffset = offset - GetStorylineClipOffset(storylineIndex);

            // A negative local offset before the first item clamps to the start of storyline index
            // 0. In any other case the previous item is used instead.
            if (clipLocalOffset < 0)
            {
                if (storylineIndex == 0)
                {
                    return _storylineModelRef.GetStart(0);
                }
                --storylineIndex;
                clipLocalOffset = offset - GetStorylineClipOffset(storylineIndex);
            }

            MTime duration = _storylineModelRef.GetDuration(storylineIndex) * (MTime)(clipLocalOffset / GetItemSize(storylineIndex).Width);
            return _storylineModelRef.GetStart(storylineIndex) + duration;
        }

        public uint TranslatePoint(Point p)
        {
            // Returns the storyline index whose rect horizontally contains p.X. uint.MaxValue
            // means no item: for example, x falls in a fake-insertion space or past the last
            // item's right edge.
            uint lineIndex = GetStorylineIndexFromOffset(p.X);
            if (lineIndex != uint.MaxValue)
            {
                Rect lineRect = GetRectByIndex(lineIndex);
                if (lineRect.Left <= p.X && lineRect.Right >= p.X)
                {
                    return lineIndex;
                }
            }

            return uint.MaxValue;
        }

        /// <summary>
        /// Binary search over the ascending offsets in _layoutInfo. Positions before the first item
        /// map to 0 and positions past the last start map to the last index. With no laid-out item
        /// it returns 0.
        /// </summary>
        private uint GetStorylineIndexFromOffset(double offset)
        {
            int left = 0;
            int right = (int)ClipsCount - 1;
            // The first two early returns cover positions at or before the first offset and at or
            // after the last one. This also leaves left < right for the search below, so mid+1
            // stays in range.
            if (right < 0 || _layoutInfo.Count == 0) return 0;
            if (offset <= _layoutInfo[left]) return (uint)left;
            if (_layoutInfo[right] <= offset) return (uint)right;

            for (uint n = ClipsCount; n >= 0; n--)
            {
                int mid = (left + right) / 2;
                // With offsets 0, 100, 200, 300 and offset 250, the search moves left to 1, then
                // at mid 2 finds 200 <= 250 < 300 and returns 2.
                if (offset < _layoutInfo[mid])
                {
                    right = mid;
                }
                else if (offset > _layoutInfo[mid] && offset >= _layoutInfo[mid + 1])
                {
                    // Moves right only when the offset has also reached the next item's start.
                    // Otherwise mid is the item that contains the offset.
                    left = mid;
                }
                else
                {
                    return (uint)mid;
                }
            }
            return 0;
        }
        #endregion Layout & Offset

        #region Gap Resize functions

        public double GapSizeRatio
        {
            get { return (double)GetValue(GapSizeRatioProperty); }
            set { SetValue(GapSizeRatioProperty, value); }
        }
        /// <summary>
        /// The default ratio is 0.5*2/3, which makes a gap one third of a clip's width.
        /// AffectsMeasure reruns MeasureOverride and so UpdateItemSizes.
        /// </summary>
        public static readonly DependencyProperty GapSizeRatioProperty =
            DependencyProperty.Register("GapSizeRatio", typeof(double), typeof(GenericStorylinePanel),
                new FrameworkPropertyMetadata(0.5 * 2 / 3, FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion

        #region Scroll and visible range enquiry

        public ScrollViewer ScrollOwner
        {
            get { return (ScrollViewer)GetValue(ScrollOwnerProperty); }
            set { SetValue(ScrollOwnerProperty, value); }
        }

        public static readonly DependencyProperty ScrollOwnerProperty =
            DependencyProperty.Register("ScrollOwner", typeof(ScrollViewer), typeof(GenericStorylinePanel),
                                        new PropertyMetadata(OnScrollOwnerChanged));

        /// <summary>
        /// Moves the ScrollChanged subscription to the new owner and caches it. A null owner makes
        /// the viewport fall back to the panel's own size with zero offsets.
        /// </summary>
        private static void OnScrollOwnerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            if (e.OldValue is ScrollViewer)
            {
                (e.OldValue as ScrollViewer).ScrollChanged -= panel.OnScrollChanged;
            }
            if (e.NewValue is ScrollViewer)
            {
                (e.NewValue as ScrollViewer).ScrollChanged += panel.OnScrollChanged;
            }

            panel._scrollOwnerRef = panel.ScrollOwner;
        }

        private double ViewportWidth
        {
            get { return (_scrollOwnerRef == null) ? ActualWidth : _scrollOwnerRef.ViewportWidth; }
        }

        private double ViewportHeight
        {
            get { return (_scrollOwnerRef == null) ? ActualHeight : _scrollOwnerRef.ViewportHeight; }
        }

        private double HorizontalOffset
        {
            get { return (_scrollOwnerRef == null) ? 0 : _scrollOwnerRef.HorizontalOffset; }
        }

        private double VerticalOffset
        {
            get { return (_scrollOwnerRef == null) ? 0 : _scrollOwnerRef.VerticalOffset; }
        }

        private uint ClipsCount
        {
            get { return (_storylineModelRef == null) ? 0 : _storylineModelRef.ClipsCount; }
        }

        public event Action VisibleRangeChanged = null;

        private void RaiseVisibleRangeChanged()
        {
            if (VisibleRangeChanged != null)
            {
                VisibleRangeChanged();
            }
        }

        public uint VisibleStartIndex
        {
            get { return (uint)GetValue(VisibleStartIndexProperty); }
            set { SetValue(VisibleStartIndexProperty, value); }
        }

        public static readonly DependencyProperty VisibleStartIndexProperty =
            DependencyProperty.Register("VisibleStartIndex", typeof(uint), typeof(GenericStorylinePanel),
                                        new PropertyMetadata(OnVisibleStartIndexChanged));

        /// <summary>
        /// Called when VisibleStartIndex is written from outside. It asks the owner to scroll so
        /// that the item's left edge is at the viewport's left.
        /// </summary>
        private static void OnVisibleStartIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            if (panel != null && panel._scrollOwnerRef != null && !panel.IsExternalScrollDisabled)
            {
                panel.RequestScrollToOffset = panel.GetStorylineClipOffset(panel.VisibleStartIndex);
            }
        }


        public uint VisibleEndIndex
        {
            get { return (uint)GetValue(VisibleEndIndexProperty); }
            set { SetValue(VisibleEndIndexProperty, value); }
        }

        public static readonly DependencyProperty VisibleEndIndexProperty =
            DependencyProperty.Register("VisibleEndIndex", typeof(uint), typeof(GenericStorylinePanel),
                                        new PropertyMetadata(OnVisibleEndIndexChanged));

        private static void OnVisibleEndIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;

            // Scrolls so that the end time of the item lands on the viewport's right edge.
            // ClipsCount > 0 guards the model lookups.
            if (panel != null && panel._scrollOwnerRef != null && !panel.IsExternalScrollDisabled && panel.ClipsCount > 0)
            {
                MTime endTime = panel._storylineModelRef.GetStart(panel.VisibleEndIndex)
                    + panel._storylineModelRef.GetDuration(panel.VisibleEndIndex);
                panel.RequestScrollToOffset = panel.TranslateTime(endTime) - panel.ViewportWidth;
            }
        }

        public uint VisibleCenterIndex
        {
            get { return (uint)GetValue(VisibleCenterIndexProperty); }
            set { SetValue(VisibleCenterIndexProperty, value); }
        }

        public static readonly DependencyProperty VisibleCenterIndexProperty =
            DependencyProperty.Register("VisibleCenterIndex", typeof(uint), typeof(GenericStorylinePanel),
                                        new PropertyMetadata(OnVisibleCenterIndexChanged));

        private static void OnVisibleCenterIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;

            if (panel != null && panel._scrollOwnerRef != null && !panel.IsExternalScrollDisabled && panel.ClipsCount > 0)
            {
                // Targets the midpoint in time of the item and puts it at the centre of the
                // viewport.
                MTime endTime = panel._storylineModelRef.GetStart(panel.VisibleCenterIndex)
                    + panel._storylineModelRef.GetDuration(panel.VisibleCenterIndex) / (MTime)2.0;
                panel.RequestScrollToOffset = panel.TranslateTime(endTime) - panel.ViewportWidth / 2;
            }
        }

        public MTime VisibleStartTime
        {
            get { return (MTime)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(MTime), typeof(GenericStorylinePanel),
                                        new PropertyMetadata(OnVisibleStartTimeChanged));

        private static void OnVisibleStartTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            // Unlike the index callbacks, this one reads the panel without a null check, so it
            // relies on d being this panel type.
            if (panel._scrollOwnerRef != null && !panel.IsExternalScrollDisabled)
            {
                panel.RequestScrollToOffset = panel.TranslateTime(panel.VisibleStartTime);
            }
        }

        public MTime VisibleEndTime
        {
            get { return (MTime)GetValue(VisibleEndTimeProperty); }
            set { SetValue(VisibleEndTimeProperty, value); }
        }

        public static readonly DependencyProperty VisibleEndTimeProperty =
            DependencyProperty.Register("VisibleEndTime", typeof(MTime), typeof(GenericStorylinePanel),
                                        new PropertyMetadata(OnVisibleEndTimeChanged));

        private static void OnVisibleEndTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            if (panel._scrollOwnerRef != null && !panel.IsExternalScrollDisabled)
            {
                panel.RequestScrollToOffset = panel.TranslateTime(panel.VisibleEndTime) - panel.ViewportWidth;
            }
        }

        public double RequestScrollToOffset
        {
            get { return (double)GetValue(RequestScrollToOffsetProperty); }
            set { SetValue(RequestScrollToOffsetProperty, value); }
        }

        public static readonly DependencyProperty RequestScrollToOffsetProperty =
              DependencyProperty.Register("RequestScrollToOffset", typeof(double), typeof(GenericStorylinePanel),
                  new FrameworkPropertyMetadata(double.NaN, OnRequestScrollToOffsetChanged, CoerceRequestScrollToOffset));

        /// <summary>
        /// The coerced value is NaN when no scroll is possible or none is needed. Otherwise it is
        /// the offset clamped to the scrollable range.
        /// </summary>
        private static object CoerceRequestScrollToOffset(DependencyObject d, object newValue)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            if (panel._scrollOwnerRef == null
                || panel._scrollOwnerRef.ComputedHorizontalScrollBarVisibility != Visibility.Visible)
            {
                return double.NaN;
            }

            if (double.IsNaN((double)newValue))
            {
                return newValue;
            }

            // Clamped to [0, ExtentWidth - ViewportWidth]. With extent 2000 and viewport 500, a
            // request of 1800 becomes 1500.
            double offset = Math.Max(0, Math.Min((double)newValue, panel._scrollOwnerRef.ExtentWidth - panel._scrollOwnerRef.ViewportWidth));
            if (DoubleUtil.AreClose(offset, panel._scrollOwnerRef.HorizontalOffset))
            {
                // A target that is already the current offset gives NaN, so no scroll is issued.
                return double.NaN;
            }

            return offset;
        }

        private static void OnRequestScrollToOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GenericStorylinePanel panel = d as GenericStorylinePanel;
            // Only a real offset scrolls. NaN is the "no pending request" value that
            // OnScrollChanged resets to.
            if (!double.IsNaN(panel.RequestScrollToOffset))
            {
                panel.RequestScrollToHorizontalOffset(panel.RequestScrollToOffset);
            }
        }

        private void RequestScrollToHorizontalOffset(double offset)
        {
            if (_scrollOwnerRef != null)
            {
                _scrollOwnerRef.ScrollToHorizontalOffset(offset);
            }
        }
        #endregion Scroll

        #region internal virtualization
        private uint VisibleClipsCount
        {
            // An inclusive range, so indices 3..7 give 5. It relies on the end index being at
            // least the start index.
            get { return VisibleEndIndex - VisibleStartIndex + 1; }
        }

        public UIElement GetChildFromIndex(uint storylineIndex)
        {
            // Each child must implement IStorylineClipModel, because the foreach casts every
            // child. Children that are not IsUsed are idle recycled containers and are skipped.
            foreach (IStorylineClipModel childModel in InternalChildren)
            {
                if ((childModel as IBasicControlInfo).IsUsed && storylineIndex == childModel.StorylineClipIndex)
                {
                    return childModel as UIElement;
                }
            }
            return null;
        }

        private void UpdateItemSizes(Size availableSize)
        {
            // A NaN or negative available height gives zero-size items. Width then follows from
            // the sequence aspect ratio: for example, height 90 at a ratio of 16/9 gives 160, and
            // a gap of 160/3.
            double height = !double.IsNaN(availableSize.Height) ? Math.Max(0, availableSize.Height) : 0;
            double width = height * SequenceModel.AspectRatio;
            double gapWidth = width * GapSizeRatio;

            // Offsets are rebuilt only when a size actually changed, or on the first pass.
            // Otherwise repeated measures would not do a full relayout.
            bool bForceResize = _clipSize.IsEmpty || _clipSize.Height != height || _clipSize.Width != width || _gapClipSize.Width != gapWidth;
            _clipSize = new Size(width, height);
            _gapClipSize = new Size(width * GapSizeRatio, height);

            if (bForceResize && UpdateLayoutInfo(availableSize))
            {
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Rebuilds one left offset per storyline index from _initialItemsOffset, adding each
        /// item's width and any fake-insertion spacing. It returns true when the count or any
        /// offset changed, and in that case refreshes the scrubber and indicator.
        /// </summary>
        private bool UpdateLayoutInfo(Size availableSize, bool bUpdateOldLayout = true)
        {
            bool res = (_layoutInfo == null || _layoutInfo.Count != ClipsCount);
            DebugLog.Traceln(DL.StorylineUser, DL.StorylinePanelLayout, "GSP.UpdateLayoutInfo");

            IEnumerator<FakeInsertionInfo> fakeEnumerator = _fakeInsertions != null ? _fakeInsertions.GetEnumerator() : null;
            if (fakeEnumerator != null)
            {
                // An empty insertion sequence is disposed at once, so the loop sees null and adds
                // no extra spacing.
                if (!fakeEnumerator.MoveNext())
                {
                    fakeEnumerator.Dispose();
                    fakeEnumerator = null;
                }
            }

            IList<double> newLayoutInfo = new List<double>((int)ClipsCount);
            double offset = _initialItemsOffset;
            for (uint count = ClipsCount, storylineIndex = 0; storylineIndex < count; storylineIndex++)
            {
                // The spacing of a fake insertion goes before the item at its index. With widths
                // of 100 and a 50-wide insertion at index 2, offsets are 0, 100, 250, 350.
                if (fakeEnumerator != null && fakeEnumerator.Current.StorylineIndex == storylineIndex)
                {
                    offset += fakeEnumerator.Current.Size;
                    if (!fakeEnumerator.MoveNext())
                    {
                        fakeEnumerator.Dispose();
                        fakeEnumerator = null;
                    }
                }

                // Comparison against the old offsets only happens when the counts match. A count
                // mismatch already set res, which guards the index.
                if (!res && offset != _layoutInfo[(int)storylineIndex])
                {
                    res = true;
                }
                newLayoutInfo.Add(offset);
                offset += GetItemSize(storylineIndex).Width;
            }
            if (fakeEnumerator != null)
            {
                fakeEnumerator.Dispose();
            }

            // When false, the previous baseline in _oldLayoutInfo is kept, so an animation still
            // pending runs from the earlier positions.
            if (bUpdateOldLayout == true)
            {
                _oldLayoutInfo = _layoutInfo;
            }

            _layoutInfo = newLayoutInfo;

            if (res)
            {
                OnLayoutRefresh();
            }
            // After the loop, offset is the right edge of the last item, which makes it the full
            // row width.
            _panelSize = new Size(offset, availableSize.Height);
            return res;
        }

        private void UpdateVisibleRange()
        {
            // The start and end indices are the items under the left and right edges of the
            // viewport. The centre index is then derived from them.
            VisibleStartIndex = GetStorylineIndexFromOffset(HorizontalOffset);
            VisibleEndIndex = GetStorylineIndexFromOffset(HorizontalOffset + ViewportWidth);
            // The centre is the end index minus half the count. For 3..7 that is 7 - 5/2 = 5.
            VisibleCenterIndex = VisibleEndIndex - VisibleClipsCount / 2;
        }

        private void ConstraintVisibleRange()
        {
            // Keeps the end index within the model's item count, then recomputes the centre from
            // the corrected range.
            if (VisibleEndIndex > ClipsCount - 1)
            {
                VisibleEndIndex = ClipsCount - 1;
            }

            VisibleCenterIndex = VisibleEndIndex - VisibleClipsCount / 2;
        }

        protected override bool MatchReuseRequest(IBasicControlInfo child, IReuseRequest request)
        {
            IStorylineClipModel clipModel = child as IStorylineClipModel;
            IStorylineReuseRequest reuseClipRequest = request as IStorylineReuseRequest;

            if (reuseClipRequest == null || clipModel == null)
            {
                return base.MatchReuseRequest(child, request);
            }

            // A gap request matches any idle gap container. A clip request matches only a
            // container that last showed SearchClipIndex, which lets a moved clip keep its
            // container.
            if (clipModel.IsGap == reuseClipRequest.IsGap)
            {
                if (reuseClipRequest.IsGap)
                {
                    return true;
                }

                return clipModel.ClipIndex == reuseClipRequest.SearchClipIndex;
            }

            return false;
        }

        // <oldIndex, newIndex>
        private IEnumerable<KeyValuePair<uint, uint>> CreateBestMatchingIndexMap()
        {
            // Index matching only applies to refreshes caused by item changes. Scroll or width
            // refreshes return an empty map.
            if (ManualViewChangeState != ViewChangeStates.ItemsForceUpdate
                && ManualViewChangeState != ViewChangeStates.ItemsOnly
                && ManualViewChangeState != ViewChangeStates.ItemsSize
                && ManualViewChangeState != ViewChangeStates.ItemsIndex)
            {
                return new List<KeyValuePair<uint, uint>>();
            }

            IEnumerable<KeyValuePair<uint, uint>> candidates = RefreshDetection.GetTrackClipIndexChanges(
                _storylineModelRef.Sequence,
                _changeInfos,
                TrackStructure.TrackIndex)
            .OrderBy(x => x.Key);

            IList<KeyValuePair<uint, uint>> res = new List<KeyValuePair<uint, uint>>(candidates.Count());

            uint lastItem = uint.MaxValue;
            // Because the pairs are sorted by old index, keeping the first pair for each key maps
            // each old clip index once. For example, (2,3), (2,5), (4,4) becomes (2,3), (4,4).
            foreach (KeyValuePair<uint, uint> kvp in candidates)
            {
                if (kvp.Key != lastItem)
                {
                    res.Add(kvp);
                    lastItem = kvp.Key;
                }
            }
            return res;
        }

        protected override bool OnUpdateInternalChildrenCore()
        {
            bool bLayoutChanged = false;

            // Returns with no work while the model is inactive or the panel is hidden. No layout
            // change is reported in that case.
            if (!_storylineModelRef.IsActive || !IsVisible)
            {
                return false;
            }

            switch (ManualViewChangeState)
            {
                case ViewChangeStates.ItemsSize:
                case ViewChangeStates.ItemsForceUpdate:
                case ViewChangeStates.ItemsIndex:
                case ViewChangeStates.ItemsOnly:
                    // Item changes reuse the old baseline while an animation is pending. A layout
                    // change on an animated model arms the animation trigger for the next pass.
                    bLayoutChanged = UpdateLayoutInfo(RenderSize, !_animateLayoutTrigger);
                    if (bLayoutChanged && _storylineModelRef.IsAnimated)
                    {
                        _animateLayoutTrigger = true;
                    }
                    break;
                case ViewChangeStates.Height:
                    bLayoutChanged = UpdateLayoutInfo(RenderSize);
                    break;
                default:
                    break;

            }

            UpdateItemSizes(RenderSize);

            // The flag stops the property writes below from being read as external scroll requests
            // and scrolling the owner in a loop.
            IsExternalScrollDisabled = true;

            UpdateVisibleRange();
            ConstraintVisibleRange();
            // The visible time range is taken from the viewport's left and right edges through
            // TranslateOffset.
            VisibleStartTime = TranslateOffset(HorizontalOffset);
            VisibleEndTime = TranslateOffset(HorizontalOffset + ViewportWidth);
            RaiseVisibleRangeChanged();

            IsExternalScrollDisabled = false;

            DebugLog.Traceln(DL.StorylineUser, DL.StorylinePanelLayout, "GSP.UpdateInternalChildren: VisibleRange=({0}, {1}), bLayoutChanged={2}, ChangeState={3}",
        VisibleStartIndex, VisibleEndIndex, bLayoutChanged, ManualViewChangeState);

            IEnumerable<KeyValuePair<uint, uint>> bestMatchingIndexMap = (VisibleClipsCount > 0) ? CreateBestMatchingIndexMap() : new List<KeyValuePair<uint, uint>>();

            IList<IReuseRequest> newLayoutInfo = new List<IReuseRequest>();
            uint visibleStartIndex = VisibleStartIndex;
            uint visibleClipsCount = VisibleClipsCount;
            // Builds one reuse request for each visible storyline index, from VisibleStartIndex
            // through VisibleEndIndex.
            for (uint syncIndex = 0; syncIndex < visibleClipsCount; syncIndex++)
            {
                uint storylineIndex = visibleStartIndex + syncIndex;
                uint clipIndex = _storylineModelRef.StorylineIndexToClipIndex(storylineIndex);
                KeyValuePair<uint, uint> keyValue = bestMatchingIndexMap.FirstOrDefault(x => x.Value == clipIndex);
                // A clip that was moved searches for the container that showed its old index.
                // These requests go to the front of the list so that they claim their containers
                // before unmatched requests could take them.
                if (keyValue.Value == clipIndex)
                {
                    newLayoutInfo.Insert(0, new StorylineReuseRequest(clipIndex, keyValue.Key,
                        storylineIndex, false));
                }
                else
                {
                    // An unmatched item searches for its own clip index. A clip index of
                    // uint.MaxValue marks the item as a gap.
                    newLayoutInfo.Add(new StorylineReuseRequest(clipIndex, clipIndex,
                        storylineIndex, (clipIndex == uint.MaxValue))); // insert at last
                }
            }
            foreach (IReuseRequest request in newLayoutInfo)
            {
                CreateOrReuseInternalChild(request);
            }

            return bLayoutChanged;
        }

        protected override void EndUpdateInternalChildren()
        {
            // Scrubber and indicator offsets are refreshed against the final layout before the
            // base finishes the update.
            UpdateScrubberOffset();
            UpdateInsertionIndicatorOffset();

            base.EndUpdateInternalChildren();
        }
        #endregion internal virtualization

    }
}
