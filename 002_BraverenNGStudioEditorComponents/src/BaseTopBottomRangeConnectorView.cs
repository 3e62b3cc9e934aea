/*
 * Keeps two named connection pins, a top one and a bottom one, for a range connector view.
 * Registering a pin first disconnects any pin already held in that slot. It then registers the new
 * pin with the base class, stores it with its id, and raises a change notification for that slot.
 * Shutdown empties both slots before the base shutdown runs.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    using System.Collections.Generic;
    using System.Windows;
    using Braveren.AppFramework.WPF;
    using API = Braveren.NGStudio.Api;
    using PS = Braveren.PinnacleServices;

    public abstract class BaseTopBottomRangeConnectorView<T> : BaseRangeConnectorView<T>
    {
        #region Fields

        private KeyValuePair<string, API.IViewRangeConnectionPin<T>> _topPin;
        private KeyValuePair<string, API.IViewRangeConnectionPin<T>> _bottomPin;

        #endregion

        public override void Shutdown()
        {
            // A default pair has a null key and a null value, so TopPin and BottomPin return null
            // after shutdown, just as they do before any registration.
            _topPin = new KeyValuePair<string, API.IViewRangeConnectionPin<T>>();
            _bottomPin = new KeyValuePair<string, API.IViewRangeConnectionPin<T>>();

            base.Shutdown();
        }

        public API.IViewRangeConnectionPin<T> TopPin
        {
            get { return _topPin.Value; }
        }

        public API.IViewRangeConnectionPin<T> BottomPin
        {
            get { return _bottomPin.Value; }
        }

        public void RegisterTopPin(string pinId, API.IViewRangeConnectionPin<T> pin)
        {
            // If the same pin is registered again, it is disconnected here and then registered
            // again below.
            if (_topPin.Value != null)
            {
                _topPin.Value.Disconnect();
            }

            RegisterPinInternal(pinId, pin);

            _topPin = new KeyValuePair<string, API.IViewRangeConnectionPin<T>>(pinId, pin);
            OnPropertyChanged("TopPin");
        }

        public void RegisterBottomPin(string pinId, API.IViewRangeConnectionPin<T> pin)
        {
            if (_bottomPin.Value != null)
            {
                _bottomPin.Value.Disconnect();
            }

            RegisterPinInternal(pinId, pin);

            _bottomPin = new KeyValuePair<string, API.IViewRangeConnectionPin<T>>(pinId, pin);
            OnPropertyChanged("BottomPin");
        }
    }
}
