/*
 * Shows a list's markers as a track and lets the user drag a marker along it to a new start time.
 * Drags start from the control itself, and drops land on a template rectangle that is made visible
 * only while a drag runs. The drop handlers only record the dragged item, the time under the mouse
 * and whether the move is final; a CompositionTarget.Rendering handler then applies that record to
 * the MarkerList once per frame. When ItemsSource is a MarkerList, it supplies the marker type,
 * the timeline panel used to turn mouse X into time, and the calls that move a marker. Thumb size
 * follows the marker type reported by the template selector, and the timing properties force a
 * redraw.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public class MarkersTrackViewControlBase : BraverenListBox, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Guards OnLoaded against running its setup again when the control is re-added to the
        /// tree; OnUnloaded clears it.
        /// </summary>
        private bool _isLoaded;
        private DropManager _dropManager;
        private DragManager _dragManager;
        /// <summary>
        /// Template part that receives drops; it is collapsed except during a marker drag.
        /// </summary>
        private Rectangle _dragRect;
        private ItemsPresenter _itemsPresenter;
        /// <summary>
        /// Set by a drag-over or drop event and cleared by the next rendering pass, so each
        /// recorded move is applied to the list at most once.
        /// </summary>
        private bool _receiveDragOver;
        private IMarkersListItem _dragOverItem;
        private MTime _dragOverTime;
        /// <summary>
        /// True when the pending move came from the final drop, so SetModifyMarker is told to
        /// commit and rendering is unhooked. False for preview moves while dragging over.
        /// </summary>
        private bool _commit;
        /// <summary>
        /// Start time of the marker when the drag began, passed to CancelModifyMarker when the
        /// mouse leaves the drop rectangle.
        /// </summary>
        private MTime _dragStartTime;
        /// <summary>
        /// The list that the drop and rendering handlers read and modify; it is replaced only when
        /// a new MarkerList is assigned as ItemsSource.
        /// </summary>
        private MarkerList _source;
        /// <summary>
        /// Marker type of the current list. It stays null until a MarkerList is assigned, and while
        /// it is null OnMarkerCanDrag refuses every drag.
        /// </summary>
        private MarkerTypes? _markerType = null;

        public MarkersTrackViewControlBase()
            : base()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded) // re-added
                return;
          
            AllowDropFlags = DropFlags.None;
            AllowDragFlags = DragFlags.None;
         
            _isLoaded = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // CompositionTarget.Rendering is a static event, so leaving the handler attached would
            // keep this control alive and keep it touching the list after it leaves the tree.
            UnHookRendering();
            _isLoaded = false;
        }

        public override void OnApplyTemplate()
        {
            // This runs again whenever a new template is applied, so handlers on the previous
            // template's rectangle and managers are detached before fresh ones are built for the
            // new parts.
            base.OnApplyTemplate();

            // Drop
            if (_dragRect != null)
            {
                _dragRect.DragLeave -= OnDragLeaveRect;
            }
            if (_dropManager != null)
            {
                _dropManager.CanDrop -= OnMarkerCanDrop;
                _dropManager.CanDropRepeated -= OnMarkerCanDrop;
                _dropManager.Dropped -= OnMarkerDropped;

            }

            //Drag
            if (_dropManager != null)
            {
                _dragManager.CanDrag -= OnMarkerCanDrag;
                _dragManager.BeginDrag -= OnMarkerBeginDrag;
                _dragManager.EndDrag -= OnMarkerEndDrag;
            }

            // OnMarkerBeginDrag hit-tests the mouse against this part; if it is missing, no drag
            // data is ever set.
            _itemsPresenter = Template.FindName("PART_ItemsPresenter", this) as ItemsPresenter;

            // Markers are dropped on the drag rectangle, which is shown over the track while a
            // marker is dragged; without it the template offers no marker drag.
            _dragRect = Template.FindName("PART_DragRect", this) as Rectangle;
            if (_dragRect != null)
            {
                _dragRect.DragLeave += OnDragLeaveRect;
                // Drops are taken on the rectangle, while drags start from the whole control.
                _dropManager = new DropManager(_dragRect);
                _dropManager.CanDrop += OnMarkerCanDrop;
                _dropManager.CanDropRepeated += OnMarkerCanDrop;
                _dropManager.Dropped += OnMarkerDropped;
                _dragManager = new DragManager(this);
                _dragManager.CanDrag += OnMarkerCanDrag;
                _dragManager.BeginDrag += OnMarkerBeginDrag;
                _dragManager.EndDrag += OnMarkerEndDrag;
            }
        }

        /// <summary>
        /// Only chapter markers can be dragged. When no list has been assigned yet, or the list
        /// holds any other marker type, dragging is refused.
        /// </summary>
        private void OnMarkerCanDrag(object sender, CanDragEventArgs e)
        {
            if (_markerType != null && (_markerType == MarkerTypes.Chapter && _markerType != null))
            { e.CanDrag = true; return; }
            e.CanDrag = false;
        }

        /// <summary>
        /// Returns without setting drag data unless an item is selected and the mouse is over a
        /// list item container.
        /// </summary>
        private void OnMarkerBeginDrag(object sender, DraggingEventArgs e)
        {
            if (SelectedItem == null)
                    return;

            if (_itemsPresenter == null)
                return;

            HitTestResult result = VisualTreeHelper.HitTest(_itemsPresenter, e.MouseEventArgs.GetPosition(this));
            if (result == null)
                return;

            BraverenPassiveListBoxItem item = VisualTree.FindParent<BraverenPassiveListBoxItem>(result.VisualHit);
            if (item == null)
                return;

            // The selected marker itself is the payload, in the DVD marker format that
            // IsDropMarker checks for.
            e.DataObject = new DataObject(DragDropFormats.DVDMarker, SelectedItem);

            var markerItem = SelectedItem as IMarkersListItem;
            // Remembered so OnDragLeaveRect can ask the list to put the marker back.
            _dragStartTime = markerItem.StartTime;

            // EVD 862  Rather than use the MousePosition for the UIElement, use the actual element in the visual tree
            // that the user clicked on to drag from. Then we can get an offset rectangle from the drag feedback control that
            // is exactly positioned over the actual content
                 var itemContGenerator = ItemContainerGenerator;
            ListBoxItem listBoxItem = itemContGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
            ContentPresenter content = VisualTree.FindAssignableChild<ContentPresenter>(listBoxItem);
            UIElement element = VisualTreeHelper.GetChild(content, 0) as UIElement;
            // Offset of the mouse inside the item's content, so the feedback copy stays under the
            // mouse at the point where the user grabbed it.
            Point offset = e.MouseEventArgs.GetPosition(element);
            e.DragFeedbackOffset = new Point(offset.X , offset.Y);
            e.DragFeedback = new DragFeedbackControl(element);

            e.AllowedEffects = DragDropEffects.Copy;

            // Showing the rectangle over the track is what makes drag-over and drop events arrive.
            _dragRect.Visibility = Visibility.Visible;
            _receiveDragOver = false;
            e.DragFeedbackOpacity = DragManager.DefaultDragFeedbackOpacity;

            // From here on, every rendered frame checks for a pending move.
            HookRendering();
        }

        /// <summary>
        /// Leaving the rectangle discards any pending preview and restores the feedback opacity
        /// that drag-over set to zero. It also asks the list to return the marker to its start
        /// time.
        /// </summary>
        void OnDragLeaveRect(object sender, DragEventArgs e)
        {
            _receiveDragOver = false;
            _dragManager.DragFeedbackOpacity = DragManager.DefaultDragFeedbackOpacity;

            _source.CancelModifyMarker(_dragStartTime);
        }

        private void OnMarkerEndDrag(object sender, DraggingEventArgs e)
        {
            if (_dragRect != null)
            {
                _dragRect.Visibility = Visibility.Collapsed;
            }
            
            // Rendering stays hooked while a drop is still waiting, so the next frame can apply
            // it.
            if (_receiveDragOver == false)
                UnHookRendering();
        }

        /// <summary>
        /// Runs on each drag-over. It records an uncommitted preview move to the time under the
        /// mouse and hides the floating feedback copy while the mouse is over the track.
        /// </summary>
        private void OnMarkerCanDrop(object sender, DropEventArgs e)
        {
            if (IsDropMarker(e))
            {
                _dragManager.DragFeedbackOpacity = 0.0;
                IMarkersListItem markerItem = GetMarkerDropData(e);
                MTime newStartTime = GetTimeAtMousePosition(e);

                _dragOverTime = newStartTime;
                _dragOverItem = markerItem;
                _commit = false;

                _receiveDragOver = true;

                // Effects All accepts the drop, and None refuses anything that does not carry a
                // DVD marker.
                e.DragEventArgs.Effects = DragDropEffects.All;
                return;
            }

            e.DragEventArgs.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Records the same move as drag-over but marks it for commit; the list changes on the next
        /// rendering pass, not here.
        /// </summary>
        private void OnMarkerDropped(object sender, DropEventArgs e)
        {
            if (IsDropMarker(e))
            {
                IMarkersListItem markerItem = GetMarkerDropData(e);
                MTime newStartTime = GetTimeAtMousePosition(e);

                _dragOverTime = newStartTime;
                _dragOverItem = markerItem;
                _commit = true;

                _receiveDragOver = true;
            }
        }

        private void HookRendering()
        {
            // Removing the handler first keeps it attached only once, even if a new drag starts
            // while an earlier one is still hooked.
            UnHookRendering();
            System.Windows.Media.CompositionTarget.Rendering += OnCompositionTarget_Rendering;
        }

        private void UnHookRendering()
        {
            System.Windows.Media.CompositionTarget.Rendering -= OnCompositionTarget_Rendering;
        }

        /// <summary>
        /// Applies at most one pending move per frame, so a burst of drag-over events costs one
        /// list update per frame. The move is applied only when the list accepts the new time and
        /// duration at that index, and the pending flag is cleared either way. An accepted
        /// committed move also unhooks rendering.
        /// </summary>
        private void OnCompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (_receiveDragOver)
            {
                int index =_dragOverItem.ItemIndex;
                if (_source.CanModifyMarker(index, _dragOverTime, _dragOverItem.Duration) == true)
                {
                    // EVD 862
                    _source.SetModifyMarker(index, _dragOverItem.Title, _dragOverTime, _dragOverItem.Duration, _dragOverItem.Comment, _dragOverItem.MarkerColor, _commit);
                    if (_commit)
                        UnHookRendering();
                }
                _receiveDragOver = false;
            }
        }

        private IMarkersListItem GetMarkerDropData(DropEventArgs e)
        {
           IMarkersListItem item = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDMarker) as IMarkersListItem;
            return item;
        }

        /// <summary>
        /// Measures the mouse X against the list's timeline panel and converts it to a time with
        /// that panel's X-to-time mapping over its actual width.
        /// </summary>
        private MTime GetTimeAtMousePosition(DropEventArgs e)
        {
            Point point = e.DragEventArgs.GetPosition(_source.parent_panel);
            MTime time = (MTime)_source.parent_panel.GetTimeFromX(point.X, _source.parent_panel.ActualWidth);
            return time;
        }

        private bool IsDropMarker(DropEventArgs e)
        {
            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDMarker))
            {
                return true;
            }
            return false;
        }

        protected override void OnItemTemplateSelectorChanged(DataTemplateSelector oldItemTemplateSelector, DataTemplateSelector newItemTemplateSelector)
        {
            base.OnItemTemplateSelectorChanged(oldItemTemplateSelector, newItemTemplateSelector);

            // Removing the handler before adding it keeps a single subscription when the same
            // selector is assigned again.
            if ((newItemTemplateSelector is MarkerTypeTemplateSelector))
            {
                MarkerTypeTemplateSelector sel = newItemTemplateSelector as MarkerTypeTemplateSelector;
                sel.DataTemplateChangedEvent -= OnDataTemplateChangedEvent;
                sel.DataTemplateChangedEvent += OnDataTemplateChangedEvent;
            }
        }

        /// <summary>
        /// Normal markers use the normal thumb resources, and every other type uses the chapter
        /// ones. Each resource must exist in this control's Resources as a double, or the cast
        /// throws.
        /// </summary>
        private void OnDataTemplateChangedEvent(DataTemplate NewDataTemplate, MarkerTypes NewMarkerType)
        {
            if (NewMarkerType == MarkerTypes.Normal)
            {
                ThumbWidth = (double)this.Resources["NormalMarkerThumbWidth"];
                ThumbOffset = (double)this.Resources["NormalMarkerThumbOffset"];
            }
            else
            {
                ThumbWidth = (double)this.Resources["ChapterMarkerThumbWidth"];
                ThumbOffset = (double)this.Resources["ChapterMarkerThumbOffset"];
            }
        }

        #region DependencyProperties

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        public double PlayerPos
        {
            get { return (double)GetValue(PlayerPosProperty); }
            set { SetValue(PlayerPosProperty, value); }
        }

        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }

        public bool TopOriented
        {
            get { return (bool)GetValue(TopOrientedProperty); }
            set { SetValue(TopOrientedProperty, value); }
        }
        /// <summary>
        /// A change to the visible start or span redraws the control through OnTimingChanged.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(MarkersTrackViewControlBase),
          new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnTimingChanged));

        public static readonly DependencyProperty VisibleTimespanProperty =  
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(MarkersTrackViewControlBase), 
          new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.None, OnTimingChanged));



        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register("PlayerPos", typeof(double), typeof(MarkersTrackViewControlBase),
          new PropertyMetadata(0.0));


        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(MarkersTrackViewControlBase),
          new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

       


 

        public static readonly DependencyProperty TopOrientedProperty =
            DependencyProperty.Register("TopOriented", typeof(bool), typeof(MarkersTrackViewControlBase), new PropertyMetadata(false));

        private static void OnTimingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MarkersTrackViewControlBase).Refresh();
        }
        #endregion

        /// <summary>
        /// Moves the MarkersUpdated subscription from the old list to the new one. It also takes
        /// the marker type from the new list and hands it to the template selector, if one is set.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if ((oldValue != null) && oldValue is MarkerList)
                ((MarkerList)oldValue).MarkersUpdated -= MarkersTrackViewControlBase_MarkersUpdated;

            if ((newValue != null) && newValue is MarkerList)
            {
                _source = newValue as MarkerList;
                _source.MarkersUpdated += MarkersTrackViewControlBase_MarkersUpdated;
                _markerType = _source.MarkerType;
                // The template selector picks the thumbs of the list's marker type.
                MarkerTypeTemplateSelector sel = ItemTemplateSelector as MarkerTypeTemplateSelector;
                if (sel != null)
                    sel.MarkerType = _source.MarkerType;
            }
        }

        private void MarkersTrackViewControlBase_MarkersUpdated()
        {
        }

        #region DependencyProperties

 

        public double ThumbWidth
        {
            get { return (double)GetValue(ThumbWidthProperty); }
            set { SetValue(ThumbWidthProperty , value); }
        }

        public double ThumbOffset
        {
            get { return (double)GetValue(ThumbOffsetProperty); }
            set { SetValue(ThumbOffsetProperty, value); }
        }

 

        public static readonly DependencyProperty ThumbWidthProperty =
            DependencyProperty.Register("ThumbWidth", typeof(double), typeof(MarkersTrackViewControlBase),
          new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.None, null));

        public static readonly DependencyProperty ThumbOffsetProperty =
            DependencyProperty.Register("ThumbOffset", typeof(double), typeof(MarkersTrackViewControlBase),
          new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, null));
        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Size changes redraw the control just as timing changes do.
            Refresh();
        }

        protected void Refresh()
        {
            // Only invalidates rendering; it does not touch layout or the items.
            base.InvalidateVisual();
        }



        #region Event Handler

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
