using System;

namespace BusinessLogic
{
	/// <summary>
	/// Event args with hub response and associated item.
	/// </summary>
	public class HubResponseReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// If true event handler has finished handling.
		/// </summary>
		public bool Handled { get; set; }

		/// <summary>
		/// Response from hub.
		/// </summary>
		public HubResponse HubResponse { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="hubResponse">Response from hub.</param>
		public HubResponseReceivedEventArgs(HubResponse hubResponse)
		{
			// Handled starts as false, and the first handler that sets it makes later subscribers
			// skip the response.
			HubResponse = hubResponse;
		}
	}
}
