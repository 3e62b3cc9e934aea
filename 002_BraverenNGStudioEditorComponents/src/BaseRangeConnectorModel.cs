/*
 * Tracks a connection range of type T and a flag saying whether that range is currently connected,
 * raising property-change notifications only when a value actually differs. Derived classes
 * implement RefreshConnectionCore to recompute ConnectionStart and ConnectionEnd and report
 * whether a connection exists. RefreshConnection wraps it so IsConnected first drops to false,
 * then the sender id is stored, then IsConnected takes the new result. IsConnected can only become
 * true while IsConnectionAllowed is set, and toggling that flag triggers a refresh with an empty
 * sender id.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public abstract class BaseRangeConnectorModel<T> : Model, IRangeConnectorModel<T>
	{
		T _connectionStart;
		T _connectionEnd;
		string _connectionSenderId;
		bool _isConnected = false;
		bool _isConnectionAllowed = false;
		
		public T ConnectionStart
		{
			get { return _connectionStart; }
			protected set
			{
				if (!_connectionStart.Equals(value))
				{
					_connectionStart = value;
					OnPropertyChanged("ConnectionStart");
				}
			}
		}

		public T ConnectionEnd
		{
			get { return _connectionEnd; }
			protected set
			{
				if (!_connectionEnd.Equals(value))
				{
					_connectionEnd = value;
					OnPropertyChanged("ConnectionEnd");
				}
			}
		}

		public string ConnectionSenderId
		{
			get { return _connectionSenderId; }
			set
			{
				if (_connectionSenderId != value)
				{
					_connectionSenderId = value;
					OnPropertyChanged("ConnectionSender");
				}
			}
		}

		protected bool IsConnectionAllowed
		{
			get { return _isConnectionAllowed; }
			set
			{
				if(_isConnectionAllowed != value)
				{
					_isConnectionAllowed = value;
					RefreshConnection("");
				}
			}
		}

		public bool IsConnected
		{
			get { return _isConnected; }
			set
			{
				// A request for true is dropped while connections are disallowed; false is always
				// accepted.
				if (value && !IsConnectionAllowed)
					return;

				if (_isConnected != value)
				{
					_isConnected = value;
					OnPropertyChanged("IsConnected");
				}
			}
		}

		protected void RefreshConnection(string connectionSenderId)
		{
			// Forcing false first gives listeners a false-then-true change even when the
			// connection stays on, so they re-read the range.
			IsConnected = false;

			bool isConnected = RefreshConnectionCore();

			ConnectionSenderId = connectionSenderId;
			IsConnected = isConnected;
		}

		/// <summary>
		/// Implementations set the range and return true when connected; that result still passes
		/// the IsConnectionAllowed guard in IsConnected.
		/// </summary>
		protected abstract bool RefreshConnectionCore();

	}
}
