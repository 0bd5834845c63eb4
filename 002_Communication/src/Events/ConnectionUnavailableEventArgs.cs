/*
 * Event data with no fields; raising the event is the whole signal.
 */
using System;


namespace Communication.Events
{
	public class ConnectionUnavailableEventArgs : EventArgs
	{
		public ConnectionUnavailableEventArgs()
			: base()
		{
		}
	}
}
