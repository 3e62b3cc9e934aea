/*
 * Base panel for clip views that keeps a pool of clip control children and recycles them on each
 * refresh instead of rebuilding them. A refresh marks every child unused while remembering which
 * ones were in use. A subclass's OnUpdateInternalChildrenCore then calls
 * CreateOrReuseInternalChild for each clip to show: a previously active child matching that clip
 * is reclaimed at once, and other requests wait until every exact match has been claimed. The
 * waiting requests then take any free child of the right view type or a newly created one, and
 * leftover children are collapsed. Arrange places each used child at a subclass-supplied rectangle
 * and can animate it from its old rectangle.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents {
    public abstract class GenericPanel : Panel{
        /// <summary>
        /// Read only when the panel first loads, so setting it afterwards neither starts nor stops
        /// background creation.
        /// </summary>
        public static readonly DependencyProperty CreateChildrenInBackgroundProperty = DependencyProperty.Register("CreateChildrenInBackground", typeof(bool), typeof(GenericPanel));

        /// <summary>
        /// The change callback moves the ChangeEvent subscription from the old structure to the new
        /// one.
        /// </summary>
        public static readonly DependencyProperty TrackStructureProperty = DependencyProperty.Register("TrackStructure", typeof(ITrackViewStructure), typeof(GenericPanel), new PropertyMetadata(OnTrackStructureChanged));

        /// <summary>
        /// Selects which registered factory builds child controls and which existing children count
        /// as matching a request.
        /// </summary>
        public static readonly DependencyProperty GenericViewIDProperty = DependencyProperty.Register("GenericViewID",  typeof(string), typeof(GenericPanel), new UIPropertyMetadata(""));

        /// <summary>
        /// RefreshVisual tests only the FullControl bit; without that bit a refresh leaves the
        /// children untouched and just invalidates the visual.
        /// </summary>
        public static readonly DependencyProperty RenderLogicProperty    = DependencyProperty.Register("RenderLogic", typeof(GenericPanelRenderLogic), typeof(GenericPanel), new UIPropertyMetadata(GenericPanelRenderLogic.RenderBlockingAndFullControl));

        public bool CreateChildrenInBackground {
            get { return (bool)GetValue(CreateChildrenInBackgroundProperty); }
            set { SetValue(CreateChildrenInBackgroundProperty, value); }
        }

        public ITrackViewStructure TrackStructure {
            get { return (ITrackViewStructure)GetValue(TrackStructureProperty); }
            set { SetValue(TrackStructureProperty, value); }
        }

        public string GenericViewID {
            get { return (string)GetValue(GenericViewIDProperty); }
            set { SetValue(GenericViewIDProperty, value); }
        }

        public GenericPanelRenderLogic RenderLogic {
            get { return (GenericPanelRenderLogic)GetValue(RenderLogicProperty); }
            set { SetValue(RenderLogicProperty, value); }
        }

        /// <summary>
        /// Requests with no previously active match, collected between BeginUpdateInternalChildren
        /// and EndUpdateInternalChildren and served at the end.
        /// </summary>
        private readonly List<IReuseRequest> _pendingReuseRequestList = new List<IReuseRequest>();

        /// <summary>
        /// Render info containers kept for drawing, separate from InternalChildren and released on
        /// unload.
        /// </summary>
        private readonly List<IBasicClipRenderInfo> _renderInfoList;

        private readonly IClipControlRegister _clipRegister;
        private          DispatcherTimer      _childCreatorTimer;
        private          ViewChangeStates     _manualViewChangeStates;
        /// <summary>
        /// Children that were in use when the current refresh began; filled and cleared inside
        /// RefreshVisual and searched first for exact matches.
        /// </summary>
        private readonly List<ITimelineClipControl> _lastActiveChildren = new List<ITimelineClipControl>();

        /// <summary>
        /// One-shot request for an animated arrange. ArrangeOverride resets it after every visible
        /// arrange, so it must be set again before each layout change that should animate.
        /// </summary>
        protected bool _animateLayoutTrigger;

        /// <summary>
        /// Per-element values gathered in the arrange loop, so animations start only after every
        /// child has been arranged.
        /// </summary>
        private class ItemAnimationInfo {
            public double AnimateFromX;
            public Point ScaleCenter;
            public double ScaleRatioX = 1d;
            public double ScaleRatioY = 1d;
        }

        #region Change Anino

        /// <summary>
        /// Animation also needs _animateLayoutTrigger; this flag alone never animates.
        /// </summary>
        public static readonly DependencyProperty AnimateLayoutProperty = DependencyProperty.Register(
            "AnimateLayout", typeof(bool), typeof(GenericPanel), new PropertyMetadata(false)
            );

        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register(
            "AnimationDuration", typeof(Duration), typeof(GenericPanel), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(250)))
            );

        /// <summary>
        /// Applied to the translation only; the scale animations run without deceleration.
        /// </summary>
        public static readonly DependencyProperty AnimationDecelerationRatioProperty = DependencyProperty.Register(
            "AnimationDecelerationRatio", typeof(double), typeof(GenericPanel), new PropertyMetadata(0.0)
            );

        public bool AnimateLayout {
            get {
                return ((bool) GetValue(AnimateLayoutProperty));
            }
            set {
                SetValue(AnimateLayoutProperty, value);
            }
        }

        public Duration AnimationDuration {
            get {
                return ((Duration) GetValue(AnimationDurationProperty));
            }
            set {
                SetValue(AnimationDurationProperty, value);
            }
        }

        public double AnimationDecelerationRatio {
            get {
                return ((double) GetValue(AnimationDecelerationRatioProperty));
            }
            set {
                SetValue(AnimationDecelerationRatioProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Fetches the clip control register once; every container creation and view id match goes
        /// through it.
        /// </summary>
        public GenericPanel() {
            _renderInfoList = new List<IBasicClipRenderInfo>();

            _clipRegister = PublicInterface.Get<IClipControlRegister>();
            ClipToBounds  = true;
            IsVisibleChanged += OnIsVisibleChanged;
            Loaded   += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Guards against repeated Loaded or Unloaded events, so setup and teardown each run once
        /// per load cycle.
        /// </summary>
        private bool _loaded = false;

        protected virtual void OnLoaded(object sender, RoutedEventArgs e) {
            if (! _loaded) {
                _loaded = true;
                OnSingleLoaded();
            }
        }

        protected virtual void OnUnloaded( object sender, RoutedEventArgs e ) {
            if( _loaded ) {
                _loaded = false;
                OnSingleUnloaded();
            }
        }

        /// <summary>
        /// Creates one render info container up front for the current view id, without adding it as
        /// a child. With background creation on, a timer then fills the pool while the application
        /// is idle.
        /// </summary>
        protected virtual void OnSingleLoaded() {
            IBasicClipRenderInfo tmp = CreateClipContainer();
            OnCreateRenderInfo(tmp);

            _renderInfoList.Add(tmp);


            if (CreateChildrenInBackground) {
                // Fires every 400 ms at ApplicationIdle priority on this panel's dispatcher.
                _childCreatorTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(400), DispatcherPriority.ApplicationIdle, ChildCreatorTick, Dispatcher);
                _childCreatorTimer.Start();
            }

            PublicEvent.Attach<FlushCache>(new FlushCache(OnFlushCache));
        }

        /// <summary>
        /// Removes every child not marked used. The index only advances when nothing was removed,
        /// because a removal shifts later children down: for [unused, used], the first is removed,
        /// and the used one, now at index 0, is checked next.
        /// </summary>
        private void OnFlushCache(object hint) {
            int i = 0;
            while (i < InternalChildren.Count) {
                if (!((InternalChildren[i] as IBasicControlInfo).IsUsed)) {
                    InternalChildren.Remove(InternalChildren[i]);
                } else {
                    i++;
                }
            }
        }

        /// <summary>
        /// Caps the total child count, not the number the timer adds; children created by refreshes
        /// count toward it too.
        /// </summary>
        protected virtual int GetMaxChildsBackGroundCreate() {
            return 15;
        }

        /// <summary>
        /// Adds one container per tick until the child count reaches the cap, then stops the timer
        /// for good.
        /// </summary>
        protected virtual void ChildCreatorTick(object sender, EventArgs e) {
            if (InternalChildren.Count < GetMaxChildsBackGroundCreate()) {
                ITimelineClipControl clipControl = CreateClipContainer();

                UIElement element = clipControl as UIElement;

                // Collapsed so the pre-built container stays out of measure and arrange until a
                // reuse shows it.
                element.Visibility = Visibility.Collapsed;

                InternalChildren.Add(element);

            } else {
                _childCreatorTimer.Stop();
            }
        }

        /// <summary>
        /// Stops background creation, releases every render info through OnRemoveRenderInfo and
        /// detaches the cache flush handler; the children themselves stay in the panel.
        /// </summary>
        protected virtual void OnSingleUnloaded() {

            if (_childCreatorTimer != null) {
                _childCreatorTimer.Stop();
            }

            foreach (IBasicClipRenderInfo renderInfo in _renderInfoList) {
                OnRemoveRenderInfo(renderInfo);
            }
            _renderInfoList.Clear();

            PublicEvent.Detach<FlushCache>(new FlushCache(OnFlushCache));
        }

        /// <summary>
        /// Becoming visible forces a full visual refresh, because RefreshTrigger ignores refreshes
        /// while the panel is hidden.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (IsVisible) {
                RefreshTrigger(ViewChangeStates.ALL_VISUAL);
            }
        }

        private static void OnTrackStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as GenericPanel).OnTrackStructureChanged(e);
        }

        /// <summary>
        /// The forced call with "TrackStructure" lets subclasses react to the new structure; in
        /// this class only "IsActive" has an effect. An inactive structure hides all children, and
        /// an active one triggers a refresh.
        /// </summary>
        protected virtual void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e) {
            if (e.OldValue != null) {
                (e.OldValue as ITrackViewStructure).ChangeEvent -= OnTrackStructurePropertyChanged;
            }
            if (e.NewValue != null) {
                TrackStructure.ChangeEvent += OnTrackStructurePropertyChanged;
                OnTrackStructurePropertyChanged(TrackStructure, "TrackStructure");
                CheckTrackActive();
                if (TrackStructure.IsActive) {
                    RefreshTrigger(ViewChangeStates.TRACK_STRUCTURE);
                }
            }
        }

        /// <summary>
        /// Marks every child free and collapses it, so a later refresh can reuse all of them.
        /// </summary>
        private void DisableInternalchildren() {
            foreach (FrameworkElement element in InternalChildren) {
                (element as IBasicControlInfo).IsUsed = false;
                element.Visibility = Visibility.Collapsed;
            }
        }

        private void CheckTrackActive() {
            if (TrackStructure == null) {
                return;
            }
            if (! TrackStructure.IsActive) {
                DisableInternalchildren();
            }
        }

        /// <summary>
        /// Only IsActive changes are handled here, and becoming active does not by itself cause a
        /// refresh in this class.
        /// </summary>
        protected virtual void OnTrackStructurePropertyChanged(ITrackViewStructure sender, string propertyName) {
            if (propertyName == "IsActive") {
                CheckTrackActive();
            }
        }

        /// <summary>
        /// This hook and the next one run in ReuseContainer before the clip identity is assigned;
        /// the defaults do nothing.
        /// </summary>
        protected virtual void OnSetInternalContainerSize(FrameworkElement element, IReuseRequest request) {
        }

        protected virtual void OnSetContainerProperties(FrameworkElement element, IReuseRequest request) {
        }

        /// <summary>
        /// Order matters: subclass hooks set properties and size first, then the track, clip index
        /// and view id are assigned, the element is shown and RefreshClip runs, and only after that
        /// is the child marked used. Elements that are not IBasicControlInfo are ignored.
        /// </summary>
        protected void ReuseContainer(FrameworkElement element, IReuseRequest request, bool isNativeChild) {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ReuseChild")) {
                IBasicControlInfo control = element as IBasicControlInfo;
                if (control == null) {
                    return;
                }
                OnSetContainerProperties(element, request);
                OnSetInternalContainerSize(element, request);
                control.TrackStructure = TrackStructure;
                control.ClipIndex      = request.ClipIndex;
                control.GenericViewID  = GenericViewID;
                element.Visibility     = Visibility.Visible;
                RefreshClip(control, isNativeChild);
                control.IsUsed = true;
            }
        }

        /// <summary>
        /// The view change state of the current refresh; RefreshTrigger sets it before
        /// RefreshVisual runs, so overrides can read what changed.
        /// </summary>
        protected ViewChangeStates ManualViewChangeState {
            get { return _manualViewChangeStates; }
            set { _manualViewChangeStates = value; }
        }

        /// <summary>
        /// isNativeChild is true when the child was active before this refresh and matched the
        /// request, and false for a free or newly created container.
        /// </summary>
        protected abstract void RefreshClip(IBasicControlInfo clipInfo, bool isNativeChild);

        /// <summary>
        /// Builds a new control through the factory registered for GenericViewID; the result is not
        /// added to the panel here.
        /// </summary>
        protected ITimelineClipControl CreateClipContainer() {
            ITimelineClipControl newClipControl = _clipRegister.CreateControl(GenericViewID);
            return newClipControl;
        }

        /// <summary>
        /// Compares the child's current index with SearchClipIndex rather than ClipIndex, so a
        /// request can claim a control that showed another index, and ReuseContainer then reassigns
        /// it to ClipIndex.
        /// </summary>
        protected virtual bool MatchReuseRequest(IBasicControlInfo child, IReuseRequest request) {
            return child.ClipIndex == request.SearchClipIndex && _clipRegister.IsControlMatchViewId(child, GenericViewID);
        }

        /// <summary>
        /// Searches only the children that were active before this refresh and are not yet claimed,
        /// returning the first match.
        /// </summary>
        private FrameworkElement GetMatchingFreeChildElement(IReuseRequest request, out bool isNativeControl) {
            isNativeControl = false;

            for (int i = 0; i < _lastActiveChildren.Count; i++) {
                if (! _lastActiveChildren[i].IsUsed && MatchReuseRequest(_lastActiveChildren[i], request)) {
                    isNativeControl = true;
                    return _lastActiveChildren[i] as FrameworkElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Scans all children from last to first for one that is free and built for the current
        /// view id, so later-added children are handed out first.
        /// </summary>
        private FrameworkElement GetNextFreeChildElement() {
            UIElementCollection children = InternalChildren;
            for (int i = (children.Count - 1); i >= 0; i--) {
                IBasicControlInfo child = children[i] as IBasicControlInfo;
                if (! child.IsUsed && _clipRegister.IsControlMatchViewId(child, GenericViewID)) {
                    return children[i] as FrameworkElement;
                }
            }
            return null;
        }

        /// <summary>
        /// Pending requests are cleared before the subclass's update pass and served after it, so
        /// direct reuse of exact matches always happens first.
        /// </summary>
        protected bool OnUpdateInternalChildren() {
            BeginUpdateInternalChildren();
            bool ret = OnUpdateInternalChildrenCore();
            EndUpdateInternalChildren();
            return ret;
        }

        /// <summary>
        /// Subclasses override this to call CreateOrReuseInternalChild for each clip; the base
        /// issues no requests.
        /// </summary>
        protected virtual bool OnUpdateInternalChildrenCore() {
            return false;
        }

        protected virtual void BeginUpdateInternalChildren() {
            ClearPendingReuseRequests();
        }

        protected virtual void EndUpdateInternalChildren() {
            DoPendingReuseRequests();
        }

        /// <summary>
        /// With an unbounded size it returns a fixed 800 by 100 and measures no children. Otherwise
        /// only visible children are measured, and the panel claims the whole available size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            if (double.IsInfinity(availableSize.Height) || double.IsInfinity(availableSize.Width)) {
                return new Size(800, 100);
            }

            foreach (UIElement child in InternalChildren) {
                if (child.Visibility == Visibility.Visible) {
                    child.Measure(availableSize);
                }
            }

            return availableSize;
        }

        /// <summary>
        /// A hidden panel skips arranging and keeps the animation trigger set.
        /// </summary>
        protected override Size ArrangeOverride( Size finalSize ) {
            if( !IsVisible ) {
                return finalSize;
            }

            Dictionary<FrameworkElement,ItemAnimationInfo> animationList = new Dictionary<FrameworkElement,ItemAnimationInfo>();

            // Animation needs both the AnimateLayout property and the one-shot trigger.
            bool animateLayoutIfNeeded = AnimateLayout && _animateLayoutTrigger;

            foreach( FrameworkElement element in InternalChildren ){
                if((element.Visibility == Visibility.Visible)) {
                    IBasicControlInfo clipElement = element as IBasicControlInfo;
                    // Children that are visible but unused are neither arranged nor animated.
                    if(clipElement == null || !clipElement.IsUsed) {
                        continue;
                    }

                    Rect newPositionRect = OnGetInternalChildPositionRect(element, clipElement);
                    element.Arrange(newPositionRect);
                    //Animate the position movement before moving element.
                    if (animateLayoutIfNeeded) {
                        Rect oldPositionRect = OnGetInternalChildOldPositionRect(element, clipElement);
                        // Animates only when X moved by more than one unit or the width changed.
                        if (Math.Abs(oldPositionRect.X - newPositionRect.X) > 1 || ! oldPositionRect.Width.AreClose(newPositionRect.Width)) {
                            // The offset from the new centre to the old one, so the element starts
                            // where it was. For old X 100 and width 50, and new X 140 and width
                            // 30: 125 minus 155 gives -30, which eases to 0.
                            double animateFromX = (oldPositionRect.X + (oldPositionRect.Width / 2)) - newPositionRect.X - (newPositionRect.Width / 2);
                            // Old size over new size, at least 0.01. With widths 50 and 30, X
                            // starts at about 1.67 and eases to 1. A new size of zero gives
                            // no scaling.
                            double scaleRatioX = newPositionRect.Width  > 0 ? Math.Max(0.01, oldPositionRect.Width  / newPositionRect.Width)  : 1d;
                            double scaleRatioY = newPositionRect.Height > 0 ? Math.Max(0.01, oldPositionRect.Height / newPositionRect.Height) : 1d;

                            // The scale centre is the middle of the old size, in the element's own
                            // coordinates.
                            Point scaleCenter = new Point(oldPositionRect.Width / 2d, oldPositionRect.Height  / 2d);

                            animationList.Add(element, new ItemAnimationInfo {
                                                                                  AnimateFromX = animateFromX,
                                                                                  ScaleRatioX = scaleRatioX,
                                                                                  ScaleRatioY = scaleRatioY,
                                                                                  ScaleCenter = scaleCenter
                                                                              }
                                );
                        }
                    }
                }
            }

            foreach (KeyValuePair<FrameworkElement, ItemAnimationInfo> animationItem in animationList) {
                FrameworkElement element = animationItem.Key;
                //Trigger animation
                double animateFromX = animationItem.Value.AnimateFromX;

                double scaleRatioX = animationItem.Value.ScaleRatioX;
                double scaleRatioY = animationItem.Value.ScaleRatioY;
                Point scaleCenter = animationItem.Value.ScaleCenter;

                // Replaces any existing RenderTransform on each animated element.
                TransformGroup transformGroup = new TransformGroup();
                element.RenderTransform = transformGroup;
                TranslateTransform animateTransform = new TranslateTransform(0, 0);
                transformGroup.Children.Add(animateTransform);

                DoubleAnimation translateAnimation = new DoubleAnimation(animateFromX, 0, AnimationDuration);
                translateAnimation.DecelerationRatio = AnimationDecelerationRatio; //Add Decceleration effect.
                translateAnimation.Freeze();

                // A scale transform is added only when at least one axis ratio is not one, and
                // only those axes are animated.
                bool isNeedAnimateWidth = ! scaleRatioX.IsOne();
                bool isNeedAnimateHeight = ! scaleRatioY.IsOne();
                if (isNeedAnimateWidth || isNeedAnimateHeight) {
                    ScaleTransform scaleTranform = new ScaleTransform(1d, 1d, scaleCenter.X, scaleCenter.Y);
                    transformGroup.Children.Add(scaleTranform);
                    if (isNeedAnimateWidth) {
                        DoubleAnimation scaleAnimationX = new DoubleAnimation(scaleRatioX, 1, AnimationDuration);
                        scaleAnimationX.Freeze();
                        scaleTranform.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnimationX);
                    }
                    if (isNeedAnimateHeight) {
                        DoubleAnimation scaleAnimationY = new DoubleAnimation(scaleRatioY, 1, AnimationDuration);
                        scaleAnimationY.Freeze();
                        scaleTranform.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnimationY);
                    }
                }

                animateTransform.BeginAnimation(TranslateTransform.XProperty, translateAnimation);
            }

            // Reset after every visible arrange, whether or not anything was animated.
            _animateLayoutTrigger = false;

            return finalSize;
        }

        protected virtual void OnCreateRenderInfo(IBasicClipRenderInfo renderInfo) {
        }

        protected virtual void OnRemoveRenderInfo(IBasicClipRenderInfo renderInfo) {
        }

        /// <summary>
        /// By default every child covers the whole panel; subclasses supply per-clip rectangles.
        /// </summary>
        protected virtual Rect OnGetInternalChildPositionRect(FrameworkElement element, IBasicControlInfo info) {
            return new Rect(new Point(0, 0), new Size(ActualWidth, ActualHeight));
        }

        /// <summary>
        /// The default old rectangle equals the default new one, so nothing animates unless a
        /// subclass overrides one of them.
        /// </summary>
        protected virtual Rect OnGetInternalChildOldPositionRect(FrameworkElement element, IBasicControlInfo info) {
            return new Rect(new Point(0, 0), new Size(ActualWidth, ActualHeight));
        }

        protected virtual void OnSetZOrder(UIElement element) {
        }

        /// <summary>
        /// Marks every child unused while remembering the used ones, then lets the subclass claim
        /// children. Unclaimed children are collapsed and claimed ones get OnSetZOrder.
        /// </summary>
        protected void RefreshVisual() {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "GenericPanel.RefreshVisual")) {
                ResDebug.wPrintf(RD.User, RD.GenericPanels, "GenericPanel::Refresh");
                if (TrackStructure != null) {
                    ResDebug.wPrintf(RD.User, RD.GenericPanels, " TrackStructure.ParentIndex:" + TrackStructure.TrackIndex);
                } else {
                    ResDebug.wPrintf(RD.User, RD.GenericPanels, " TrackStructure==null");
                }
                ResDebug.wPrintf(RD.User, RD.GenericPanels, "\n");

                if (((int) RenderLogic & ((int) GenericPanelRenderLogic.FullControl)) > 0) {
                    foreach (ITimelineClipControl child in InternalChildren) {
                        if (child.IsUsed) {
                            _lastActiveChildren.Add(child);
                        }
                        child.IsUsed = false;
                    }

                    if (TrackStructure == null) {
                        return;
                    }

                    using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "OnUpdateInternalChildren")) {
                        OnUpdateInternalChildren();
                    }

                    foreach (UIElement child in InternalChildren) {
                        IBasicControlInfo control = child as IBasicControlInfo;
                        if (control.IsUsed) {
                            OnSetZOrder(child);
                        } else {
                            child.Visibility = Visibility.Collapsed;
                        }
                    }
                    // Cleared so the next refresh starts a fresh record of active children.
                    _lastActiveChildren.Clear();
                }

                InvalidateVisual();
            }
        }

        /// <summary>
        /// Ignored while the panel is hidden, has no track structure or has an inactive one;
        /// becoming visible later refreshes through OnIsVisibleChanged.
        /// </summary>
        protected void RefreshTrigger(ViewChangeStates viewChangeState) {
            if (IsVisible && TrackStructure != null && TrackStructure.IsActive) {
                ManualViewChangeState = viewChangeState;
                RefreshVisual();
            }
        }

        /// <summary>
        /// Returns the first stored render info built for the current view id. If none matches, a
        /// new one is created and kept until unload, so changing GenericViewID adds an entry rather
        /// than replacing the old one.
        /// </summary>
        protected IBasicClipRenderInfo GetRenderInfo() {
            foreach (IBasicClipRenderInfo renderinfo in _renderInfoList) {
                if (_clipRegister.IsControlMatchViewId(renderinfo, GenericViewID)) {
                    return renderinfo;
                }
            }
            IBasicClipRenderInfo info = CreateClipContainer();
            OnCreateRenderInfo(info);
            _renderInfoList.Add(info);

            return info;
        }

        protected void ClearPendingReuseRequests() {
            _pendingReuseRequestList.Clear();
        }

        /// <summary>
        /// Each deferred request takes a free child of the right view type, or a newly created one
        /// that is added to the panel. The loop walks a copy, so it does not break if the pending
        /// list changes during ReuseContainer.
        /// </summary>
        protected void DoPendingReuseRequests() {
            if (_pendingReuseRequestList.Count == 0) {
                return;
            }
            List<IReuseRequest> requests = new List<IReuseRequest>(_pendingReuseRequestList);
            FrameworkElement child;
            foreach (IReuseRequest request in requests) {
                child = GetNextFreeChildElement();
                if (child == null) {
                    child = CreateClipContainer() as FrameworkElement;
                    InternalChildren.Add(child);
                }
                ReuseContainer(child, request, false);
            }
        }

        /// <summary>
        /// An exact match is reused at once. Otherwise the request waits, so it cannot take a free
        /// child that a later request would match exactly.
        /// </summary>
        protected void CreateOrReuseInternalChild(IReuseRequest request) {
            bool isNativeChild;
            FrameworkElement child = GetMatchingFreeChildElement(request, out isNativeChild);
            if (child != null) {
                ReuseContainer(child, request, isNativeChild);
            } else {
                _pendingReuseRequestList.Add(request);
            }
        }
    }
}
