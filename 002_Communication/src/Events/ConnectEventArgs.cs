/*
 * Event data holding a hub connection in a private field; it has no getter, so nothing outside the
 * class can read it.
 */
using System;

namespace Communication.Events
{
	public class ConnectEventArgs : EventArgs
	{
		private IHubConnection _connection;

		private IHubConnection Connection { set { _connection = value; } }

		public ConnectEventArgs(IHubConnection connection)
			: base()
		{
			Connection = connection;
		}

	}
}
