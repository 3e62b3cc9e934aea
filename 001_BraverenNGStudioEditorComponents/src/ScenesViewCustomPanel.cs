/*
 * Lays scene items out along a time axis and lets the user drag a scene's start to a new time.
 * Each child is a ContentControl holding a ScenesListItem, and its x position and width come from
 * its start time and duration mapped through VisibleStartTime and VisibleTimespan. When
 * IsHidingScenes is set, hidden scenes collapse to zero width and every later scene shifts left. A
 * left press on a scene flag starts a drag: the panel captures the mouse and clamps each move to
 * the visible time range. It sends each position to the bound ScenesList uncommitted and commits
 * on release. Other presses arm a short timer that seeks to the clicked time unless a double click
 * arrives first. The panel follows the list's update and selection events to keep the ListBox
 * selection in step, and it attaches an adorner during arrange.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.PinnacleServices;
using System.Windows.Documents;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    internal class ScenesViewCustomPanel : Panel
    {
        /// <summary>
        /// A start-time change only needs a new arrange, since item widths depend on the timespan
        /// alone.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// A timespan change affects the width each item is measured at, so it invalidates measure;
        /// the default spans 10 seconds.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register("PlayerPos", typeof(double), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Set true while a scene start is being dragged and false on release.
        /// </summary>
        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsHidingScenesProperty =
            DependencyProperty.Register("IsHidingScenes", typeof(bool), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Every change rebuilds the shared static pen from the new brush.
        /// </summary>
        public static readonly DependencyProperty HiddenScenesHandleBrushProperty =
            DependencyProperty.Register("HiddenScenesHandleBrush", typeof(Brush), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata(null, OnHiddenScenesHandleBrushChanged));

        /// <summary>
        /// Delays a single-click seek so that a double click can cancel it.
        /// </summary>
        DispatcherTimer _Timer;
        /// <summary>
        /// Created on the first arrange that finds an adorner layer, and reused after that.
        /// </summary>
        Adorner adorner;

        /// <summary>
        /// Static, so all panels share the pen built from the brush most recently set on any
        /// instance.
        /// </summary>
        static Pen _hiddenHandlePen;

        /// <summary>
        /// Keeps the previously bound list so its event handlers can be removed once Scenes already
        /// returns the new value.
        /// </summary>
        ScenesList _Scenes;

        public ScenesViewCustomPanel()
        {
            // The timer is created stopped and is started by a press beside the flags (OnMouseDown);
            // OnTimerChange stops it again, so each start produces at most one tick.
            _Timer = new DispatcherTimer(TimeSpan.FromSeconds(0.2), DispatcherPriority.Normal, new EventHandler(OnTimerChange), Dispatcher);
            _Timer.Stop();
        }

        /// <summary>
        /// Получает и задает начальное время видимой области
        /// </summary>
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// Получает и задает длину видимой области
        /// </summary>
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// Получает и задает позицию проигрывателя
        /// </summary>
        public double PlayerPos
        {
            get { return (double)GetValue(PlayerPosProperty); }
            set { SetValue(PlayerPosProperty, value); }
        }

        /// <summary>
        /// Получает и задает признак протирания
        /// </summary>
        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }

        /// <summary>
        /// Получает и задает режим скрытия/отображения сцен
        /// </summary>
        public bool IsHidingScenes
        {
            get { return (bool)GetValue(IsHidingScenesProperty); }
            set { SetValue(IsHidingScenesProperty, value); }
        }

        /// <summary>
        /// Maps a panel time to x. With start 5, span 10 and width 200, time 8 gives (8 - 5) / 10 *
        /// 200 = 60; a non-positive span yields 0.
        /// </summary>
        internal double GetXFromTime(double time, double dWidth)
        {
            if (VisibleTimespan > 0)
            {
                return ((time - VisibleStartTime) / VisibleTimespan) * dWidth;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Inverse of GetXFromTime followed by ConvertPosition with bSub false. With start 5, span
        /// 10 and width 200, x = 60 gives 8 seconds before conversion. Zero width yields 0.
        /// </summary>
        public double GetTimeFromX(double x, double dWidth)
        {
            if (dWidth > 0)
            {
                MTime t = new MTime(VisibleStartTime + x * VisibleTimespan / dWidth);
                t = ConvertPosition(t, false);
                return t.Seconds;
            }
            else
                return 0;
        }

        /// <summary>
        /// Duration 2.5 with span 10 and width 200 gives 50 pixels; a non-positive duration or span
        /// gives 0.
        /// </summary>
        internal double GetWidthFromTimelength(double time, double dWidth)
        {
            if (VisibleTimespan > 0 && time > 0)
            {
                return Math.Max(0, time / VisibleTimespan * dWidth);
            }
            else
            {
                return 0; 
            }
        }

        /// <summary>
        /// Every child must be a ContentControl, since the foreach casts each one and an
        /// InvalidCastException would be thrown otherwise.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            // An unbounded axis is replaced by a fixed 200 by 50 so that widths derived from time
            // stay finite.
            if (Double.IsInfinity(availableSize.Width) || Double.IsInfinity(availableSize.Height))
            {
                availableSize = new Size(200, 50);
            }

            foreach (ContentControl uie in base.InternalChildren)
            {
                if (uie.Content is ScenesListItem)
                {
                    ScenesListItem item = uie.Content as ScenesListItem;
                    double dWidth = GetWidthFromTimelength(item.Duration, availableSize.Width);
                    // measure each item with the size according to bar duration
                    Size sz = new Size(dWidth, availableSize.Height);
                    uie.Measure(sz);
                }
            }
            // return the size of this panel
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Running total of the widths of hidden scenes collapsed so far, subtracted from every
            // later item's x.
            double dHolesToSubtract = 0;
            foreach (ContentControl uie in base.InternalChildren)
            {
                if (uie.Content is ScenesListItem)
                {
                    ScenesListItem item = uie.Content as ScenesListItem;
                    // Items whose start lies at an infinity get zero width just outside the
                    // visible bounds, so they take no space.
                    if (item.OrigStartTime.IsMInfinity)
                    {
                        uie.Arrange(new Rect(new Point(-1, 0), new Size(0, finalSize.Height)));  //place off-screen to the left
                    }
                    else if (item.OrigStartTime.IsPInfinity)
                    {
                        uie.Arrange(new Rect(new Point(finalSize.Width + 1, 0), new Size(0, finalSize.Height))); //place off-screen to the right
                    }
                    else
                    {
                        // calculate the actual position of the item and arrange it
                        double dXPos = GetXFromTime(item.StartTime, finalSize.Width) - dHolesToSubtract;
                        double dWidth = GetWidthFromTimelength(item.Duration, finalSize.Width);
                        Rect rt = new Rect(new Point(dXPos, 0), new Size(dWidth, finalSize.Height));
                        // Example: if a hidden scene 40 pixels wide precedes a scene whose start
                        // maps to x 100, that scene is placed at x 60.
                        if (item.IsHidden && IsHidingScenes)
                        {
                            rt.Width = 0;
                            dHolesToSubtract += dWidth;
                        }
                        uie.Arrange(rt);
                    }

                }
            }
            // The adorner is added and refreshed after the children are placed so that its handles
            // follow the new layout.
            AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);
            if (aLayer != null)
            {
                if (adorner == null)
                {
                    adorner = new ScenesViewCustomPanelAdorner(this);
                    AdornerLayer.GetAdornerLayer(this).Add(adorner);
                }
                aLayer.Update(this);
            }
            return finalSize;
        }

        public Brush HiddenScenesHandleBrush
        {
            get { return (Brush)GetValue(HiddenScenesHandleBrushProperty); }
            set { SetValue(HiddenScenesHandleBrushProperty, value); }
        }

        static void OnHiddenScenesHandleBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            _hiddenHandlePen = new Pen(e.NewValue as Brush, 10.0);
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Finds the scene whose edge lies within dProximityUnits of the pointer. The left-to-right
        /// pass skips the first scene item and takes the first one whose left edge the pointer is
        /// just inside.
        /// </summary>
        ScenesListItem GetSizingListItemImpl(MouseEventArgs e)
        {
            ScenesListItem result = null;
            bool bFromRight = true;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                if (InternalChildren[i] is ContentControl && (InternalChildren[i] as ContentControl).Content is ScenesListItem)
                {
                    ContentControl cc = (InternalChildren[i] as ContentControl);
                    Point pt = e.GetPosition(cc);
                    if (bFromRight)
                    {
                        bFromRight = false; //next time you won't even check!
                        continue;
                    }
                    if (pt.X < dProximityUnits && pt.X >= 0)
                    {
                        result = cc.Content as ScenesListItem;
                        break;
                    }
                }
            }
            // not found from left, now from right
            if (result == null)
            {
                for (int i = InternalChildren.Count - 1; i >= 0; i--)
                {
                    if (InternalChildren[i] is ContentControl && (InternalChildren[i] as ContentControl).Content is ScenesListItem)
                    {
                        ContentControl cc = (InternalChildren[i] as ContentControl);
                        Point pt = e.GetPosition(cc);
                        if (result != null)
                        {
                            if (pt.X > cc.ActualWidth - dProximityUnits && pt.X < cc.ActualWidth)
                            {
                                break;
                            }
                        }
                        result = cc.Content as ScenesListItem;
                    }
                }
            }
            // Only Idx 2 through Count - 2 qualify; with 5 scenes, indices 2 and 3 are returned
            // and the others give null.
            if (result.Idx > 1 && result.Idx < _Scenes.Count - 1)
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Drag limits are in the list's converted seconds; the offset is the pixel distance
        /// between the press and the scene's drawn start.
        /// </summary>
        double drag_leftlimit_sec = 0;
        double drag_rightlimit_sec = 0;
        double drag_xoffset = 0;

        /// <summary>
        /// Converts through the Scenes property, not the cached _Scenes field.
        /// </summary>
        MTime ConvertPosition(MTime pos, bool bSub)
        {
            MTime result = Scenes.ConvertPosition(pos, bSub);
            return result;
        }

        /// <summary>
        /// Example: with limits 5 to 15, a pointer that maps to 17 seconds is clamped to 15 before
        /// the list receives it.
        /// </summary>
        void StartPosDragUpdate(MouseEventArgs e, bool bCommit)
        {
            if (drag_iIdx < 0)
                return;
            Point pt = e.GetPosition(this);
            double dTime = GetTimeFromX(pt.X - drag_xoffset, this.ActualWidth);
            if (dTime < drag_leftlimit_sec)
                dTime = drag_leftlimit_sec;
            if (dTime > drag_rightlimit_sec)
                dTime = drag_rightlimit_sec;

            drag_lastDragPos = new MTime(dTime);
            _Scenes.SetNewStartTime(drag_iIdx, drag_lastDragPos, bCommit);
        }

        /// <summary>
        /// -1 means no drag is in progress; otherwise it holds the Idx of the scene whose start is
        /// being dragged.
        /// </summary>
        int drag_iIdx = -1;
        MTime drag_lastDragPos = new MTime(0);

        /// <summary>
        /// ListBox selection and its time bounds captured at drag start, so _Scenes_ScenesUpdated
        /// can restore or adjust the selection.
        /// </summary>
        int drag_iSelectedSceneIdx = -1;

        MTime drag_DragSceneStart = new MTime(0);
        MTime drag_SelectedSceneStart = new MTime(0);
        MTime drag_SelectedSceneEnd = new MTime(0);

        /// <summary>
        /// Scene count at drag start; a smaller count later shows that scenes were merged during
        /// the drag.
        /// </summary>
        int drag_iSceneCount = -1;   //needed by handling mechanisms

        /// <summary>
        /// Also sets the width of the handle bars the adorner draws.
        /// </summary>
        public double dProximityUnits = 4; //pixels

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // adjust Cursor
            Cursor c = (drag_iIdx < 0) ? Cursors.Arrow : Cursors.SizeWE;
            if (this.Cursor != c)
                this.Cursor = c;

            // Moves during a drag update the list uncommitted and are marked handled so that
            // children do not process them.
            if (drag_iIdx >= 0)
            {
                StartPosDragUpdate(e, false);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns null when no child is a ListBoxItem holding a scene, for example when the panel
        /// is not inside a ListBox.
        /// </summary>
        protected ListBox GetListbox()
        {
            ListBox result = null;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                if (InternalChildren[i] is ListBoxItem && (InternalChildren[i] as ListBoxItem).Content is ScenesListItem)
                {
                    ListBoxItem li = (InternalChildren[i] as ListBoxItem);
                    result = ItemsControl.ItemsControlFromItemContainer(li) as ListBox;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// With bHandle false ProcessMouseDown leaves sz null and does nothing, so drags start only
        /// from OnMouseDown.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ProcessMouseDown(e, false);
        }

        /// <summary>
        /// Selects the pressed scene, then starts a drag of its start time. Only scenes with Idx
        /// above 1 are draggable, and none is while its previous scene is hidden and hiding is on.
        /// </summary>
        public void ProcessMouseDown(MouseButtonEventArgs e, bool bHandle)
        {
            ScenesListItem sz = null;
            if (bHandle)
            {
                sz = ((e.OriginalSource as FrameworkElement).DataContext as ScenesListItem);
            }
            if (sz != null)
            {
                foreach (UIElement uie in base.InternalChildren)
                {
                    if (uie is ListBoxItem)
                    {
                        (uie as ListBoxItem).IsSelected = (uie as ContentControl).Content == sz;
                    }
                }

                if (sz.Idx > 1)
                {
                    if (IsHidingScenes && sz.Idx > 0 && Scenes[sz.Idx - 1].IsHidden)
                        return;

                    CaptureMouse();
                    drag_iIdx = sz.Idx;
                    drag_lastDragPos = sz.OrigStartTime;
                    drag_iSceneCount = _Scenes.Count;

                    drag_DragSceneStart = sz.OrigStartTime;
                    drag_iSelectedSceneIdx = -1;
                    // The selected index is stored together with its start and end times, with
                    // PInfinity as the end of the last scene.
                    ListBox li = GetListbox();
                    if (li != null)
                    {
                        drag_iSelectedSceneIdx = li.SelectedIndex;
                        if (drag_iSelectedSceneIdx >= 0)
                        {
                            drag_SelectedSceneStart = _Scenes[drag_iSelectedSceneIdx].OrigStartTime;
                            drag_SelectedSceneEnd = drag_iSelectedSceneIdx + 1 < _Scenes.Count ? _Scenes[drag_iSelectedSceneIdx + 1].OrigStartTime : MTime.PInfinity;
                        }
                    }

                    // The drag is limited to the visible time range, converted into the list's
                    // positions like every other drag time.
                    drag_leftlimit_sec = VisibleStartTime;
                    drag_rightlimit_sec = VisibleStartTime + VisibleTimespan;

                    drag_leftlimit_sec = ConvertPosition(new MTime(drag_leftlimit_sec), false).Seconds;
                    drag_rightlimit_sec = ConvertPosition(new MTime(drag_rightlimit_sec), false).Seconds;

                    // Example: if the scene's start is drawn at x 80 and the press is at x 83, the
                    // offset is 3, so later moves subtract 3 and the flag does not jump.
                    double oldStartXForSz = GetXFromTime(ConvertPosition(drag_lastDragPos, true), this.ActualWidth);
                    Point pt = e.GetPosition(this);
                    drag_xoffset = pt.X - oldStartXForSz;

                    // An immediate uncommitted update puts the list into drag state before the
                    // first move arrives.
                    StartPosDragUpdate(e, false);

                    e.Handled = true;
                    IsScrubbing = true;
                }
            }
        }

        /// <summary>
        /// Returns the Idx of the first ListBoxItem hit at the pointer, or -1 if none is hit; the
        /// adorner uses it on double clicks.
        /// </summary>
        public int GetClickedItemSceneIdx(MouseButtonEventArgs e)
        {
            int res = -1;
            for (int i = 0; i < InternalChildren.Count; i++)
            {
                if (InternalChildren[i] is ListBoxItem && (InternalChildren[i] as ListBoxItem).Content is ScenesListItem)
                {
                    ListBoxItem cc = (InternalChildren[i] as ListBoxItem);
                    Point pt = e.GetPosition(cc);
                    HitTestResult hit = VisualTreeHelper.HitTest(cc, pt);
                    if (hit != null)
                    {
                        res = (cc.Content as ScenesListItem).Idx;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// timerset blocks re-arming while a seek is pending, gotdouble cancels it, and dtimeclick
        /// holds the time of the first press.
        /// </summary>
        bool timerset = false;
        bool gotdouble = false;
        double dtimeclick = 0;

        /// <summary>
        /// Stops the timer so that each start gives one tick, then seeks to the clicked time
        /// converted back with bSub true, passed as a seconds string.
        /// </summary>
        protected void OnTimerChange(object sender, EventArgs e)
        {
            _Timer.Stop();
            if (!gotdouble && this.Scenes != null && Scenes.SeekCommand != null)
            {
                Scenes.SeekCommand.Execute(Scenes.ConvertPosition(new MTime(dtimeclick), true).Seconds.ToString());
            }
            timerset = false;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Only a left-button press on an element whose parent's parent is a SceneFlagControl
            // starts a drag; any other source is passed on.
            FrameworkElement src = e.OriginalSource as FrameworkElement;
            FrameworkElement parent = src != null ? src.Parent as FrameworkElement : null;
            if (e.ChangedButton == MouseButton.Left && parent != null && parent.Parent is SceneFlagControl)
            {
                ProcessMouseDown(e, true);
                e.Handled = true;
            }
            else
            {
                // A press elsewhere seeks to its time once the timer ticks, unless a second press
                // of a double click came first.
                gotdouble = e.ClickCount > 1;
                // Only the first press of a pending window records its time; a second press only
                // updates gotdouble.
                if (!timerset)
                {
                    dtimeclick = GetTimeFromX(e.GetPosition(this).X, this.ActualWidth);
                    timerset = true;
                    _Timer.Start();
                }
                // Left unhandled so that the press still reaches other handlers, such as item
                // selection.
                e.Handled = false;
            }
        }


        /// <summary>
        /// On release the final position is committed, the drag state is reset, capture is released
        /// and the ListBox selection is pushed into the list, with -1 if there is no ListBox.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (drag_iIdx >= 0)
            {
                StartPosDragUpdate(e, true);
                drag_iIdx = -1;
                drag_iSelectedSceneIdx = -1;
                drag_iSceneCount = -1;
                this.ReleaseMouseCapture();
                e.Handled = true;
                // show the player
                IsScrubbing = false;

                // select scene
                int sceneSelected = -1;
                ListBox li = GetListbox();
                if (li != null)
                {
                    sceneSelected = li.SelectedIndex;
                }
                _Scenes.SelectedScene = sceneSelected;
            }
        }

        #region scenes

        /// <summary>
        /// Получает и задает список сцен
        /// </summary>
        public ScenesList Scenes
        {
            get { return (ScenesList)GetValue(ScenesProperty); }
            set { SetValue(ScenesProperty, value); }
        }

        public static readonly DependencyProperty ScenesProperty =
            DependencyProperty.Register("Scenes", typeof(ScenesList), typeof(ScenesViewCustomPanel), new FrameworkPropertyMetadata((ScenesList)null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnScenesCollectionChanged)));

        /// <summary>
        /// Rewires the event subscriptions each time the Scenes property changes.
        /// </summary>
        private static void OnScenesCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScenesViewCustomPanel sv = d as ScenesViewCustomPanel;
            sv.ScenesListChanged();
        }

        /// <summary>
        /// Handlers are removed from the old list before the new list is stored, so a replaced list
        /// stops driving this panel.
        /// </summary>
        protected void ScenesListChanged()
        {
            if (_Scenes != null)
            {
                _Scenes.ScenesUpdated -= new EventHandler(_Scenes_ScenesUpdated);
                _Scenes.PropertyChanged2 -= new PropertyChangedEventHandler(_Scenes_PropertyChanged2);
            }
            _Scenes = Scenes;
            if (_Scenes != null)
            {
                _Scenes.ScenesUpdated += new EventHandler(_Scenes_ScenesUpdated);
                _Scenes.PropertyChanged2 += new PropertyChangedEventHandler(_Scenes_PropertyChanged2);
            }

        }

        /// <summary>
        /// Mirrors the list's SelectedScene into the ListBox; a negative value clears the
        /// selection.
        /// </summary>
        void _Scenes_PropertyChanged2(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedScene")
            {
                ListBox li = GetListbox();
                if (li != null)
                {
                    if (_Scenes.SelectedScene >= 0)
                    {
                        li.SelectedItem = _Scenes[_Scenes.SelectedScene];
                    }
                    else
                    {
                        li.UnselectAll();
                    }
                }
            }
        }

        /// <summary>
        /// During a drag with a selection, this keeps the ListBox selection pointing at the same
        /// scene as scenes merge; it always ends by remeasuring.
        /// </summary>
        void _Scenes_ScenesUpdated(object sender, EventArgs e)
        {
            if (drag_iIdx >= 0 && drag_iSelectedSceneIdx >= 0)
            {
                ListBox li = GetListbox();
                if (li != null)
                {
                    // If no scenes were removed, the indices are unchanged and the saved selection
                    // index is restored as is.
                    if (_Scenes.Count >= drag_iSceneCount)
                        li.SelectedIndex = drag_iSelectedSceneIdx;
                    else
                    {
                        // bFromLeft is true when the dragged start now lies later than where it
                        // began; the other flags compare the current drag time with the selected
                        // scene's bounds.
                        bool bFromLeft = drag_lastDragPos > drag_DragSceneStart;
                        bool bFromLeftColleboratesWithSelected = drag_lastDragPos <= drag_SelectedSceneStart;
                        bool bFromRightColleboratesWithSelected = drag_lastDragPos >= drag_SelectedSceneEnd;
                        bool bSelectedLeftOfDrag = drag_iSelectedSceneIdx < drag_iIdx;
                        bool bCheckNormally = false;

                        if (bFromLeft)
                        {
                            if (bSelectedLeftOfDrag)
                                li.SelectedIndex = drag_iSelectedSceneIdx;
                            else if (bFromRightColleboratesWithSelected)
                                li.SelectedIndex = -1;
                            else
                                bCheckNormally = true;
                        }
                        else
                        {
                            if (bSelectedLeftOfDrag)
                            {
                                if (bFromLeftColleboratesWithSelected)
                                    li.SelectedIndex = -1;
                                else
                                    li.SelectedIndex = drag_iSelectedSceneIdx;
                            }
                            else
                            {
                                bCheckNormally = true;
                            }
                        }
                        // Selects the item just before the one that starts at the old selected
                        // end. If item 4 starts at that time, index 3 is selected, and with no
                        // match the selection stays cleared.
                        if (bCheckNormally)
                        {
                            li.SelectedIndex = -1;
                            for (int i = 0; i < li.Items.Count; i++)
                            {
                                ScenesListItem sz = li.Items[i] as ScenesListItem;
                                if (i > 0 && sz.OrigStartTime == drag_SelectedSceneEnd)
                                {
                                    li.SelectedIndex = i - 1;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            InvalidateMeasure();
        }

        #endregion scenes

        /// <summary>
        /// Lets the adorner walk the panel's children in layout order.
        /// </summary>
        public UIElementCollection GetInternalChildren()
        {
            return InternalChildren;
        }
    }
}
