using System;
using System.Windows;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for SelectionRectControl.xaml
    /// </summary>
    public partial class SelectionRectControl : BasicScrollControl
    {
        /*******************************************************************************
         Update Selection Rect
         ******************************************************************************/
        /// <summary>
        /// Start time of the selection rectangle.
        /// </summary>
        public double SelectionRectStartTime
        {
            get { return (double)GetValue(SelectionRectStartTimeProperty); }
            set { SetValue(SelectionRectStartTimeProperty, value); }
        }

        /// <summary>
        /// End time of the selection rectangle.
        /// </summary>
        public double SelectionRectEndTime
        {
            get { return (double)GetValue(SelectionRectEndTimeProperty); }
            set { SetValue(SelectionRectEndTimeProperty, value); }
        }

        /// <summary>
        /// Top of the selection rectangle as a fraction of the control height.
        /// </summary>
        public double SelectionRectTopPercent
        {
            get { return (double)GetValue(SelectionRectTopPercentProperty); }
            set { SetValue(SelectionRectTopPercentProperty, value); }
        }

        /// <summary>
        /// Bottom of the selection rectangle as a fraction of the control height.
        /// </summary>
        public double SelectionRectBottomPercent
        {
            get { return (double)GetValue(SelectionRectBottomPercentProperty); }
            set { SetValue(SelectionRectBottomPercentProperty, value); }
        }

        /// <summary>
        /// Property changed callback that is called when the SelectionRectStartTime or
        /// SelectionRectEndTime or SelectionRectTopPercent or SelectionRectBottomPercent is changed.
        /// </summary>
        /// <param name="d">Sender, which is the SelectionRectControl.</param>
        /// <param name="e">Event args, the new and old value are passed.</param>
        static private void OnSelectionRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SelectionRectControl).Update();
        }

        /// <summary>
        /// DependencyProperty for the selection rectangle start time.
        /// </summary>
        public static readonly DependencyProperty SelectionRectStartTimeProperty =
            DependencyProperty.Register("SelectionRectStartTime", typeof(double), typeof(SelectionRectControl), new UIPropertyMetadata(0.0, OnSelectionRectChanged));

        /// <summary>
        /// DependencyProperty for the selection rectangle end time.
        /// </summary>
        public static readonly DependencyProperty SelectionRectEndTimeProperty =
            DependencyProperty.Register("SelectionRectEndTime", typeof(double), typeof(SelectionRectControl), new UIPropertyMetadata(0.0, OnSelectionRectChanged));
       
        /// <summary>
        /// DependencyProperty for the selection rectangle top fraction.
        /// </summary>
        public static readonly DependencyProperty SelectionRectTopPercentProperty =
            DependencyProperty.Register("SelectionRectTopPercent", typeof(double), typeof(SelectionRectControl), new UIPropertyMetadata(0.0, OnSelectionRectChanged));

        /// <summary>
        /// DependencyProperty for the selection rectangle bottom fraction.
        /// </summary>
        public static readonly DependencyProperty SelectionRectBottomPercentProperty =
            DependencyProperty.Register("SelectionRectBottomPercent", typeof(double), typeof(SelectionRectControl), new UIPropertyMetadata(0.0, OnSelectionRectChanged));
        
        public SelectionRectControl()
        {
            InitializeComponent();
            // Keeps the rectangle from drawing outside the control when its times fall beyond the
            // visible range.
            this.ClipToBounds = true;
        }

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Update();
        }
        
        /// <summary>
        /// Changing the visible span or start moves the time-to-x mapping, so the margin must be
        /// re-evaluated.
        /// </summary>
        protected override void OnTimeSpanChanged()
        {
            Update();
        }

        protected override void OnStartTimeChanged()
        {
            Update();
        }

        /// <summary>
        /// Returns the top y of the selection rectangle .
        /// </summary>
        public double SelectionRectTop
        {
            // The fraction is scaled by the current height, so 0.25 on a 200 high control gives y
            // = 50.
            get { return SelectionRectTopPercent * this.ActualHeight; }
        }

        /// <summary>
        /// Returns the bottom y of the selection rectangle .
        /// </summary>
        public double SelectionRectBottom
        {
            get { return SelectionRectBottomPercent * this.ActualHeight; }
        }

        /// <summary>
        /// Re-evaluates the selection rect margin, top and bottom, if the control is visible.
        /// </summary>
        private void Update()
        {
            // Notifications are raised only while visible. OnIsVisibleChanged calls Update again,
            // so changes made while hidden are picked up when the control is shown.
            if (this.Visibility == Visibility.Visible)
            {
                OnPropertyChanged("SelectionRectMargin");
                OnPropertyChanged("SelectionRectTop");
                OnPropertyChanged("SelectionRectBottom");
            }
        }

        public Thickness SelectionRectMargin
        {
            get
            {
                // The "right" local holds the left margin (x of the start time) and "tempLeft"
                // holds the right margin (width minus x of the end time).
                Double left = this.GetXFromTime(this.SelectionRectStartTime);
                Double right = left;

                Double tempRight = this.GetXFromTime(this.SelectionRectEndTime);
                Double tempLeft = this.ActualWidth - tempRight;

                // If the start time maps to the right of the end time, the two edges swap so the
                // rectangle still spans from the smaller x to the larger x. Example: width 500,
                // start x 300, end x 100 gives Thickness(100, top, 200, bottom).
                if(left > tempRight)
                {
                    right = tempRight;
                    tempLeft = this.ActualWidth - left;
                }

                Double top = this.SelectionRectTop;
                Double bottom = this.ActualHeight - this.SelectionRectBottom;

                // The vertical edges swap the same way. Example: height 200, top 0.75, bottom 0.25
                // gives top margin 50 and bottom margin 50.
                if (this.SelectionRectTop > this.SelectionRectBottom)
                {
                    top = this.SelectionRectBottom;
                    bottom = this.ActualHeight - this.SelectionRectTop;
                }

                return new Thickness
                    (
                    right,
                    top,
                    tempLeft,
                    bottom
                    );

            }
        }
    }
}
