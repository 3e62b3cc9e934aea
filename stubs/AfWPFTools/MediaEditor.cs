// Stand-in for the host application's WPF framework (AfWPFTools): the controls that the timeline
// media editor, its tabs and the morphing-transition and match-colour editors name, with only the
// members they call.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>The accordion of settings groups.</summary>
    public class SettingsAccordion : ItemsControl { }

    public class SmartStackPanel : StackPanel { }

    public class ScrubberControl : Control
    {
        public bool IsDragging { get; set; }
    }

    public class TimeRangeControl : Control { }

    /// <summary>The sender and event arguments of an event that runs a command.</summary>
    public class EventCommandParameter<TSender, TEventArgs> where TEventArgs : EventArgs
    {
        public TEventArgs EventArgs { get; set; }

        /// <summary>The parameter as one of this kind; null when it is not.</summary>
        public static EventCommandParameter<TSender, TEventArgs> Cast(object parameter)
        {
            return parameter as EventCommandParameter<TSender, TEventArgs>;
        }
    }
}
