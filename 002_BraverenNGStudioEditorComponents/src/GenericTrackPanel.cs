/*
 * Lays out and draws one track's clips on a horizontal time axis whose window is set by
 * VisibleStartTime and VisibleTimespan. A burst of range changes posts one refresh to the
 * dispatcher. The panel also watches its enclosing ScrollViewer and refreshes when it scrolls back
 * into view. On update, the visible clip range is widened by ExtendRangeToTransitions. Child
 * controls are then created or reused only for clips whose view detail is fullcontrol, and clips
 * with index mappings from change info are handled first. OnRender draws the same clip range
 * directly: neighbouring full-detail clips are merged into blocks, and selected single clips are
 * painted after the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.AppFramework;
using Braveren.AppFramework.Mwf;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.AppFramework.Mwf.Command;
using Braveren.NGStudio.EditorComponents.Clip;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class GenericTrackPanel : GenericSequencePanel
    {
        #region Fields / Attributes

        /// <summary>
        /// Both range properties share one change callback, so setting either, or both in a row,
        /// leaves at most one refresh pending. The defaults are 0 and 60.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(GenericTrackPanel), new PropertyMetadata(0d, OnVisibleRangeChanged));
        public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(GenericTrackPanel), new PropertyMetadata(60d, OnVisibleRangeChanged));
        /// <summary>
        /// Set on load to the nearest ScrollViewer ancestor and cleared on unload. It stays null
        /// when no such ancestor exists.
        /// </summary>
        ScrollViewer _scrollViewer;
        /// <summary>
        /// True from the moment OnScroll is posted until it runs, which keeps further range changes
        /// from posting more refreshes.
        /// </summary>
        bool _isScrollPending = false;
        bool _bSpeedUp = false;
        /// <summary>
        /// Fetched lazily from PublicInterface and cached once found.
        /// </summary>
        private IStatistics iStat;

        #endregion

        #region Properties

        /// <summary>
        /// Scrollposition of leftmost element
        /// </summary>
        public double VisibleStartTime
        {
            get => (double)GetValue(VisibleStartTimeProperty);
            set => SetValue(VisibleStartTimeProperty, value);
        }

        /// <summary>
        /// time range to display
        /// </summary>
        public double VisibleTimespan
        {
            get => (double)GetValue(VisibleTimespanProperty);
            set => SetValue(VisibleTimespanProperty, value);
        }

        private static void OnVisibleRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GenericTrackPanel).OnVisibleRangeChanged();
        }

        #endregion

        #region init / terminate

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            _scrollViewer = VisualTree.FindAssignableParent<ScrollViewer>(this);
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged += OnScrollChanged;
            }
            // Computed once on load, so the visibility flag is correct before any scroll event
            // arrives.
            UpdateIsVisibleInScrollViewer();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollChanged -= OnScrollChanged;
            }
            _scrollViewer = null;
            base.OnUnloaded(sender, e);
        }

        void UpdateIsVisibleInScrollViewer()
        {
            if (_scrollViewer != null)
            {
                // p is the panel's top-left corner in viewport coordinates. The panel counts as
                // visible while its height overlaps the viewport. Example: with ActualHeight 40
                // and ViewportHeight 300, p.Y = -30 is visible, while p.Y = -50 and p.Y = 310 are
                // not.
                var p = TranslatePoint(new Point(0, 0), _scrollViewer);
                IsVisibleInScrollViewer = IsVisible && -p.Y <= ActualHeight && p.Y <= _scrollViewer.ViewportHeight;
            }
            else
            {
                IsVisibleInScrollViewer = IsVisible;
            }
        }

        /// <summary>
        /// Starts true, so the first change a load can cause is to false, and that change triggers
        /// no refresh.
        /// </summary>
        bool _isVisibleInScrollViewer = true;

        public bool IsVisibleInScrollViewer
        {
            get => _isVisibleInScrollViewer;
            set
            {
                // Only a switch from false to true triggers a manual refresh, so a panel scrolled
                // out of view is brought up to date when it reappears. Becoming invisible does
                // nothing.
                if (_isVisibleInScrollViewer != value)
                {
                    _isVisibleInScrollViewer = value;
                    if (_isVisibleInScrollViewer)
                    {
                        RefreshTrigger(Braveren.NGStudio.Api.ViewChangeStates.Manual);
                    }
                }
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateIsVisibleInScrollViewer();
        }

        #endregion

        #region event handler
        private void OnScroll(ViewChangeStates manualChangeState)
        {
            Refresh(null, manualChangeState, false);
            // Cleared after the refresh, so the next range change posts a new one.
            _isScrollPending = false;
        }

        private void OnVisibleRangeChanged()
        {
            // The scroll state is captured only by the first change in a burst. Later changes made
            // while a refresh is pending do not update the state that gets passed.
            ViewChangeStates newState = SequenceModel == null ? Braveren.NGStudio.Api.ViewChangeStates.None : SequenceModel.ScrollState;
            if (!_isScrollPending)
            {
                // The call is queued on the dispatcher rather than run inline, so consecutive sets
                // of start and timespan end in a single Refresh that sees both values.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (Action<ViewChangeStates>)OnScroll, newState);
            }
            _isScrollPending = true;
        }
        #endregion

        #region Layout 
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A new width changes the pixels per second, so the refresh is tagged as a zoom.
            RefreshTrigger(Braveren.NGStudio.Api.ViewChangeStates.Zoom);
        }
        protected double GetXFromTime(double time)
        {
            // Example: start 10, timespan 60 and width 600 put time 25 at (25-10)/60*600 = 150 px.
            // A timespan that is not positive maps everything to 0.
            return VisibleTimespan > 0 ? (time - VisibleStartTime) / VisibleTimespan * ActualWidth : 0;
        }

        public double GetTimeFromX(double x)
        {
            // Inverse of GetXFromTime: with the same values, x 150 gives 10 + 150*60/600 = 25. A
            // zero width yields 0.
            return ActualWidth > 0 ? VisibleStartTime + x * VisibleTimespan / ActualWidth : 0;
        }

        protected virtual double GetWidthFromTimelength(double time)
        {
            // Example: a 6 s length in a 60 s window that is 600 px wide gives 60 px.
            return VisibleTimespan > 0 ? time / VisibleTimespan * ActualWidth : 0;
        }

        /// <summary>
        /// Used only when choosing the view detail for child creation. Overriding it changes which
        /// clips get child controls, not the size those children are given.
        /// </summary>
        protected virtual double GetViewDetailWidth(double time)
        {
            return GetWidthFromTimelength(time);
        }

        #endregion

        #region Element creation, property setting and positioning

        protected override void OnSetContainerProperties(FrameworkElement element, IReuseRequest request)
        {
            base.OnSetContainerProperties(element, request);
            IBasicClipScrollInfo clip = element as IBasicClipScrollInfo;
            // The clip's own timespan is the share of the panel's window that its width covers.
            // Example: duration 6 s, window 60 s and width 600 give clipWidth 60, and 60*60/600 =
            // 6 s. Overlaps are not included here.
            if (clip != null && ActualWidth > 0)
            {
                double clipWidth = GetWidthFromTimelength(Track.GetDuration(request.ClipIndex));
                clip.VisibleTimespan = VisibleTimespan * clipWidth / ActualWidth;
            }
            var info = element as IBasicControlInfo;
            if (info != null)
            {
                info.ParentVisibleStartTime = VisibleStartTime;
                info.ParentVisibleTimespan = VisibleTimespan;
            }
        }

        protected override void OnCreateRenderInfo(IBasicClipRenderInfo renderInfo)
        {
            // Attaches the panel's structure and model; OnRemoveRenderInfo sets both back to null.
            renderInfo.TrackStructure = TrackStructure;
            renderInfo.SequenceModel = SequenceModel;
        }

        protected override void OnRemoveRenderInfo(IBasicClipRenderInfo renderInfo)
        {
            renderInfo.TrackStructure = null;
            renderInfo.SequenceModel = null;
        }

        private void SpeedUp()
        {
            if (!ResDebug.Is_wPrintf_User_Level_Active(302u, 6u) ||
                ResDebug.Is_wPrintf_User_Level_Active(302u, 31u))
                return;
            bool isOK = false;

            if (ManualViewChangeState == Braveren.NGStudio.Api.ViewChangeStates.Time)
            {
                if (iStat == null)
                    iStat = PublicInterface.Get<IStatistics>();
                if (iStat == null)
                    return;
                double dist;
                int maxperstep;
                iStat.GetMouseStatistics(out dist, out maxperstep);
                if (dist > 2 || maxperstep > 70)
                {
                    if (!_bSpeedUp)
                    {
                        _bSpeedUp = true;
                        DebugLog.Traceln(0u, 2u, "DISABLE WAVEFORM/PICON dist {0}, mps {1}", dist, maxperstep);
                        ResDebug.Set_wPrintf_Level(302u, 0u, true);
                        ResDebug.Set_wPrintf_Level(302u, 1u, true);
                        ResDebug.Set_wPrintf_Level(302u, 2u, true);
                    }
                }
                else
                {
                    isOK = true;
                }
            }
            if (isOK || ManualViewChangeState != Braveren.NGStudio.Api.ViewChangeStates.Time)
            {
                if (_bSpeedUp)
                {
                    _bSpeedUp = false;
                    DebugLog.Traceln(0u, 2u, "ENABLE WAVEFORM/PICON");
                    ResDebug.Set_wPrintf_Level(302u, 0u, false);
                    ResDebug.Set_wPrintf_Level(302u, 1u, false);
                    ResDebug.Set_wPrintf_Level(302u, 2u, false);
                }
            }
        }

        protected override void OnSetZOrder(UIElement element)
        {
            if (Track != null)
            {
                var info = element as IBasicControlInfo;
                // The ZIndex comes from the track's per-clip z order, so overlapping children
                // stack in the order the track defines.
                Panel.SetZIndex(element, Track.GetZOrder(info.ClipIndex));
            }
        }

        private void ExtendRangeToTransitions(ITrack track, ref uint startClipIndex, ref uint endClipIndex)
        {
            // Works on the half-open range [start, end) and only when it holds at least one clip.
            // Each side can grow by at most one clip, and only within 0 to the clip count.
            if (endClipIndex - startClipIndex > 0)
            {
                if (endClipIndex < track.GetClipCount())
                {
                    // Example: a last clip in range with recIn 20, duration 5 and fade-out 1 gives
                    // 24 > 0, so end grows from 7 to 8.
                    double time = track.GetRecIn(endClipIndex - 1) + track.GetDuration(endClipIndex - 1) - track.GetRecFadeOut(endClipIndex - 1);
                    if (time > 0)
                    {
                        ++endClipIndex;
                    }
                }
                if (startClipIndex > 0)
                {
                    // The range extends one clip to the left only when the first clip's fade-in
                    // exceeds its recIn.
                    double time = track.GetRecFadeIn(startClipIndex) - track.GetRecIn(startClipIndex);
                    if (time > 0)
                    {
                        --startClipIndex;
                    }
                }
            }
        }

        private void updateInternalChildByIndex(ITrack track, IBasicClipRenderInfo renderInfo, uint clipIndex, uint oldClipIndex)
        {
            double overlapStart = track.GetOverlapIn(clipIndex);
            double overlapend = track.GetOverlapOut(clipIndex);
            double dur = track.GetDuration(clipIndex);
            // The render length includes the overlap on both sides, the same span
            // OnSetInternalContainerSize uses for the child's width.
            double renderLength = dur + overlapStart + overlapend;
            // Only fullcontrol detail gets a child here. The per-clip override from GetViewDetail
            // can raise or lower the level chosen from the width.
            if (GetViewDetail(renderInfo, GetViewDetailWidth(renderLength), clipIndex, track) == ViewDetail.fullcontrol)
            {
                // The clip's previous index is passed alongside its current one. The
                // three-argument overload passes the same index twice.
                CreateOrReuseInternalChild(new ReuseRequest(clipIndex, oldClipIndex));
            }
        }

        private void updateInternalChildByIndex(ITrack track, IBasicClipRenderInfo renderInfo, uint clipIndex)
        {
            updateInternalChildByIndex(track, renderInfo, clipIndex, clipIndex);
        }

        private void tryUpdateBestMatchingChildren(uint startClipIndex, uint endClipIndex, out IEnumerable<uint> updatedIndices)
        {
            // Each pair maps a Key to a Value, and the caller treats the Value as the current clip
            // index and the Key as the old one. Sorting by Key places pairs with equal Keys next
            // to each other.
            IEnumerable<KeyValuePair<uint, uint>> availableIndexMappings = from x in RefreshDetection.GetTrackClipIndexChanges(Sequence, _changeInfos, TrackStructure.TrackIndex) orderby x.Key ascending select x;

            List<KeyValuePair<uint, uint>> filteredUpdateIndicies = new List<KeyValuePair<uint, uint>>(availableIndexMappings.Count());
            List<uint> updatedIndicesRet = new List<uint>();

            // The sentinel means no Key has been kept yet.
            uint previousClipIndex = uint.MaxValue;

            foreach(KeyValuePair<uint, uint> indexMapping in availableIndexMappings)
            {
                // The range test is inclusive at both ends, unlike the caller's loop, which stops
                // before endClipIndex.
                bool isInClipRange = (indexMapping.Value >= startClipIndex && indexMapping.Value <= endClipIndex);
                // Compared with the last kept Key, so each Key is used at most once. Example: with
                // pairs (2,3), (2,4), (5,5) and range 3–6, the pairs (2,3) and (5,5) are kept.
                bool isNotPreSelected = indexMapping.Key != previousClipIndex;

                if (isInClipRange && isNotPreSelected)
                {
                    filteredUpdateIndicies.Add(indexMapping);
                    updatedIndicesRet.Add(indexMapping.Value);
                    previousClipIndex = indexMapping.Key;
                }
            }

            IBasicClipRenderInfo renderInfo = GetRenderInfo();
            ITrack track = Track;
            foreach (KeyValuePair<uint, uint> updatedIndex in filteredUpdateIndicies)
            {
                // The caller skips the returned Values, so these clips are not updated a second
                // time under their own index.
                updateInternalChildByIndex(track, renderInfo, updatedIndex.Value, updatedIndex.Key);
            }

            updatedIndices = updatedIndicesRet;
        }

        protected override bool OnUpdateInternalChildrenCore()
        {
            // The scope object is disposed in the finally block, so it ends even when the update
            // throws.
            Braveren.AppFramework.GBMess cscope = new Braveren.AppFramework.GBMess(DebugUser.Perf.Misc.OpenEditor, "GenericTrackPanel.OnUpdateInternalChildren");

            try
            {
                ITrack track = Track;
                // Skips everything when there is no track, no clips, or a zero-sized panel, and
                // reports true in every case.
                if (track != null && track.GetClipCount() > 0 && ActualWidth > 0 && ActualHeight > 0)
                {
                    uint startClipIndex, endClipIndex;
                    // Asks the sequence for the clips that cover the visible window; OnRender
                    // computes the same range, so children and direct drawing cover the same
                    // clips.
                    Sequence.GetRange(TrackStructure.TrackIndex, VisibleStartTime, VisibleStartTime + VisibleTimespan, out startClipIndex, out endClipIndex);
                    ExtendRangeToTransitions(track, ref startClipIndex, ref endClipIndex);

                    // An empty default, so when the mapping step is skipped every index in the
                    // loop counts as not yet updated.
                    IEnumerable<uint> updatedIndices = new List<uint>();

                    if (endClipIndex > startClipIndex)
                    {
                        tryUpdateBestMatchingChildren(startClipIndex, endClipIndex, out updatedIndices);
                    }

                    IBasicClipRenderInfo renderInfo = GetRenderInfo();
                    for (uint clipIndex = startClipIndex; clipIndex < endClipIndex; ++clipIndex)
                    {
                        if(!updatedIndices.Contains(clipIndex))
                        {
                            updateInternalChildByIndex(track, renderInfo, clipIndex);
                        }
                    }
                }
            }
            finally
            {
                cscope?.Dispose();
            }
            return true;
        }

        protected override void OnSetInternalContainerSize(FrameworkElement element, IReuseRequest request)
        {
            // Duration plus both overlaps, which matches the width from
            // OnGetInternalChildPositionRect, so the child fills its slot. The height follows the
            // panel.
            element.Width = GetWidthFromTimelength(Track.GetDuration(request.ClipIndex) + Track.GetOverlapIn(request.ClipIndex) + Track.GetOverlapOut(request.ClipIndex));
            element.Height = ActualHeight;
        }

        protected override Rect OnGetInternalChildPositionRect(FrameworkElement element, IBasicControlInfo info)
        {
            ITrack track = Track;
            // Missing, invalid or out-of-range clips get an empty rect, and the track is not
            // queried for them.
            if (track == null || !track.Valid || info.ClipIndex >= track.GetClipCount())
            {
                return new Rect(0,0,0,0);
            }
            double overlapOut = track.GetOverlapOut(info.ClipIndex);
            double overlapStart = track.GetOverlapIn(info.ClipIndex);
            double recIn = track.GetRecIn(info.ClipIndex);
            double dur = track.GetDuration(info.ClipIndex);
            double width = GetWidthFromTimelength(dur + overlapStart + overlapOut);
            // The left edge lies overlapStart before recIn. Example: recIn 12 and overlap-in 2
            // place x at time 10.
            double x = GetXFromTime(recIn - overlapStart);
            return new Rect(new Point(x, 0), new Size(width, ActualHeight));
        }
        #endregion

        #region Rendering
        private ViewDetail GetViewDetail(IBasicClipRenderInfo renderInfo, double l, uint clipIndex, ITrack track)
        {
            // The detail is first chosen from the width alone. A per-clip override replaces it
            // unless the override is none.
            ViewDetail detail = renderInfo.GetViewDetail(l);
            ViewDetail detailOverride = renderInfo.GetViewDetailOverride(l, clipIndex, track);
            if (detailOverride != ViewDetail.none)
            {
                detail = detailOverride;
            }
            return detail;
        }
        #region Utility classes

        interface IRenderDescription
        {
            void Render(DrawingContext dc);
        };

        /// <summary>
        /// Collects consecutive full-detail clips into one rectangle that RenderBlock draws in a
        /// single call. A clip joins when the block is empty, or when it starts less than BLOCK_GAP
        /// px after the block's right edge, does not end before that edge, and matches the block's
        /// selection and object type. Example: block 0–50 takes a clip at 52–80 (gap 2) and becomes
        /// 0–80, but rejects one at 54–80 (gap 4).
        /// </summary>
        class BlockRenderDescription : IRenderDescription
        {
            private const double BLOCK_GAP = 3.0;

            private IBasicClipRenderInfo _renderInfo;
            private Rect _blockRect;
            private bool _isEmpty;
            private Braveren.PinnacleServices.ObjectType _objectType;
            private bool _isSelected;

            public BlockRenderDescription(IBasicClipRenderInfo renderInfo)
            {
                _renderInfo = renderInfo;
                _isEmpty = true;
                _blockRect = new Rect();
            }

            private bool MatchesBlock(ITrack track, uint clipIndex, Rect renderRect)
            {
                ViewDetail detail = _renderInfo.GetViewDetail(renderRect.Width);
                // A clip that does not reach full detail is refused even by an empty block.
                if (detail != ViewDetail.full)
                    return false;

                if (_isEmpty)
                    return true;

                // Overlapping clips give a negative distance and pass this test.
                double dist = renderRect.Left - _blockRect.Right;

                if (dist >= BLOCK_GAP)
                    return false;

                if (renderRect.Right < _blockRect.Right)
                    return false;

                if (_isSelected != track.IsSelected(clipIndex))
                    return false;

                if (track.GetClip(clipIndex).ObjectType != _objectType)
                    return false;

                return true;
            }

            public bool TryBlockClip(ITrack track, uint clipIndex, Rect clipRenderRect)
            {
                if (!MatchesBlock(track, clipIndex, clipRenderRect))
                    return false;

                if (_isEmpty)
                {
                    // The first clip fixes the selection state and object type that every later
                    // clip must match.
                    _blockRect = clipRenderRect;
                    _isSelected = track.IsSelected(clipIndex);
                    _objectType = track.GetClip(clipIndex).ObjectType;
                    _isEmpty = false;
                }
                else
                {
                    // Rect is a struct, so Union grows this field in place.
                    _blockRect.Union(clipRenderRect);
                }

                return true;
            }

            public void Render(DrawingContext dc)
            {
                // An empty block draws nothing, so a fresh block can be flushed safely.
                if (_isEmpty)
                    return;

                _renderInfo.RenderBlock(dc, _blockRect, _objectType, _isSelected);
            }
        }

        class ClipRenderDescription : IRenderDescription
        {
            public ClipRenderDescription(IBasicClipRenderInfo renderInfo, ITrack track, uint clipIndex, Rect clipRenderRect)
            {
                _renderInfo = renderInfo;
                _track = track;
                _clipIndex = clipIndex;
                _renderRect = clipRenderRect;
            }

            private IBasicClipRenderInfo _renderInfo;
            private Rect _renderRect = new Rect();
            private ITrack _track;
            private uint _clipIndex;

            public void Render(DrawingContext dc)
            {
                // Only none, full and simple are handled, and the detail is chosen from the width
                // alone, without the per-clip override. Other levels, such as fullcontrol, draw
                // nothing here.
                switch (_renderInfo.GetViewDetail(_renderRect.Width))
                {
                    case ViewDetail.none:
                        return;
                    case ViewDetail.full:
                        _renderInfo.RenderFull(dc, _renderRect, _clipIndex);
                        break;
                    case ViewDetail.simple:
                        _renderInfo.RenderSimple(dc, _renderRect, _track, _clipIndex, _track.IsSelected(_clipIndex));
                        break;
                }
            }
        }
        #endregion

        private void OnRenderPaintClips(DrawingContext dc, uint startClipIndex, uint endClipIndex)
        {
            // Equal indices leave nothing to draw.
            if (endClipIndex - startClipIndex <= 0)
            {
                return;
            }
            Braveren.AppFramework.GBMess cscope = new Braveren.AppFramework.GBMess(DebugUser.Perf.Misc.OpenEditor, "GenericTrackPanel.OnRenderPaintClips");
            try
            {
                ITrack track = Track;
                IBasicClipRenderInfo renderInfo = GetRenderInfo();
                double actualHeight = ActualHeight;

                LinkedList<IRenderDescription> renderDescriptions = new LinkedList<IRenderDescription>();
                BlockRenderDescription blockRenderDescription = new BlockRenderDescription(renderInfo);

                for (uint clipIndex = startClipIndex; clipIndex < endClipIndex; ++clipIndex)
                {
                    // determine renderinfo for all clips

                    double overlapStart = track.GetOverlapIn(clipIndex);
                    double overlapend = track.GetOverlapOut(clipIndex);
                    double clipRecIn = track.GetRecIn(clipIndex);
                    double dur = track.GetDuration(clipIndex);
                    double clipLength = dur + overlapStart + overlapend;

                    double clipWidth = GetWidthFromTimelength(clipLength);
                    // The clip is placed from its start minus the overlap-in, matching the child
                    // layout in OnGetInternalChildPositionRect.
                    double clipX = GetXFromTime(clipRecIn - overlapStart);

                    // Values within 1e-6 of 0 are snapped to 0; clips starting left of the view
                    // keep their negative x.
                    if (Math.Abs(clipX) < 0.000001)
                    {
                        clipX = 0;
                    }
                    // Widths below 1e-6, including negative ones, become 0.
                    if (clipWidth < 0.000001)
                    {
                        clipWidth = 0;
                    }

                    Rect clipRenderRect = new Rect(clipX, 0, clipWidth, actualHeight);

                    // Try to block the clip with the block state. If this fails,
                    // render the block state and create a new one.
                    if (!blockRenderDescription.TryBlockClip(track, clipIndex, clipRenderRect))
                    {
                        // The current block is flushed before a new one starts, so blocks are
                        // drawn in clip order.
                        blockRenderDescription.Render(dc);
                        blockRenderDescription = new BlockRenderDescription(renderInfo);
                        // Block render desc is new, so internal failure means that we
                        // just render this clip. No special (selected) clip specialities.
                        if (!blockRenderDescription.TryBlockClip(track, clipIndex, clipRenderRect))
                        {
                            IRenderDescription desc = new ClipRenderDescription(renderInfo, track, clipIndex, clipRenderRect);
                            if (track.IsSelected(clipIndex))
                                renderDescriptions.AddLast(desc);
                            else
                                desc.Render(dc);
                        }
                    }
                }

                // The loop never flushes the last block itself, so it is drawn here.
                blockRenderDescription.Render(dc);

                // Render selected clips at last.
                foreach (var desc in renderDescriptions)
                    desc.Render(dc);
            }
            finally
            {
                cscope?.Dispose();
            }
        }

        /// <summary>
        /// Hook for a track that has no clips or no structure; the base implementation draws
        /// nothing.
        /// </summary>
        protected virtual void OnRenderNoClips(DrawingContext dc)
        {
        }

        protected override void OnRender(DrawingContext dc)
        {
            Braveren.AppFramework.GBMess cscope = new Braveren.AppFramework.GBMess(DebugUser.Perf.Misc.OpenEditor,
                $"GenericTrackPanel.OnRender - {IsListenToSimulation}, {this.TrackStructure?.TrackIndex}");

            try
            {
                base.OnRender(dc);
                // Clips are drawn directly only when RenderLogic contains the RenderBlocking flag.
                if ((RenderLogic & GenericPanelRenderLogic.RenderBlocking) > 0)
                {
                    // Panels under 2 px in either dimension, and tracks that are missing or
                    // invalid, draw nothing beyond what the base draws.
                    if (ActualWidth < 2 || ActualHeight < 2 || Track == null || !Track.Valid)
                    {
                        return;
                    }

                    if (TrackStructure == null || Track.GetClipCount() == 0)
                    {
                        OnRenderNoClips(dc);
                        return;
                    }
                    // determine all visible clips

                    uint startClipIndex, endClipIndex;
                    Sequence.GetRange(TrackStructure.TrackIndex, VisibleStartTime, VisibleStartTime + VisibleTimespan, out startClipIndex, out endClipIndex);
                    // The widened range matches the one used to create children in
                    // OnUpdateInternalChildrenCore.
                    ExtendRangeToTransitions(Track, ref startClipIndex, ref endClipIndex);
                    OnRenderPaintClips(dc, startClipIndex, endClipIndex);
                }
            }
            finally
            {
                cscope?.Dispose();
            }
        }
        #endregion
    }
}
