// Stand-in for the host application's WPF framework (AfWPFTools): the controls and helpers the
// preview, trim, pan-and-zoom and panorama parts of the movie editor name.
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class UpDownControl : Control { }

    /// <summary>
    /// A 32-bit bitmap over a block of memory: the engine writes frames into RawData and IoBitmap
    /// shows them. The host makes IoBitmap over shared memory; the stand-in keeps the block only.
    /// </summary>
    public class IopBitmap : System.IDisposable
    {
        public IopBitmap(int width, int height, bool option)
        {
            Width = width;
            Height = height;
            RawData = System.Runtime.InteropServices.Marshal.AllocHGlobal(width * height * 4);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public System.IntPtr RawData { get; private set; }
        public System.Windows.Interop.InteropBitmap IoBitmap { get; private set; }

        public void Dispose()
        {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(RawData);
            RawData = System.IntPtr.Zero;
        }
    }

    /// <summary>Handles the start of a drag from a DragManager's element.</summary>
    public delegate void DraggingEventHandler(object sender, DraggingEventArgs e);

    /// <summary>A value property whose value is a block of bytes (a colour area, an HSL curve).</summary>
    public class ValuePropertyBinary : ValuePropertyBase
    {
        public ValuePropertyBinary(string name) : base(name) { }
    }

    /// <summary>The value property of a white-balance picker.</summary>
    public class WhiteBalanceSelectorValueProperty : ValueProperty<WhiteBalanceSelectorValue>
    {
        public WhiteBalanceSelectorValueProperty(string name) : base(name, null) { }

        public WhiteBalanceSelectorValueProperty(int controlId, string name, string hint, WhiteBalanceSelectorValue value) : base(name, value)
        {
            Hint = hint;
        }
    }

    /// <summary>An effect editor asks for a colour area to be picked in the preview.</summary>
    public class EffectColorSelectAreaEventArgs : System.EventArgs
    {
        public string PropertyName { get; set; }
        public ValuePropertyBinary Value { get; set; }
    }

    /// <summary>An effect editor asks for a white-balance point to be picked in the preview.</summary>
    public class EffectColorBasicWhiteBalanceEventArgs : System.EventArgs
    {
        public string PropertyName { get; set; }
        public WhiteBalanceSelectorValueProperty Value { get; set; }
    }

    /// <summary>An effect editor asks for an HSL adjustment in the preview.</summary>
    public class ColorHSLAdjustEventArgs : System.EventArgs
    {
        public string PropertyName { get; set; }
        public ValuePropertyBinary Value { get; set; }
    }
}

namespace Braveren.AppFramework.WPF.EventAggregator
{
    /// <summary>An event of the aggregator, published with its arguments.</summary>
    public class CompositeEvent<TArgs>
    {
        public void Publish(TArgs args) { }
    }

    public interface IEventAggregator
    {
        T GetEvent<T>() where T : new();
    }

    /// <summary>The application's one event aggregator: one event object per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        static readonly EventAggregator _instance = new EventAggregator();
        readonly System.Collections.Generic.Dictionary<System.Type, object> _events = new System.Collections.Generic.Dictionary<System.Type, object>();

        public static IEventAggregator GetInstance() { return _instance; }

        public T GetEvent<T>() where T : new()
        {
            object e;
            if (!_events.TryGetValue(typeof(T), out e))
                _events[typeof(T)] = e = new T();
            return (T)e;
        }
    }
}

// Namespaces that the preview files import and take nothing from.
namespace Braveren.AppFramework.Framework.Settings { public class SettingsPlaceholder { } }
namespace Braveren.AppFramework.Log { public class LogPlaceholder { } }
namespace Braveren.AppFramework.ResourceResolver { public class ResourceResolverPlaceholder { } }
namespace Braveren.AppFramework.Serialization { public class SerializationPlaceholder { } }
namespace Braveren.AppFramework.Serialization.Transfer { public class TransferPlaceholder { } }
namespace Braveren.AppFramework.WpfSampleComponents { public class WpfSampleComponentsPlaceholder { } }
