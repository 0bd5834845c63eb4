using Common;

namespace BusinessLogic
{
	/// <summary>
	/// A hub response and object associated with the response.
	/// </summary>
	public class HubResponse
	{
		/// <summary>
		/// Return a hub response string.
		/// </summary>
		public string Response { get; private set; }

		/// <summary>
		/// Return an object associated with the response. Can be null.
		/// </summary>
		public ISellazaSerializable Item { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="response">Response string of a reply that carries no object.</param>
		public HubResponse(string response) : this(response, null)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="response">Response string.</param>
		/// <param name="item">Object responded.</param>
		public HubResponse(string response, ISellazaSerializable item)
		{
			// The response code is fixed once built, while the item can be replaced later.
			Response = response;
			Item = item;
		}
	}
}
