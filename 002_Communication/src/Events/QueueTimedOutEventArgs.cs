/*
 * Empty event data for IHub.QueueTimedOut; the event itself is the signal.
 */
using System;

namespace Communication.Events
{
	public class QueueTimedOutEventArgs : EventArgs
	{
		public QueueTimedOutEventArgs()
			: base()
		{
		}
	}
}
