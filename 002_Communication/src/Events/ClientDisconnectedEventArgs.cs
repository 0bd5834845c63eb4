using System;



namespace Communication.Events
{
	/// <summary>
	/// ex holds the failure that ended the client connection.
	/// </summary>
	public class ClientDisconnectedEventArgs : EventArgs
	{
		public Exception ex { get; private set; }

		public ClientDisconnectedEventArgs(Exception ex)
			: base()
		{
			this.ex = ex;
		}
	}
}
