/*
 * Event data for a finished connect attempt, carrying the last exception that attempt hit.
 */
using System;

namespace Communication.Events
{
	public class ConnectFinishedEventArgs : EventArgs
	{
		public Exception LastException { get; private set; }

		public ConnectFinishedEventArgs(Exception lastException)
			: base()
		{
			LastException = lastException;
		}
	}
}
