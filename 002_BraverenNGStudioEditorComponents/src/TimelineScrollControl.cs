using System;
using System.Windows;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Control that enhances the scroll control with the concept of a sequence.
    /// </summary>
    public class TimelineScrollControl : DependencyObject, IBasicControlScrollInfo
    {
        /// <summary>
        /// Each tick adds AutoScroll once to VisibleStartTime, so the scroll speed is AutoScroll
        /// per 20 ms.
        /// </summary>
        private const int SCROLLTIMERINTERVALLMS = 20;

        private DispatcherTimer _autoScrollTimer;
        private bool _autoScrollTimerStop;

        /// <summary>
        /// constructor
        /// </summary>
        public TimelineScrollControl()
        {
            _autoScrollTimer = new DispatcherTimer();
            _autoScrollTimer.Interval = TimeSpan.FromMilliseconds(SCROLLTIMERINTERVALLMS);
            // The timer is created once per instance. Its ticks run on the dispatcher thread it
            // was created on.
            _autoScrollTimer.Tick += new EventHandler(OnAutoScrollTimerElapsed);
        }

        /// <summary>
        /// Sets the SequenceModel for this scroll control and it's visualization control. Note that this model
        /// will not be updated by this control.
        /// </summary>
        public SequenceModel SequenceModel
        {
            get { return (SequenceModel)GetValue(SequenceModelProperty); }
            set { SetValue(SequenceModelProperty, value); }
        }

        /// <summary>
        /// Sets the ViewFollwScrubber property for the Preview Model.
        /// </summary>
        public bool ViewFollowScrubber
        {
            get { return (bool)GetValue(ViewFollowScrubberProperty); }
            set { SetValue(ViewFollowScrubberProperty, value); }
        }

        /// <summary>
        /// Sets the Auto Scroll property in case the timeline is controlled via drag and drop, e.g. when dragging the scrubber.
        /// </summary>
        public double AutoScroll
        {
            get { return (double)GetValue(AutoScrollProperty); }
            set { SetValue(AutoScrollProperty, value); }
        }

        private static void OnAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineScrollControl).OnAutoScrollChanged();
        }

        protected TimelineModel TimelineModel
        {
            get { return SequenceModel as TimelineModel; }
        }

        /// <summary>
        /// Provides the VisibleStartTime for the BasicScrollControl.
        /// </summary>
        public double VisibleStartTime
        {
            get
            {
                // With no model the visible range reads as zero.
                if(this.TimelineModel == null) return 0;
                return this.TimelineModel.VisibleStartTime;
            }
            // The setter ignores the value; the visible start is owned by TimelineModel.
            set
            {
            }
        }

        /// <summary>
        /// Provides the VisibleTimespan for the BasicScrollControl.
        /// </summary>
        public double VisibleTimespan
        {
            get
            {
                if(this.TimelineModel == null) return 0;
                return this.TimelineModel.VisibleTimespan;
            }
            set
            {
            }
        }

        #region AUTO SCROLL
        private void OnAutoScrollChanged()
        {
            // Zero does not stop the timer at once. It sets a flag that the next tick consumes, so
            // stopping always happens inside the tick handler.
            if(this.AutoScroll == 0)
            {
                _autoScrollTimerStop = true;
            }
            else
            {
                StartAutoScrollTimer();
            }
        }

        private void StartAutoScrollTimer()
        {
            // A running timer is left alone, so repeated speed changes while dragging do not
            // restart the interval.
            if(_autoScrollTimer.IsEnabled) return;
            _autoScrollTimer.Start();
        }

        private void OnAutoScrollTimerElapsed(object sender, EventArgs e)
        {
            DoAutoScroll();
        }

        private void DoAutoScroll()
        {
            // The flag is cleared before stopping, so a later non-zero AutoScroll can start the
            // timer again.
            if(this._autoScrollTimerStop)
            {
                this._autoScrollTimerStop = false;
                _autoScrollTimer.Stop();
                return;
            }

            if(this.TimelineModel != null)
            {
                var timePos = this.VisibleStartTime;
                this.TimelineModel.VisibleStartTime += this.AutoScroll;

                // If the start time did not move, the model has stopped accepting the scroll.
                // Setting AutoScroll to zero sets the stop flag for the next tick.
                if(timePos == this.VisibleStartTime)
                {
                    AutoScroll = 0;
                    return;
                }
            }
            else
            {
                // Without a model there is nothing to scroll, so scrolling is requested to stop.
                AutoScroll = 0;
            }

            _autoScrollTimer.Start();
        }
        #endregion

        /// <summary>
        /// DependencyProperty for the Sequence Model.
        /// </summary>
        public static readonly DependencyProperty SequenceModelProperty =
            DependencyProperty.Register("SequenceModel", typeof(SequenceModel), typeof(TimelineScrollControl));

        /// <summary>
        /// DependencyProperty for the View Follow Scrubber flag.
        /// </summary>
        public static readonly DependencyProperty ViewFollowScrubberProperty =
            DependencyProperty.Register("ViewFollowScrubber", typeof(bool), typeof(TimelineScrollControl),new UIPropertyMetadata(true));
        
        /// <summary>
        /// DependencyProperty for the Auto Scroll.
        /// </summary>
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.Register("AutoScroll", typeof(double), typeof(TimelineScrollControl), new FrameworkPropertyMetadata(0.0, OnAutoScrollChanged));
    }
}
