using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Common;
using Common.Exceptions;

namespace BusinessLogic
{
/// <summary>
	/// Something more than just pure set and get.
	/// </summary>
	public class BusinessLogicUtils
	{
		private HubLogic hubLogic;
		private ZoneLogic zoneLogic;
		private ComponentLogic componentLogic;
		private OverrideLogic overrideLogic;
		private WeekProfileLogic weekProfileLogic;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="hubLogic">Hub logic class object.</param>
		/// <param name="zoneLogic">Zone logic class object.</param>
		/// <param name="componentLogic">Component logic class object.</param>
		/// <param name="overrideLogic">Override logic class object.</param>
		/// <param name="weekProfileLogic">WeekProfile logic class object.</param>
		public BusinessLogicUtils(
		HubLogic hubLogic,
		ZoneLogic zoneLogic,
		ComponentLogic componentLogic,
		OverrideLogic overrideLogic,
		WeekProfileLogic weekProfileLogic)
		{
			this.hubLogic = hubLogic;
			this.zoneLogic = zoneLogic;
			this.componentLogic = componentLogic;
			this.overrideLogic = overrideLogic;
			this.weekProfileLogic = weekProfileLogic;
		}

		/// <summary>
		/// Pair a roomsensor (or thermostats) with a zone.
		/// </summary>
		public async Task<bool> PairWithComponentAsync(IComponent component)
		{
			// The pairing result arrives as an event, so it is bridged to a task that the handler
			// completes.
			var tcs = new TaskCompletionSource<bool>();
			EventHandler<ComponentPairingEventArgs> handler = (o, a) =>
			{
				Console.WriteLine("ComponentPairingCompleted event handler");
				// Pairing results for other serial numbers are ignored, so several pairings can
				// wait at the same time.
				if (a.SerialNumber != component.Snr)
				{
					return;
				}
				// TrySetResult tolerates a duplicate or late event after the task has already
				// finished.
				tcs.TrySetResult(a.Success);
			};

			try
			{
				// The handler is subscribed before the command is sent, so a fast reply cannot be
				// missed.
				this.hubLogic.ComponentPairingCompleted += handler;
				this.hubLogic.PairWithComponent(component);
				// 40000 ms is 40 seconds; the timeout surfaces through WithTimeout instead of
				// returning false.
				return await tcs.Task.WithTimeout(40000).ConfigureAwait(false); // 40 second timeout
			}
			finally
			{
				// The handler is always detached, whether the call succeeds, fails or times out.
				this.hubLogic.ComponentPairingCompleted -= handler;
			}
		}

		/// <summary>
		/// Map an exception to an error code.
		/// </summary>
		/// <param name="e">Exception object to analyze.</param>
		/// <returns>0 if no exception, otherwise an error code corresponding to the mapped exception (1000 if unmapped).</returns>
		public static int GetErrorCodeFromException(Exception e)
		{
			// A null exception is valid input and means no error occurred.
			Console.WriteLine("Analyzing exception type. Details: {0}",
				(null != e) ? e.ToString() : "No exception was raised.");
			// Zero is returned only when e is null.
			int err_code = 0;

			if (null != e)
			{
				// Types are compared exactly, so subclasses fall through to 1000; for example,
				// ArgumentNullException maps to 1 and not to ArgumentException's 2.
				if (e.GetType().Equals(typeof(ArgumentNullException)))
					err_code = 1;
				else if (e.GetType().Equals(typeof(ArgumentException)))
					err_code = 2;
				else if (e.GetType().Equals(typeof(HubNotFoundException)))
					err_code = 3;
				else if (e.GetType().Equals(typeof(ArgumentOutOfRangeException)))
					err_code = 4;
				else if (e.GetType().Equals(typeof(SocketException)))
					err_code = 5;
				else if (e.GetType().Equals(typeof(DnsLookupFailedException)))
					err_code = 6;
				else if (e.GetType().Equals(typeof(TimeoutException)))
					err_code = 7;
				else if (e.GetType().Equals(typeof(ObjectDisposedException)))
					err_code = 8;
				else if (e.GetType().Equals(typeof(NotSupportedException)))
					err_code = 9;
				else if (e.GetType().Equals(typeof(InvalidOperationException)))
					err_code = 10;
				else if (e.GetType().Equals(typeof(ProxyConnectException)))
					err_code = 11;
				else if (e.GetType().Equals(typeof(InternetHandshakeAnswerException)))
					err_code = 12;
				else if (e.GetType().Equals(typeof(DnsTimeoutException)))
					err_code = 13;
				else if (e.GetType().Equals(typeof(HandshakeSerialNumberMismatchException)))
					err_code = 14;
				else if (e.GetType().Equals(typeof(HandshakeRejectionException)))
					err_code = 15;
				else if (e.GetType().Equals(typeof(HandshakeGarbageReplyException)))
					err_code = 16;
				else if (e.GetType().Equals(typeof(SendMessageTimeoutException)))
					err_code = 17;
				else if (e.GetType().Equals(typeof(ProxyConnectTimeoutException)))
					err_code = 18;
				else if (e.GetType().Equals(typeof(ProxyConnectPollTimeoutException)))
					err_code = 19;
				else if (e.GetType().Equals(typeof(SellazaCommunicationChannelException)))
					err_code = 100;
				else
					err_code = 1000;
			}

			// The codes are part of the caller contract, so existing numbers must not be
			// renumbered.
			return err_code;
		}
	}
}
