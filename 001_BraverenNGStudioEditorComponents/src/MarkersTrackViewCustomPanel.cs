namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{

    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System;
    using Braveren.PinnacleServices;

    /// <summary>
    /// Implements a custom panel that shows a list of markers.
    /// </summary>
    public class MarkersTrackViewCustomPanel : Panel
    {

        #region Construction

        /// <summary>
        /// Instantiates a new instance of this class.
        /// </summary>
        public MarkersTrackViewCustomPanel()
            : base()
        {
            // DeleteMarkerCmd is static, so this constructor adds one more Delete gesture to the
            // same shared command each time a panel is created.
            DeleteMarkerCmd.InputGestures.Add(new KeyGesture(Key.Delete, ModifierKeys.None));
            this.CommandBindings.Add(new System.Windows.Input.CommandBinding(DeleteMarkerCmd, ExecuteDeleteMarkerCmd));
        }

        void ExecuteDeleteMarkerCmd(object sender, ExecutedRoutedEventArgs e)
        {
            // Markers is not checked for null, so pressing Delete before Markers is set throws.
            this.Markers.DeleteSelectedMarker();
        }
        #endregion

        #region IThreadSafe
        /// <summary>
        /// Property wrapper of the VisibleStartTime property.
        /// </summary>
        public double VisibleStartTime
        {
            get { return (double)this.GetValue(VisibleStartTimeProperty); }
            set { this.SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// Property wrapper of the VisibleTimespan property.
        /// </summary>
        public double VisibleTimespan
        {
            get { return (double)this.GetValue(VisibleTimespanProperty); }
            set { this.SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// Property wrapper of the PlayerPos property.
        /// </summary>
        public double PlayerPos
        {
            get { return (double)this.GetValue(PlayerPosProperty); }
            set { this.SetValue(PlayerPosProperty, value); }
        }

        /// <summary>
        /// Property wrapper of the IsScrubbing property.
        /// </summary>
        public bool IsScrubbing
        {
            get { return (bool)this.GetValue(IsScrubbingProperty); }
            set { this.SetValue(IsScrubbingProperty, value); }
        }


        /// <summary>
        /// Maps the specified time to X in this panel coordinate space.
        /// </summary>
        internal double GetXFromTime(double time, double dWidth)
        {
            if (this.VisibleTimespan > 0)
            {
                // A linear map from the visible range onto the panel width. Times before
                // VisibleStartTime give negative X. With a zero or negative span every time maps
                // to 0 and nothing divides by zero.
                return (time - this.VisibleStartTime) / this.VisibleTimespan * dWidth;
            }
            return 0;
        }

        /// <summary>
        /// Maps the specified X in this panel coordinate space to time.
        /// </summary>
        public double GetTimeFromX(double x, double dWidth)
        {
            // A zero or negative width returns time 0 instead of dividing by zero.
            if (dWidth > 0)
            {
                // The result goes through MTime before being returned, so it follows MTime's
                // handling of seconds rather than being the raw division.
                MTime mtime = new MTime(this.VisibleStartTime + x * this.VisibleTimespan / dWidth);

                return mtime.Seconds;
            }
            return 0;
        }

        internal double GetWidthFromTimelength(double time, double dWidth)
        {
            // Zero or negative lengths, and a span that is not positive, give width 0. The
            // Math.Max call only matters when the division gives a negative value.
            if (this.VisibleTimespan > 0 && time > 0)
            {
                return Math.Max(0, time / this.VisibleTimespan * dWidth);
            }
            return 0;
        }

        public double ThumbWidth
        {
            get { return (double)this.GetValue(ThumbWidthProperty); }
            set { this.SetValue(ThumbWidthProperty, value); }
        }
        public double ThumbOffset
        {
            get { return (double)this.GetValue(ThumbOffsetProperty); }
            set { this.SetValue(ThumbOffsetProperty, value); }
        }

        /// <summary>
        /// Measures the child elements of this panel prior to arranging them during the <see cref="ArrangeOverride"/> pass.
        /// </summary>
        /// <param name="availableSize">The available size that this element can give to child elements. Infinity can be specified as a value to indicate that the element will size to whatever content is available.</param>
        /// <returns>The size that this element determines it needs during layout, based on its calculations of child element sizes.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);

            if (double.IsInfinity(availableSize.Width) || double.IsInfinity(availableSize.Height))
            {
                // Under infinite constraints, such as a ScrollViewer or a StackPanel, the panel
                // falls back to a fixed 200 by 50 size. Without this, the returned size would be
                // infinite, which WPF does not accept from MeasureOverride.
                availableSize = new Size(200, 50);
            }
            // Every child is cast to ContentControl, so a child of any other type throws
            // InvalidCastException. Children whose content is not a MarkersListItem are neither
            // measured nor arranged.
            foreach (ContentControl child in this.InternalChildren)
            {
                if (child.Content is MarkersListItem)
                {
                    MarkersListItem mi = child.Content as MarkersListItem;

                    // A marker is skipped only when it ends before the visible start or begins
                    // after the visible end. Skipped children are not measured here;
                    // ArrangeOverride collapses them too.
                    if (mi.StartTime + mi.Duration < (MTime)this.VisibleStartTime
                        || mi.StartTime > (MTime)(this.VisibleStartTime + this.VisibleTimespan))
                    {
                        child.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Children are measured with the same width they are later arranged with,
                        // so the two passes agree.
                        double width = this.GetWidthFromTimelength((double)mi.Duration, availableSize.Width) + 2 * ThumbWidth;

                        Size childAvailableSize = new Size(width, availableSize.Height);
                        //pass consumable space
                        child.Measure(childAvailableSize);
                    }
                }


            }

            return availableSize;
        }

        /// <summary>
        /// Arranges the child elements of this panel.
        /// </summary>
        /// <param name="finalSize">The size that this element should use to arrange its child elements.</param>
        /// <returns>The size that this element needs to use after arranging its children.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            foreach (ContentControl child in this.InternalChildren)
            {
                if (child.Content is MarkersListItem)
                {
                    MarkersListItem mi = child.Content as MarkersListItem;

                    // This test must stay the same as the one in MeasureOverride. A marker that
                    // overlaps the visible range even partly is still laid out; only markers
                    // wholly before or after the range are collapsed.
                    if (mi.StartTime + mi.Duration < (MTime)this.VisibleStartTime
                        || mi.StartTime > (MTime)(this.VisibleStartTime + this.VisibleTimespan))
                    {
                        child.Visibility = Visibility.Collapsed;
                    }
                    else
                    {

                        // Left edge is the start time's X minus ThumbOffset, so the marker body
                        // lines up with its start once the leading thumb is drawn. For example,
                        // VisibleStartTime 10, VisibleTimespan 20, width 400 and StartTime 15 give
                        // X = 100; with ThumbOffset 6 the child is placed at 94.
                        double left = this.GetXFromTime((double)mi.StartTime, finalSize.Width) - this.ThumbOffset;
                        // Width is the duration's share of the panel plus a thumb on each side. A
                        // 2-second marker in a 20-second span over 400 pixels is 40 pixels; with
                        // ThumbWidth 6 the rectangle is 52 pixels wide.
                        double ScaledWidth = this.GetWidthFromTimelength((double)mi.Duration, finalSize.Width) + 2 * this.ThumbWidth;
                        Rect bounds = new Rect(new Point(left, 0), new Size(ScaledWidth, finalSize.Height));
                        child.Arrange(bounds);
                        // Filtered colours use Hidden rather than Collapsed, so the child keeps
                        // the slot it was just arranged in. A change to FilterColors only causes a
                        // new arrange, which is enough to switch this flag.
                        child.Visibility = (Markers.Properties.FilterColors.Contains(mi.MarkerColor)) ? Visibility.Hidden : Visibility.Visible;
                    }
                }

            }

            return finalSize;
        }


        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.InvalidateVisual();
        }

        protected ListBox GetListbox()
        {
            ListBox list = null;

            // The ListBox is found from the first child that is a ListBoxItem holding a
            // MarkersListItem. This returns null when there is no such child.
            for (int i = 0; i < this.InternalChildren.Count; i++)
            {
                if (InternalChildren[i] is ListBoxItem
                    && (InternalChildren[i] as ListBoxItem).Content is MarkersListItem)
                {
                    ListBoxItem item = InternalChildren[i] as ListBoxItem;
                    // get ancestor:
                    list = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
                    break;
                }
            }
            return list;
        }
        #endregion

        #region Data
        /// <summary>
        /// Property wrapper of the Markers property.
        /// </summary>
        public MarkerList Markers
        {
            get { return (MarkerList)this.GetValue(MarkersProperty); }
            set { this.SetValue(MarkersProperty, value); }
        }


        /// <summary>
        ///   Fired when the Markers property changes.
        /// </summary>
        /// <param name="d">The panel whose property changed.</param>
        /// <param name="e">Event Args</param>
        private static void OnMarkersCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkersTrackViewCustomPanel targetPanel = d as MarkersTrackViewCustomPanel;

            // The old list must be unhooked before the new one is hooked. Otherwise the old list
            // keeps calling back into this panel and keeps its parent_panel reference. e.OldValue
            // and e.NewValue are null when Markers is cleared or first set.
            if (e.OldValue != null)
            {
                (e.OldValue as MarkerList).MarkersUpdated -= targetPanel.MarkersTrackViewCustomPanel_MarkersUpdated;
                (e.OldValue as MarkerList).Properties.PropertyChanged -= targetPanel.MarkersTrackViewCustomPanel_PropertyChanged;
                (e.OldValue as MarkerList).parent_panel = null;
            }
            if (e.NewValue != null)
            {
                (e.NewValue as MarkerList).MarkersUpdated += targetPanel.MarkersTrackViewCustomPanel_MarkersUpdated;
                (e.NewValue as MarkerList).Properties.PropertyChanged += targetPanel.MarkersTrackViewCustomPanel_PropertyChanged;
                (e.NewValue as MarkerList).parent_panel = targetPanel;
            }
        }

        /// <summary>
        /// Fired by the marker list when its content has changed.
        /// </summary>
        public void MarkersTrackViewCustomPanel_MarkersUpdated()
        {
            // Only a new arrange is requested; measure sizes are not recomputed on a content
            // change.
            this.InvalidateArrange();
        }

        /// <summary>
        /// Fired by the Marker Properties when some properties have changed.
        /// </summary>
        public void MarkersTrackViewCustomPanel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a FilterColors change affects layout here, because it decides which markers are
            // Hidden. Other property changes are ignored.
            if (e.PropertyName == "FilterColors")
            {
                this.InvalidateArrange();
            }
        }
        #endregion

        #region Data
        public static RoutedCommand DeleteMarkerCmd = new RoutedUICommand();

        /// <summary>
        /// Identifies the VisibleStartTime dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(MarkersTrackViewCustomPanel), 
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// Identifies the VisibleTimespan dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(MarkersTrackViewCustomPanel), 
            new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsMeasure, null));

        /// <summary>
        /// Identifies the PlayerPos dependency property.
        /// </summary>
        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register("PlayerPos", typeof(double), typeof(MarkersTrackViewCustomPanel), 
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None, null));

        /// <summary>
        /// Identifies the IsScrubbing dependency property.
        /// </summary>
        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(MarkersTrackViewCustomPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));
        
        /// <summary>
        /// Identifies the ThumbWidth dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbWidthProperty =
            DependencyProperty.Register("ThumbWidth", typeof(double), typeof(MarkersTrackViewCustomPanel));

        /// <summary>
        /// Identifies the ThumbOffset dependency property.
        /// </summary>
        public static readonly DependencyProperty ThumbOffsetProperty =
            DependencyProperty.Register("ThumbOffset", typeof(double), typeof(MarkersTrackViewCustomPanel));

        /// <summary>
        /// Identifies the Markers dependency property.
        /// </summary>
        public static readonly DependencyProperty MarkersProperty =
            DependencyProperty.Register("Markers", typeof(MarkerList), typeof(MarkersTrackViewCustomPanel),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(MarkersTrackViewCustomPanel.OnMarkersCollectionChanged)));
        #endregion

        #region IThreadSafe
        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Called when [mouse up].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
        }
        #endregion
    }
}
