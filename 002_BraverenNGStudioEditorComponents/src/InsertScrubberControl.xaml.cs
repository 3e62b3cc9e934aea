/*
 * Keeps a scrubber marker placed along a time line by recomputing one margin value whenever the
 * scrubber time, start time, time span, render size or visibility changes. Each handler calls
 * Update. Update converts the scrubber time to an x offset and shifts it left by half the
 * control's width.
 */
using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class InsertScrubberControl : BasicScrollControl
    {
        public InsertScrubberControl()
        {
            InitializeComponent();
            // Content pushed outside the control by the computed margin is cut off rather than
            // drawn over neighbouring elements.
            ClipToBounds = true;
        }

        protected override void OnScrubberTimeChanged()
        {
            Update();
        }

        protected override void OnStartTimeChanged()
        {
            base.OnStartTimeChanged();
            Update();
        }

        protected override void OnTimeSpanChanged()
        {
            base.OnTimeSpanChanged();
            Update();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            Update();
        }

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnIsVisibleChanged(sender, e);
            Update();
        }

        public static readonly DependencyProperty ScrubberMarginProperty = DependencyProperty.Register("ScrubberMargin", typeof(Double), typeof(InsertScrubberControl), new PropertyMetadata(0.0));
        public double ScrubberMargin
        {
            get { return (double)GetValue(ScrubberMarginProperty); }
            // Only Update writes this value.
            private set { SetValue(ScrubberMarginProperty, value); }
        }

        private void Update()
        {
            // Example: if GetXFromTime gives 300 and ActualWidth is 200, the margin is 300 - 100 =
            // 200. It goes negative when the time's x offset is less than half the width.
            ScrubberMargin = GetXFromTime(ScrubberTime) - ActualWidth / 2;
        }

        /// <summary>
        /// Defaults to true until set.
        /// </summary>
        public static readonly DependencyProperty IsGlowingGreenProperty = DependencyProperty.Register("IsGlowingGreen", typeof(bool), typeof(InsertScrubberControl), new UIPropertyMetadata(true));
        public bool IsGlowingGreen
        {
            get { return (bool)GetValue(IsGlowingGreenProperty); }
            set { SetValue(IsGlowingGreenProperty, value); }
        }
    }
}
