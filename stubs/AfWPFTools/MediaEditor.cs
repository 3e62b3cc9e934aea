// Stand-in for the host application's WPF framework (AfWPFTools): the controls that the timeline
// media editor, its tabs and the morphing-transition and match-colour editors name, with only the
// members they call.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>The accordion of settings groups; SelectedIndex is the open group.</summary>
    public class SettingsAccordion : System.Windows.Controls.Primitives.Selector
    {
        /// <summary>The template of the open item's content.</summary>
        public DataTemplate ContentTemplate { get; set; }

        public event DraggingEventHandler BeginDrag;
        public event EventHandler<DropEventArgs> CanDrop;
        public event EventHandler<DropEventArgs> Dropped;
    }

    public class SmartStackPanel : StackPanel { }

    /// <summary>A slider of a value range; IsValueChanging is true while its thumb is dragged.</summary>
    public class SliderRangeBase : System.Windows.Controls.Primitives.RangeBase
    {
        public bool IsValueChanging { get; set; }
    }

    /// <summary>The list of look-up-table profiles of the colour panel.</summary>
    public class InspectorItemLUTProfile : Control
    {
        readonly System.Collections.Generic.List<string> _items = new System.Collections.Generic.List<string>();

        public System.Collections.Generic.IList<string> Items { get { return _items; } }

        public void AddItem(string path)
        {
            _items.Add(path);
        }
    }

    public class ScrubberControl : Control
    {
        public bool IsDragging { get; set; }
    }

    public class TimeRangeControl : Control { }

    public delegate void EffectColorSelectAreaEventHandler(object sender, EffectColorSelectAreaEventArgs e);
    public delegate void EffectColorBasicWhiteBalanceEventHandler(object sender, EffectColorBasicWhiteBalanceEventArgs e);
    public delegate void ColorHSLAdjustEventHandler(object sender, ColorHSLAdjustEventArgs e);
    public delegate void EffectSelectiveColorEventHandler(object sender, EffectSelectiveColorEventArgs e);

    /// <summary>An effect editor asks for a colour to be added to or deleted from a selective-colour property.</summary>
    public class EffectSelectiveColorEventArgs : EventArgs
    {
        public ValuePropertyBase ValueProperty { get; set; }
        public string PropertyName { get; set; }
    }

    /// <summary>The sender and event arguments of an event that runs a command.</summary>
    public class EventCommandParameter<TSender, TEventArgs> where TEventArgs : EventArgs
    {
        public TEventArgs EventArgs { get; set; }

        /// <summary>
        /// The parameter as one of this kind; null when it is not. The parameter an EventCommand
        /// runs its command with is of this kind when its event's arguments are.
        /// </summary>
        public static EventCommandParameter<TSender, TEventArgs> Cast(object parameter)
        {
            var raised = parameter as EventCommandParameter<object, RoutedEventArgs>;
            if (raised != null && raised.EventArgs is TEventArgs)
                return new EventCommandParameter<TSender, TEventArgs> { EventArgs = (TEventArgs)(object)raised.EventArgs };
            return parameter as EventCommandParameter<TSender, TEventArgs>;
        }
    }
}

namespace Braveren.AppFramework.WPF
{
    /// <summary>The two chroma values a white balance is set by.</summary>
    public class WhiteBalanceValue_CBCR
    {
        public WhiteBalanceValue_CBCR(double cb, double cr)
        {
            CB = cb;
            CR = cr;
        }

        public double CB { get; private set; }
        public double CR { get; private set; }
    }

    /// <summary>A white balance: its chroma values and the rotation of its wheel.</summary>
    public class WhiteBalanceValue
    {
        public WhiteBalanceValue(double cb, double cr, double rotation)
        {
            CBCR = new WhiteBalanceValue_CBCR(cb, cr);
            Rotation = rotation;
        }

        public WhiteBalanceValue_CBCR CBCR { get; set; }
        public double Rotation { get; set; }
        public double CB { get { return CBCR.CB; } }
        public double CR { get { return CBCR.CR; } }
    }

    /// <summary>The two chroma values a white-balance picker picked.</summary>
    public class WhiteBalanceSelectorValue_CBCR
    {
        public WhiteBalanceSelectorValue_CBCR(int cb, int cr)
        {
            CB = cb;
            CR = cr;
        }

        public int CB { get; private set; }
        public int CR { get; private set; }
    }

    public class WhiteBalanceSelectorValue
    {
        public WhiteBalanceSelectorValue(int cb, int cr)
        {
            CBCR = new WhiteBalanceSelectorValue_CBCR(cb, cr);
        }

        public WhiteBalanceSelectorValue_CBCR CBCR { get; set; }
        public int CB { get { return CBCR.CB; } }
        public int CR { get { return CBCR.CR; } }
    }

    /// <summary>The value property of a white-balance control.</summary>
    public class WhiteBalanceValueProperty : ValueProperty<WhiteBalanceValue>
    {
        public WhiteBalanceValueProperty(int controlId, string name, string hint, WhiteBalanceValue value) : base(name, value)
        {
            Hint = hint;
        }
    }

    /// <summary>One band of an equalizer: its frequency, quality and gain properties shown as one control.</summary>
    public class EqBandValueProperty : ValuePropertyBase
    {
        public EqBandValueProperty(int controlId, string name, ValuePropertyBase freq, ValuePropertyBase q, ValuePropertyBase gain) : base(name)
        {
            ValueFreq = freq;
            ValueQ = q;
            ValueGain = gain;
        }

        public ValuePropertyBase ValueFreq { get; private set; }
        public ValuePropertyBase ValueQ { get; private set; }
        public ValuePropertyBase ValueGain { get; private set; }
    }
}

namespace Braveren.AppFramework
{
    /// <summary>A group of extended (keyframable) parameters, shown as one bag that keeps its own expanded state.</summary>
    public class ExtendedParameterValuePropertyBase : ValuePropertyBag
    {
        public ExtendedParameterValuePropertyBase(string name) : base(name) { }
    }
}
