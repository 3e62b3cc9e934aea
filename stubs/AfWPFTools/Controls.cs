// Stand-in for the host application's WPF framework (AfWPFTools): the controls the XAML of the
// editor components names, as plain WPF controls.
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>A button that stays pressed (Active) after a click until clicked again.</summary>
    public class StateButton : Button
    {
        public enum States { Normal, Active }

        public States State { get; set; }
    }
    public class ScrubSlider : Slider { }
    public class SettingsExpandersList : ItemsControl { }
    public class TimelineRulerControl : Control { }
    public class DragZoomTimeControl : Control
    {
        /// <summary>Zooms the time span in (positive steps) or out (negative steps).</summary>
        public void DoZoom(int steps) { }
    }
}
