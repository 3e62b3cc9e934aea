// Stand-in for the host application's WPF framework (AfWPFTools): the controls the XAML of the
// editor components names, as plain WPF controls.
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class StateButton : Button
    {
        /// <summary>The state shown: 0 off, 1 on.</summary>
        public int State { get; set; }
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
