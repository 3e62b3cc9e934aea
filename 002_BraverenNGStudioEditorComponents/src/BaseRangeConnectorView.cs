/*
 * Keeps a set of pins keyed by id and pushes the model's connection range, plus one synchronised
 * value and screen point, to every registered pin. Model property changes for ConnectionStart,
 * ConnectionEnd and IsConnected drive RefreshConnection or Disconnect. RefreshConnection picks the
 * pin named by ConnectionSenderId, or else one left pending from an earlier refresh. It then
 * either syncs at once or hands that pin a callback to sync later. _pendingSyncPin holds the pin
 * until SyncPins runs.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Infrastructure;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public abstract class BaseRangeConnectorView<T> : View
	{
		protected BaseRangeConnectorView()
		{
		    _registeredPins = new Dictionary<string, IViewRangeConnectionPin<T>>();
		}

		/// <summary>
		/// Pins are disconnected before the dictionary is cleared so each one still receives
		/// Disconnect; the pending pin is dropped so no deferred sync can reuse it.
		/// </summary>
		public override void Shutdown()
		{
			Disconnect();
			_registeredPins.Clear();
			_pendingSyncPin = null;
			base.Shutdown();
		}
		
		/// <summary>
		/// Null when Model does not implement IRangeConnectorModel&lt;T&gt;; the members below
		/// dereference it without checking.
		/// </summary>
		protected IRangeConnectorModel<T> ConnectorModel { get { return Model as IRangeConnectorModel<T>; } }

		/// <summary>
		/// An id already present has its pin replaced rather than throwing as Dictionary.Add would.
		/// </summary>
		protected void RegisterPinInternal(string pinId, IViewRangeConnectionPin<T> pin)
		{
		    if (_registeredPins.ContainsKey(pinId))
		    {
		        _registeredPins[pinId] = pin;
                return;
            }

            _registeredPins.Add(pinId, pin);
		}

		/// <summary>
		/// Returns null for an unknown id, which RefreshConnection uses to fall back to the pending
		/// pin.
		/// </summary>
		protected IViewRangeConnectionPin<T> FindPin(string pinId)
		{
		    if (_registeredPins.ContainsKey(pinId))
                return _registeredPins[pinId];

            return null;
		}

        protected void SetConnectionRange(T connectionStart, T connectionEnd)
        {
            foreach (var kv in _registeredPins)
                kv.Value.SetConnectionRange(connectionStart, connectionEnd);
        }

        protected void SyncValue(T value, System.Windows.Point point)
        {
            foreach (var kv in _registeredPins)
                kv.Value.SyncValue(value, point);
        }

        protected void Disconnect()
        {
            foreach (var kv in _registeredPins)
                kv.Value.Disconnect();
        }

        /// <summary>
        /// Translates ConnectionStart through the managing pin; if the pin reports the range as the
        /// same, ConnectionEnd is translated instead, and that value and point go to every
        /// registered pin.
        /// </summary>
        private void SyncPins(IViewRangeConnectionPin<T> managingPin)
        {
            bool isRangeSame;
            var value = ConnectorModel.ConnectionStart;
            var syncPoint = managingPin.TranslateValue(value, out isRangeSame);
            if(isRangeSame)
            {
                value = ConnectorModel.ConnectionEnd;
                syncPoint = managingPin.TranslateValue(value, out isRangeSame);
            }

            SyncValue(value, syncPoint);
            _pendingSyncPin = null;
        }

        protected void RefreshConnection()
        {
            if (ConnectorModel.IsConnected)
            {
                SetConnectionRange(ConnectorModel.ConnectionStart, ConnectorModel.ConnectionEnd);
                var pin = FindPin(ConnectorModel.ConnectionSenderId);
                if (pin == null && _pendingSyncPin != null)
                    pin = _pendingSyncPin;

                if (pin != null)
                {
                    _pendingSyncPin = pin;
                    // CheckSyncReady receives this callback so the pin can run the sync later;
                    // until then _pendingSyncPin stays set, so a later refresh with an unknown
                    // sender id can reuse it.
                    Action syncCallback = () => SyncPins(pin);
                    if (pin.CheckSyncReady(syncCallback))
                        SyncPins(pin);
                }
            }
        }

        #region ViewModelBinding
        public override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "ConnectionStart":
                case "ConnectionEnd":
                    RefreshConnection();
                    break;
                case "IsConnected":
                    // Losing the connection only disconnects the pins; the registered set and any
                    // pending pin are kept.
                    if (ConnectorModel.IsConnected)
                        RefreshConnection();
                    else
                        Disconnect();
                    break;
                default:
                    break;
            }
        }
		#endregion

        private readonly Dictionary<string, IViewRangeConnectionPin<T>> _registeredPins;
        private IViewRangeConnectionPin<T> _pendingSyncPin;        
	}
}
