using System;
using Common;

namespace BusinessLogic
{
	/// <summary>
	/// Command that the hub can understand.
	/// </summary>
	[Serializable]
	public class HubCommand
	{
		/// <summary>
		/// The local time of creation is used only to decide the message's age for the send queue.
		/// </summary>
		DateTime createdTimestamp;

		/// <summary>
		/// Operation to hub.
		/// </summary>
		public string Operation { get; private set; }

		/// <summary>
		/// Response from hub.
		/// </summary>
		public string Response { get; private set; }

		/// <summary>
		/// Item sent to/received from hub.
		/// </summary>
		public ISellazaSerializable Item { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="operation">Hub operation code.</param>
		/// <param name="response">Hub response code indicating how hub is going to respond.</param>
		/// <param name="item">Item that is sent to hub.</param>
		public HubCommand(string operation, string response, ISellazaSerializable item = null)
		{
			Operation = operation;
			Response = response;
			Item = item;
			this.createdTimestamp = DateTime.Now;
		}

		/// <summary>
		/// Compare a command against this instance.
		/// </summary>
		/// <param name="obj">HubCommand to compare.</param>
		/// <returns>Whether the commands are identical.</returns>
		public override bool Equals(object obj)
		{
			var other = obj as HubCommand;
			if (other == null)
			{
				return false;
			}

			// The timestamp is left out, so two identical commands created at different times
			// compare equal.
			return Operation == other.Operation
			&& Response == other.Response
			&& object.Equals(Item, other.Item);
		}

		/// <summary>
		/// Return a hash code value for this object.
		/// </summary>
		/// <returns>Possible hash code for this object.</returns>
		public override int GetHashCode()
		{
			// Operation and Response must be non-null, or hashing throws.
			return Operation.GetHashCode() ^ Response.GetHashCode() ^ (Item != null ? Item.GetHashCode() : 0);
		}

		/// <summary>
		/// HubCommand in string format, for debugging.
		/// </summary>
		/// <returns>String representation of this object.</returns>
		public override string ToString()
		{
			return string.Format("{0}: Operation={1}, Response={2}, Item={3}",
			base.ToString(),
			this.Operation,
			this.Response,
			this.Item != null ? this.Item.ToString() : "<null>");
		}

		/// <summary>
		/// Command operation about a room override.
		/// </summary>
		/// <returns>True if true.</returns>
		public bool IsOperationAboutOverride()
		{
			return this.Operation.Equals("A03");
		}

		/// <summary>
		/// Command operation about a hub override.
		/// </summary>
		/// <returns>True if true.</returns>
		public bool IsOperationAboutHubOverride()
		{
			// A null Item or a non-IOverride Item on an A03 command throws NullReferenceException
			// here.
			return this.Operation.Equals("A03") && (this.Item as IOverride).Target == OverrideTarget.Hub;
		}

		/// <summary>
		/// Command operation about a zone override.
		/// </summary>
		/// <returns>True if true.</returns>
		public bool IsOperationAboutZoneOverride()
		{
			return this.Operation.Equals("A03") && (this.Item as IOverride).Target == OverrideTarget.Zone;
		}

		/// <summary>
		/// Command is a "ping".
		/// </summary>
		/// <returns>True if true.</returns>
		public bool IsOperationAProtocolMessage()
		{
			return this.Operation.Equals("G00") || this.Operation.Equals("KEEPALIVE");
		}

		/// <summary>
		/// Command is a "stop (all) timers".
		/// </summary>
		/// <returns>True if true.</returns>
		public bool IsOperationABlockingMessage()
		{
			return this.Operation.Equals("X03");
		}

		/// <summary>
		/// Whether the message is too old to be sent by the SendQ.
		/// </summary>
		/// <param name="ageLimitMinutes">Messages age limit.</param>
		/// <returns>True if the message is too old.</returns>
		public bool IsMessageTooOld(int ageLimitMinutes)
		{
			bool tooOld = false;
			// The message is too old once creation time plus the limit has passed; for example,
			// created at 10:00 with a limit of 5 it is too old after 10:05.
			if (this.createdTimestamp.AddMinutes(ageLimitMinutes) < DateTime.Now)
			{
				tooOld = true;
				Console.WriteLine(@"Deleting too old message created at {0}: {1}, {2}.", this.createdTimestamp, this.Operation, this.Response);
			}
			return tooOld;
		}
	}
}
