// Stand-in for the host application's WPF framework (AfWPFTools): the controls that the timeline
// media editor, its tabs and the morphing-transition and match-colour editors name, with only the
// members they call.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>The accordion of settings groups; drags and drops its items.</summary>
    public class SettingsAccordion : System.Windows.Controls.Primitives.Selector
    {
        public DataTemplate ContentTemplate { get; set; }
        public event EventHandler<DraggingEventArgs> BeginDrag;
        public event EventHandler<DropEventArgs> CanDrop;
        public event EventHandler<DropEventArgs> Dropped;
    }

    public class SmartStackPanel : StackPanel { }

    public class ScrubberControl : Control
    {
        public bool IsDragging { get; set; }
    }

    public class TimeRangeControl : Control { }
}
