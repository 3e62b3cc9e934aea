// Stand-in for the host application's WPF framework (AfWPFTools): the controls the XAML of the
// editor components names, as plain WPF controls.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A button that shows a state: Active while what it stands for is the current one, Normal
    /// otherwise. A click toggles it before Click is raised; an owner may set State afterwards.
    /// </summary>
    public class StateButton : Button
    {
        public enum States { Normal, Active }

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(States), typeof(StateButton), new PropertyMetadata(States.Normal));

        public States State { get { return (States)GetValue(StateProperty); } set { SetValue(StateProperty, value); } }

        /// <summary>Toggles Normal/Active, then raises Click.</summary>
        protected override void OnClick()
        {
            // A bound State follows its source, which the Click handler sets; the current value
            // leaves a style's triggers in force.
            if (!System.Windows.Data.BindingOperations.IsDataBound(this, StateProperty))
                SetCurrentValue(StateProperty, State == States.Active ? States.Normal : States.Active);
            base.OnClick();
        }
    }
    public class ScrubSlider : Slider { }
    /// <summary>
    /// Shows the groups of a value-property bag (its items) through the inspector containers
    /// RegisterContainers names.
    /// </summary>
    public class SettingsExpandersList : ItemsControl
    {
        public static readonly DependencyProperty RegisterContainersProperty = DependencyProperty.Register("RegisterContainers", typeof(InspectorRegisterContainerList), typeof(SettingsExpandersList), new PropertyMetadata(null));

        public InspectorRegisterContainerList RegisterContainers { get { return (InspectorRegisterContainerList)GetValue(RegisterContainersProperty); } set { SetValue(RegisterContainersProperty, value); } }
    }
    /// <summary>A time ruler over the visible span VisibleStartTime..VisibleStartTime + VisibleTimespan.</summary>
    public class TimelineRulerControl : Control
    {
        public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimelineRulerControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimelineRulerControl), new PropertyMetadata(0.0));

        public double VisibleStartTime { get { return (double)GetValue(VisibleStartTimeProperty); } set { SetValue(VisibleStartTimeProperty, value); } }
        public double VisibleTimespan { get { return (double)GetValue(VisibleTimespanProperty); } set { SetValue(VisibleTimespanProperty, value); } }
    }
    /// <summary>
    /// Zooms the visible time span (VisibleStartTime, VisibleTimespan, bound two-way) within the
    /// range RangeStart..RangeEnd.
    /// </summary>
    public class DragZoomTimeControl : Control
    {
        public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(DragZoomTimeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(DragZoomTimeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register("RangeStart", typeof(double), typeof(DragZoomTimeControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty RangeEndProperty = DependencyProperty.Register("RangeEnd", typeof(double), typeof(DragZoomTimeControl), new PropertyMetadata(0.0));

        public double VisibleStartTime { get { return (double)GetValue(VisibleStartTimeProperty); } set { SetValue(VisibleStartTimeProperty, value); } }
        public double VisibleTimespan { get { return (double)GetValue(VisibleTimespanProperty); } set { SetValue(VisibleTimespanProperty, value); } }
        public double RangeStart { get { return (double)GetValue(RangeStartProperty); } set { SetValue(RangeStartProperty, value); } }
        public double RangeEnd { get { return (double)GetValue(RangeEndProperty); } set { SetValue(RangeEndProperty, value); } }

        /// <summary>
        /// Zooms the time span in (positive steps) or out (negative steps): each step halves or
        /// doubles it around its centre, kept within the range.
        /// </summary>
        public void DoZoom(int steps)
        {
            double range = RangeEnd - RangeStart;
            if (range <= 0 || VisibleTimespan <= 0)
                return;
            double centre = VisibleStartTime + VisibleTimespan / 2;
            double span = Math.Min(range, VisibleTimespan * Math.Pow(2, -steps));
            VisibleTimespan = span;
            VisibleStartTime = Math.Max(RangeStart, Math.Min(RangeEnd - span, centre - span / 2));
        }
    }
}
