/*
 * Disconnect event data; LastException has a public setter, so handlers can replace it.
 */
using System;

namespace Communication.Events
{
	public class DisconnectEventArgs : EventArgs
	{
		public Exception LastException { get; set; }

		public DisconnectEventArgs(Exception lastException)
			: base()
		{
			LastException = lastException;
		}
	}
}
