/*
 * Draws one parameter's keyframes as clickable buttons on a timeline panel, and adds read-only
 * diamond and index markers for keyframes of related tracks. Clicking a button, opening the
 * context menu or dragging raises a bubbling seek request. The context menu drives delete, cut,
 * copy, paste and add through the parameter property, and a thumb drag moves selected keyframes
 * within clamped limits. The control's DataContext is an ExtendedParameterValueProperty, and the
 * panel's DataContext may be an IMediaEditorKeyframeContentModel, which adds cross-track display,
 * selection and drag parameters when present. The field _curItem is shared by the menu, the drag
 * handlers and the drag-time notification, and _isDrag stops keyframe refreshes while a drag runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Input;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using System.ComponentModel;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for TimelineKeyframeControl.xaml
    /// </summary>
    public partial class TimelineKeyframeControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bubbling seek request; the TimelineItem passed as the event source carries the target
        /// time in its TimelinePanel.StartTime value, and ancestors handle the actual seek.
        /// </summary>
        public static readonly RoutedEvent MediaEditorSeekRequireEvent = EventManager.RegisterRoutedEvent("MediaEditorSeekRequire", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimelineKeyframeControl));
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keyframe item that the open context menu or the running drag acts on; null means none.
        /// RefreshItems, ContextMenu_Closed and Thumb_DragCompleted reset it.
        /// </summary>
        private TimelineItem _curItem;

        public TimelineKeyframeControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// RefreshItems adds the property's first keyframe as the panel's first child, so that
        /// keyframe can never be deleted. Other-track markers are appended after the property's own
        /// items and never take that slot.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return (_curItem != null && timelinePanel.Children[0] != _curItem);
            }
        }
        /// <summary>
        /// Uses the same rule as CanDelete, so the first keyframe cannot be cut either.
        /// </summary>
        public bool CanCut
        {
            get
            {
                return (_curItem != null && timelinePanel.Children[0] != _curItem);
            }
        }
        public bool CanCopy 
        {
            get
            {
                return _curItem!=null;
            }
        }
        /// <summary>
        /// Paste requires CanCreate, so it is offered only where the menu opened on an empty spot.
        /// </summary>
        public bool CanPaste 
        {
            get
            {
                ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
                return CanCreate&&property.GetCanPasteKeyframe();
            }
        }
        /// <summary>
        /// True only when the menu opened away from any keyframe button and the property has
        /// keyframes enabled.
        /// </summary>
        public bool CanCreate 
        { 
            get
            {
                ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
                return _curItem==null&&property.KeyframesEnabled; 
            }
        }
        /// <summary>
        /// Without a content model nothing can lock keyframes, so dragging is allowed.
        /// </summary>
        public bool CanDrag
        {
            get
            {
                IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
                return content == null || !content.IsKeyFrameLocked();
            }
        }
        /// <summary>
        /// Used both to snap dragged times and as the minimum gap between neighbouring keyframes.
        /// The 0.04 s fallback equals one frame at 25 frames per second.
        /// </summary>
        public double FrameLength 
        { 
            get 
            {
                IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
                if (content!= null)
                {
                    return content.FrameLength;
                }
                return 0.04;   //default one frame length
            }
        }
        /// <summary>
        /// The handler is removed before it is added, so a control loaded more than once still
        /// holds a single subscription. Delegates built from the same method compare equal, so the
        /// removal matches.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            if (property != null)
            {
                property.PropertyChanged-=new PropertyChangedEventHandler(OnDataContextPropertyChanged);
                property.PropertyChanged+=new PropertyChangedEventHandler(OnDataContextPropertyChanged);
            }
            RefreshItems();

            // Catches Click from every keyframe button as it bubbles up. Unloaded removes this
            // handler, which keeps Loaded and Unloaded balanced.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            if (property != null)
            {
                property.PropertyChanged-=new PropertyChangedEventHandler(OnDataContextPropertyChanged);
            }

            this.RemoveHandler(Button.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        /// <summary>
        /// Moves the property subscription from the old DataContext to the new one, so
        /// notifications only come from the current property.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ExtendedParameterValueProperty property = e.OldValue as ExtendedParameterValueProperty;
            if (property != null)
            {
                property.PropertyChanged-=new PropertyChangedEventHandler(OnDataContextPropertyChanged);
            }
            property = e.NewValue as ExtendedParameterValueProperty;

            if (property != null)
            {
                property.PropertyChanged+=new PropertyChangedEventHandler(OnDataContextPropertyChanged);
            }
        }

        /// <summary>
        /// "Keyframes" rebuilds every item, but not during a drag, which would destroy the button
        /// being dragged. "CurDragKeyframeTime" comes from SyncLockedProperty on a linked property.
        /// It moves this control's matching button, locating it by the drag key's time when no item
        /// is current yet.
        /// </summary>
        public void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Keyframes"&&!_isDrag)
            {
                RefreshItems();
            }
            else if (e.PropertyName == "CurDragKeyframeTime")
            {
                ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
                if (_curItem == null)
                {
                    _curItem = GetTimelineItem(property.DragKey.key.Time);
                }
                if (_curItem != null)
                {
                    _curItem.SetValue(TimelinePanel.StartTimeProperty, property.CurDragKeyframeTime);
                }
            }

        }
        /// <summary>
        /// Mouse position in panel coordinates at the last processed drag event. Drag deltas are
        /// measured from it.
        /// </summary>
        Point _lastPt = new Point();

        /// <summary>
        /// Rebuilds the panel from scratch. Own keyframes and their anchor points come first, and
        /// other-track markers follow. When both LockTime and CurTime are set, everything is
        /// shifted by their difference. For example, LockTime 5 and CurTime 3 draw a keyframe at
        /// 1.0 at 3.0.
        /// </summary>
        private void RefreshItems()
        {
            _curItem = null;
            timelinePanel.Children.Clear();
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            if (property == null)
            {
                return;
            }
            double timeshift = 0;
            if (!double.IsNaN(property.LockTime)&&!double.IsNaN(property.CurTime))
            {
                timeshift = property.LockTime-property.CurTime;
            }
            foreach (Keyframe key in property.Keyframes)
            {
                AddKeyframe(key.key.Time+timeshift);
                //在这个部分把anchorpoint也画出来了
                var anchorpoints = key.AnchorPoints;
                if (anchorpoints != null && anchorpoints.Length > 0)
                {
                    foreach(var item in anchorpoints)
                    {
                        AddKeyframe(item.Time + timeshift);
                    }
                }
            }

            // Markers are added after the own keyframes so that Children[0] stays the first real
            // keyframe.
            ShowOtherTrackKeyFramePoints();

            this.InvalidateVisual();
        }

        /// <summary>
        /// The lookup methods read Duration as a width in pixels and use half of it as the hit
        /// radius, which is 9.5 px here. StartTime is offset by VisibleStartTime. The button's
        /// DataContext is the item so that click and thumb handlers can get back to it.
        /// </summary>
        private void AddKeyframe(double time)
        {
            TimelineItem item = new TimelineItem();
            item.SetValue(TimelinePanel.DurationProperty, 19.0);
            item.SetValue(TimelinePanel.StartTimeProperty, time+timelinePanel.VisibleStartTime);
            item.SetValue(TimelinePanel.DurationTypeProperty, DurationTypeEnum.Time);
            item.IsLeftThumbVisible = false;
            item.IsRightThumbVisible = false;
            item.AllowMove = false;
            item.IsHighlighted = false;
            Button addItemButton = new Button();
            addItemButton.Style = FindResource("TimelineKeyframe_Style") as Style;
            addItemButton.DataContext = item;
            item.Content = addItemButton;

            timelinePanel.Children.Add(item);
        }

        /// <summary>
        /// Scratch value set per other track just before that track's markers are built. It is read
        /// into the marker label and raises PropertyChanged when set.
        /// </summary>
        private uint _keyFrameIndex;
        public uint KeyFrameIndex
        {
            get
            {
                return _keyFrameIndex;
            }
            set
            {
                _keyFrameIndex = value;
                OnPropertyChanged("KeyFrameIndex");
            }
        }
        /// <summary>
        /// Asks the content model for the keyframe sets of tracks related to this property and adds
        /// markers for each one. Nothing is added when there is no model or when the result is null
        /// or empty.
        /// </summary>
        private void ShowOtherTrackKeyFramePoints()
        {
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            if (content == null)
            {
                return;
            }
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            var array = content.GetKeyframes(property);
            if (array == null || array.Length == 0)
            {
                return;
            }
            foreach (var parameter in array)
            {
                AddOtherTrackKeyframe(parameter.IEP, parameter.TrackIndex, parameter.Duration, parameter.RecIn,parameter.PID,parameter.IsEffect);
            }
        }

        /// <summary>
        /// Converts another track's keyframes into this clip's time by adding that clip's RecIn and
        /// subtracting this clip's RecIn. For effects, the keyframe time is first scaled by the
        /// clip duration. For example, 0.5 × 10 s + 20 − 18 gives 7.
        /// </summary>
        private void AddOtherTrackKeyframe(IOperatorProperty iEP, uint index,MTime clipDuration, MTime visibleStartTime,int paramterID,bool IsEffect = false)
        {
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            if (content == null)
            {
                return;
            }
            IParameter parameter = iEP.GetParameter(paramterID);
            if (parameter != null)
            {
                bool IsAboveKeyFrames = false;
                // The track distance is unsigned. When the other track has the lower index, the
                // subtraction is redone the other way so the value stays positive, and the markers
                // are flagged as above. For example, tracks 1 and 3 give 2, above; tracks 5 and 3
                // give 2, below.
                KeyFrameIndex = index - content.TrackIndex;
                if (index < content.TrackIndex)
                {
                    KeyFrameIndex = content.TrackIndex - index;
                    IsAboveKeyFrames = true;
                }
                // Each keyframe and each of its anchor points gets its own marker pair.
                foreach (Keyframe key in parameter.Keyframes)
                {
                    if (IsEffect)
                    {
                        AddOtherTrackKeyframe(key.key.Time * clipDuration + visibleStartTime -content.RecIn, IsAboveKeyFrames);
                    }
                    else
                    {
                        AddOtherTrackKeyframe(key.key.Time + visibleStartTime - content.RecIn, IsAboveKeyFrames);
                    }
                    //在这个部分把anchorpoint也画出来了
                    var anchorpoints = key.AnchorPoints;
                    if (anchorpoints != null && anchorpoints.Length > 0)
                    {
                        foreach (var item in anchorpoints)
                        {
                            AddOtherTrackKeyframe(item.Time + visibleStartTime - content.RecIn, IsAboveKeyFrames);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Adds two panel items at the same time: a diamond whose style points up or down, and a
        /// label showing KeyFrameIndex, green above and red below. Both ignore hit testing so they
        /// never block clicks or drags on real keyframe buttons.
        /// </summary>
        private void AddOtherTrackKeyframe(double time, bool IsAboveKeyFrames = false)
        {
            TimelineItem item = new TimelineItem();
            item.SetValue(TimelinePanel.DurationProperty, 20.0);
            item.SetValue(TimelinePanel.StartTimeProperty, time + timelinePanel.VisibleStartTime);
            item.SetValue(TimelinePanel.DurationTypeProperty, DurationTypeEnum.Time);
            item.IsLeftThumbVisible = false;
            item.IsRightThumbVisible = false;
            item.AllowMove = false;
            item.IsHighlighted = false;
            Path diamond = new Path();

            if (IsAboveKeyFrames)
            {
                diamond.Style = FindResource("TimelineUpKeyframe_Style") as Style;
            }
            else
            {
                diamond.Style = FindResource("TimelineDownKeyframe_Style") as Style;
            }

            diamond.DataContext = item;
            item.Content = diamond;
            item.IsHitTestVisible = false;
            timelinePanel.Children.Add(item);

            // The label item is given a wider Duration of 25, which widens its match radius in the
            // time lookups.
            TimelineItem item_01 = new TimelineItem();
            item_01.SetValue(TimelinePanel.DurationProperty, 25.0);
            item_01.SetValue(TimelinePanel.StartTimeProperty, time + timelinePanel.VisibleStartTime);
            item_01.SetValue(TimelinePanel.DurationTypeProperty, DurationTypeEnum.Time);
            item_01.IsLeftThumbVisible = false;
            item_01.IsRightThumbVisible = false;
            item_01.AllowMove = false;
            item_01.IsHighlighted = false;
            TextBlock indextxt = new TextBlock();
            indextxt.Style = FindResource("TimelineKeyframeIndex_Style") as Style;
            if (IsAboveKeyFrames)
            {
                indextxt.Foreground = new SolidColorBrush(Color.FromRgb(0, 255, 0));
            }
            else
            {
                indextxt.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            }
            indextxt.Text = KeyFrameIndex.ToString();
            indextxt.DataContext = item_01;
            item_01.Content = indextxt;
            item_01.IsHitTestVisible = false;

            timelinePanel.Children.Add(item_01);
        }

        /// <summary>
        /// A null item raises nothing.
        /// </summary>
        private void SeekToTimelineItem(TimelineItem item)
        {
            if (item == null)
            {
                return;
            }
            RoutedEventArgs args = new RoutedEventArgs(MediaEditorSeekRequireEvent, item);
            RaiseEvent(args);
        }
        /// <summary>
        /// The temporary item is never added to the panel. It only carries the target time as the
        /// event source.
        /// </summary>
        private void SeekToTime(double time)
        {
            TimelineItem item = new TimelineItem();
            item.SetValue(TimelinePanel.StartTimeProperty, time);
            RoutedEventArgs args = new RoutedEventArgs(MediaEditorSeekRequireEvent, item);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Returns the first child, in panel order, whose StartTime lies within half its pixel
        /// Duration of the given time. The width is converted to seconds with VisibleTimespan /
        /// ActualWidth. For example, Duration 19 with a 10 s span over 1000 px gives ±0.095 s.
        /// Markers can match too, so callers filter by content type.
        /// </summary>
        private TimelineItem GetTimelineItem(double time)
        {
            if (timelinePanel.Children == null || timelinePanel.Children.Count == 0)
            {
                return null;
            }
            foreach (object child in timelinePanel.Children)
            {
                if (child is TimelineItem) 
                {
                    TimelineItem item = (child as TimelineItem);
                    double startTime = (double)item.GetValue(TimelinePanel.StartTimeProperty);
                    double duration = (double)item.GetValue(TimelinePanel.DurationProperty);
                    double res = duration * 0.5* timelinePanel.VisibleTimespan / this.timelinePanel.ActualWidth;
                    if (Math.Abs(startTime - time) < res)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Same match as GetTimelineItem, but it accepts only items whose content's runtime type
        /// name is exactly "Button" and that are under the mouse. Drags therefore start only from
        /// real keyframes, never from markers.
        /// </summary>
        private TimelineItem GetHoveredTimelineItem(double time)
        {
            if (timelinePanel.Children == null || timelinePanel.Children.Count == 0)
            {
                return null;
            }
            foreach (object child in timelinePanel.Children)
            {
                if (child is TimelineItem)
                {
                    TimelineItem item = (child as TimelineItem);
                    double startTime = (double)item.GetValue(TimelinePanel.StartTimeProperty);
                    double duration = (double)item.GetValue(TimelinePanel.DurationProperty);
                    double res = duration * 0.5 * timelinePanel.VisibleTimespan / this.timelinePanel.ActualWidth;
                    if (Math.Abs(startTime - time) < res && (item.Content.GetType().Name == "Button") && item.IsMouseOver)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same match restricted to diamond markers, judged by the content type name "Path".
        /// </summary>
        private TimelineItem GetTimelinePathItem(double time)
        {
            if (timelinePanel.Children == null || timelinePanel.Children.Count == 0)
            {
                return null;
            }
            foreach (object child in timelinePanel.Children)
            {
                if (child is TimelineItem)
                {
                    TimelineItem item = (child as TimelineItem);
                    double startTime = (double)item.GetValue(TimelinePanel.StartTimeProperty);
                    double duration = (double)item.GetValue(TimelinePanel.DurationProperty);
                    double res = duration * 0.5 * timelinePanel.VisibleTimespan / this.timelinePanel.ActualWidth;
                    
                    if (Math.Abs(startTime - time) < res &&( item.Content.GetType().Name == "Path"))
                    {
                        return item;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Marking the click handled stops it bubbling past this control. The seek then goes out as
        /// its own routed event.
        /// </summary>
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
           Button btn = e.OriginalSource as Button;
           TimelineItem item = btn == null ? null : btn.DataContext as TimelineItem;
           e.Handled = true;
            SeekToTimelineItem(item);
            
        } 
        #region contextmenu
        /// <summary>
        /// Serves both the Delete and the Add Keyframe items: opening the menu seeks to the clicked
        /// keyframe or time, and the toggle there deletes that keyframe or adds one (Add Keyframe
        /// shows only where no keyframe is).
        /// </summary>
        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            if (property == null)
            {
                return;
            }
            property.ToggleKeyframeCommand.Execute(null);

        }
        /// <summary>
        /// The true flag makes CopyKeyframe act as cut. The copy handler passes false.
        /// </summary>
        private void OnCutClick(object sender, RoutedEventArgs e)
        {
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            property.CopyKeyframe(true);
        }
        private void OnCopyClick(object sender, RoutedEventArgs e)
        {
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            property.CopyKeyframe(false);
        }
        private void OnPasteClick(object sender, RoutedEventArgs e)
        {
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            property.PasteKeyframe();
        }

        /// <summary>
        /// Converts the mouse X to panel time and resolves the item there, dropping markers so that
        /// _curItem is only ever a keyframe button. Seeking here puts the parameter at that
        /// keyframe or time, so the menu commands act there.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {

            Point pt = Mouse.GetPosition(this.timelinePanel);
            double time = this.timelinePanel.GetTimeFromX(pt.X, this.timelinePanel.ActualWidth);
            _curItem = GetTimelineItem(time);
            if (_curItem != null)
            {
                string name = _curItem.Content.GetType().Name;
                if ((name == "Path") ||( name == "TextBlock" ))
                {
                    _curItem = null;
                }
            }
            e.Handled = true;
            if (_curItem != null)
            {
                SeekToTimelineItem(_curItem);
            }
            else
            {
                SeekToTime(time);
            }
            // Menu items are addressed by position, so this order must match the menu's item
            // order: 0 Delete, 1 Cut, 2 Copy, 3 Paste. The item at index 4 is collapsed unless a
            // keyframe can be created.
            int index = 0;

            SetContextMenuEnabled(index++, CanDelete);
            SetContextMenuEnabled(index++, CanCut);
            SetContextMenuEnabled(index++, CanCopy);
            SetContextMenuEnabled(index++, CanPaste);
            SetContextMenuVisibility(index, CanCreate?Visibility.Visible:Visibility.Collapsed);
        }
        /// <summary>
        /// Clearing the item stops later Can* checks and drag-time lookups from using a stale
        /// target.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
           _curItem = null;
        }
        /// <summary>
        /// Returns null when there is no menu, the index is past the end, or the entry is not a
        /// MenuItem such as a separator. The setters then do nothing.
        /// </summary>
        MenuItem GetContextMenuItem(int nIndex)
        {
            if (ContextMenu == null||!ContextMenu.HasItems||nIndex>=ContextMenu.Items.Count)
            {
                return null;
            }
           return ContextMenu.Items[nIndex] as MenuItem;
        }
        void SetContextMenuEnabled(int nIndex, Boolean value)
        {
            MenuItem item = GetContextMenuItem(nIndex);
            if (item != null)
            {
                item.IsEnabled = value;
            }
        }
        void SetContextMenuVisibility(int nIndex, Visibility value)
        {
            MenuItem item = GetContextMenuItem(nIndex);
            if (item != null)
            {
                item.Visibility = value;
            }
        }
        #endregion
        #region thumb
        /// <summary>
        /// Same shift as RefreshItems applies when drawing. It is 0 without a property or when
        /// either time is NaN.
        /// </summary>
        private double GetLockTimeShift()
        {
            double timeshift = 0;
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            if (property == null)
            {
                return timeshift;
            }
            if (!double.IsNaN(property.LockTime) && !double.IsNaN(property.CurTime))
            {
                timeshift = property.LockTime - property.CurTime;
            }
            return timeshift;
        }
        /// <summary>
        /// Always starts with this control's property, then appends the model's selected
        /// properties. Those are added only when the model returns them as a
        /// List&lt;ExtendedParameterValueProperty&gt;; any other collection type is ignored.
        /// </summary>
        private List<ExtendedParameterValueProperty> GetSelectProperty()
        {
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            List<ExtendedParameterValueProperty> propertyList = new List<ExtendedParameterValueProperty>();
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            propertyList.Add(property);

            var list = content == null ? null : content.GetSelectProperties() as List<ExtendedParameterValueProperty>;
            if (list!= null)
            {
                propertyList.AddRange(list);
            }
            return propertyList;
        }
        #region 确保多条轨道联动时，不同事件类型的关键帧不会越过
        /// <summary>
        /// Clamps a requested shift so that, in every selected property, the block of keyframes
        /// inside the selection range stays at least one frame from its unselected neighbours. The
        /// end bound also keeps the drag within the clip end. For example, a neighbour at 2.0
        /// before a block starting at 3.0 gives a minimum of 2.04 − 3.0 = −0.96. Without a content
        /// model it returns 0, which freezes the drag.
        /// </summary>
        private double GetLimitedShiftTime(double time, DragKeyframeParameter p)
        {
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            if (content == null)
            {
                return 0;
            }
            double pmin = Double.MinValue;
            double pmax = content.Duration + content.RecIn - p.DragTime - this.timelinePanel.VisibleStartTime;
            foreach (ExtendedParameterValueProperty property in p.SelectProperty)
            {
                List<Keyframe> newKfList = new List<Keyframe>();
                foreach (Keyframe key in property.Keyframes)
                {
                    // Keyframe times are compared with the lock shift added, the same way they are
                    // drawn.
                    if (key.key.Time + GetLockTimeShift() >= p.SelectFromTime && key.key.Time + GetLockTimeShift() <= p.SelectToTime)
                    {
                        newKfList.Add(key);
                    }
                }
                if (newKfList == null || newKfList.Count == 0)
                {
                    continue;
                }
                int nIndex = property.Keyframes.IndexOf(newKfList[0]);
                if (nIndex > 0)
                {
                    pmin = Math.Max((property.Keyframes[nIndex - 1].key.Time + FrameLength) - newKfList[0].key.Time, pmin);
                }
                nIndex = property.Keyframes.IndexOf(newKfList[newKfList.Count - 1]);
                if (nIndex < property.Keyframes.Count - 1)
                {
                    pmax = Math.Min((property.Keyframes[nIndex + 1].key.Time - FrameLength) - newKfList[newKfList.Count - 1].key.Time, pmax);
                }
            }
            // If the bounds cross, the lower bound wins because Max is applied last.
            double result = Math.Max(pmin, Math.Min(pmax, time));
            return result;
        }
        #endregion

        /// <summary>
        /// Lets the content model move the displayed keyframes of the other selected tracks by the
        /// same shift.
        /// </summary>
        private void SyncDisplayKeyframe(double shift,DragKeyframeParameter p)
        {
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            if (content != null)
            {
                content.SyncDisplayKeyframe(shift, p, GetLockTimeShift());
            }
        }
        /// <summary>
        /// Only a keyframe button under the mouse can start a drag; otherwise the thumb drag is
        /// cancelled. time1 combines the item's StartTime with VisibleStartTime and the lock shift.
        /// A value of exactly 0.0, such as an unshifted keyframe at the visible start, also
        /// cancels. After that, the model builds the drag parameter and the property starts the
        /// drag.
        /// </summary>
        private void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            Point pt = Mouse.GetPosition(this.timelinePanel);
            double time = this.timelinePanel.GetTimeFromX(pt.X, this.timelinePanel.ActualWidth);
            _curItem = GetHoveredTimelineItem(time);
            if (_curItem == null)
            {

                (e.OriginalSource as System.Windows.Controls.Primitives.Thumb).CancelDrag();
                return;
            }
            SeekToTimelineItem(_curItem);
            time = (double)_curItem.GetValue(TimelinePanel.StartTimeProperty);
            double time1 = time - this.timelinePanel.VisibleStartTime + GetLockTimeShift();
            if (time1 == 0.0 || !this.CanDrag)
            {
                (e.OriginalSource as System.Windows.Controls.Primitives.Thumb).CancelDrag();
                return;
            }
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            property.SetDragFrameLength(FrameLength);
            if (content != null)
            {
                DragKeyframeParameter p = content.GetDragParameter(time1,time,this.timelinePanel) as DragKeyframeParameter;
                if (p != null)
                {
                    p.DragProperty = property;
                    p.SelectProperty = GetSelectProperty();
                    property.StartDragKeyframe(p);
                }
            }
            // Setting the flag from here on blocks "Keyframes" refreshes. Capturing the mouse
            // keeps move events coming when the pointer leaves the thumb.
            _isDrag = true;
            _lastPt = pt;
            Mouse.Capture(sender as IInputElement);
        }

        /// <summary>
        /// The pixel movement since _lastPt is converted to seconds; delta is positive when the
        /// mouse moves left. For example, a 10 s span over 1000 px with the mouse moving 20 px
        /// right gives delta −0.2, moving 3.0 to 3.2 before frame alignment. The model receives the
        /// raw delta and point.
        /// </summary>
        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (!_isDrag)
            {
                return;
            }
            Point pt = Mouse.GetPosition(this.timelinePanel);
            double delta = (_lastPt.X - pt.X) * this.timelinePanel.VisibleTimespan / this.timelinePanel.ActualWidth;
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            TimelineItem item = (sender as System.Windows.Controls.Primitives.Thumb).DataContext as TimelineItem;
            double oldTime = (double)item.GetValue(TimelinePanel.StartTimeProperty);
            double newTime = oldTime - delta;
            newTime = new MTime(newTime).Align(FrameLength);
            double alignedTime = newTime;
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            if (content != null)
            {
                content.Thumb_DragDelta(this.timelinePanel,delta, pt, newTime);
            }

            if (property.DragParameter != null)
            {
                // The shift is measured from the drag start time in property time, clamped, and
                // then turned back into panel time. The button therefore shows the clamped
                // position, not the raw mouse position.
                double shift = GetLimitedShiftTime(newTime - this.timelinePanel.VisibleStartTime + GetLockTimeShift() - property.DragParameter.DragTime, property.DragParameter) ;
                newTime = property.DragParameter.DragTime + shift + this.timelinePanel.VisibleStartTime - GetLockTimeShift();
                // The property applies the shift first. Linked locked properties and other tracks
                // are then told to follow.
                property.DragKeyframeDelta(shift);
                SyncLockedProperty(property);
                SyncDisplayKeyframe(shift, property.DragParameter);
                item.SetValue(TimelinePanel.StartTimeProperty, newTime);
                SeekToTimelineItem(item);
                // Advances the reference point only by the aligned movement, so the part lost to
                // frame alignment carries over to the next event; movement the clamp refuses is not
                // carried, so the edge auto-scroll still gets per-event deltas.
                pt.X = _lastPt.X + (alignedTime - oldTime) * this.timelinePanel.ActualWidth / this.timelinePanel.VisibleTimespan;

            }
            // Without a drag parameter, the raw mouse point becomes the new reference.
            _lastPt = pt;


        }

        /// <summary>
        /// Repeats the DragDelta calculation once more from the last reference point and commits it
        /// through EndDragKeyframe. It then places the button, seeks, releases the capture and
        /// clears the model's keyframe selection. _isDrag is cleared first, so any "Keyframes"
        /// notification from here on rebuilds the items.
        /// </summary>
        private void Thumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            if (!_isDrag)
            {
                return;
            }
            _isDrag = false;

            Point pt = Mouse.GetPosition(this.timelinePanel);
            double delta = (_lastPt.X - pt.X) * this.timelinePanel.VisibleTimespan / this.timelinePanel.ActualWidth;
            ExtendedParameterValueProperty property = DataContext as ExtendedParameterValueProperty;
            TimelineItem item = (sender as System.Windows.Controls.Primitives.Thumb).DataContext as TimelineItem;
            double newTime = (double)item.GetValue(TimelinePanel.StartTimeProperty) - delta;
            newTime = new MTime(newTime).Align(FrameLength);
            if (property.DragParameter != null)
            {
                double shift = GetLimitedShiftTime(newTime - this.timelinePanel.VisibleStartTime + GetLockTimeShift() - property.DragParameter.DragTime, property.DragParameter);
                newTime = property.DragParameter.DragTime + shift + this.timelinePanel.VisibleStartTime - GetLockTimeShift();
                property.EndDragKeyframe(shift);
            }
            SyncLockedProperty(property);

            item.SetValue(TimelinePanel.StartTimeProperty, newTime);
            SeekToTimelineItem(item);
            Mouse.Capture(null);
            _curItem = null;
            IMediaEditorKeyframeContentModel content = timelinePanel.DataContext as IMediaEditorKeyframeContentModel;
            if (content != null)
            {
                content.ClearKeyframeSelect();
            }

        }
        /// <summary>
        /// Does nothing unless locking is present, has a list and is locked. Every other locked
        /// property gets a "CurDragKeyframeTime" notification, which makes its own control move its
        /// matching button. The dragged property itself is skipped.
        /// </summary>
        private void SyncLockedProperty(ExtendedParameterValueProperty property)
        {
            if (property.PropertyLocking != null && property.PropertyLocking.LockedProperties != null && property.PropertyLocking.IsLocked)
            {
                foreach (ValuePropertyBase valuebase in property.PropertyLocking.LockedProperties)
                {
                    ExtendedParameterValueProperty lockproperty = valuebase as ExtendedParameterValueProperty;
                    if (lockproperty != property)
                    {
                        lockproperty.Notify("CurDragKeyframeTime");
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// True from a started drag until completion. It gates DragDelta and DragCompleted and
        /// suppresses "Keyframes" refreshes.
        /// </summary>
        bool _isDrag;
    }
}
