using System;



namespace Communication.Events
{
	/// <summary>
	/// Exception holds the failure that ended the client connection.
	/// </summary>
	public class ClientDisconnectedEventArgs : EventArgs
	{
		public Exception Exception { get; private set; }

		public ClientDisconnectedEventArgs(Exception ex)
			: base()
		{
			this.Exception = ex;
		}
	}
}
