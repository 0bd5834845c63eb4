using System;
using System.Linq;
using System.Threading;
using Common;
using Common.Classes;
using Common.Interfaces;

namespace BusinessLogic
{
	/// <summary>
	/// Handle responses from the hub.
	/// </summary>
	public class HubLogic : BusinessLogicBase<IHub>, IComponentScanner
	{
		/// <summary>
		/// Starts as true until the hub reports its setting in a V06 response.
		/// </summary>
		bool _allowInternetAccess = true;
		event EventHandler componentSearchStarted = delegate { };

		event EventHandler componentSearchCompleted = delegate { };

		/// <summary>
		/// Invoked when the server initiates firmware update for this device, and the device has no indication on when it will end.
		/// </summary>
		EventHandler fullUpdateStarting = delegate { };

		/// <summary>
		/// Pairing handlers are called synchronously on the thread that delivers the hub response.
		/// </summary>
		event EventHandler<ComponentPairingEventArgs> _componentPairingCompleted = delegate{};

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="itemStore">Storage for zone hubs.</param>
		/// <param name="remoteHub">Hub(s) to communicate with.</param>
		public HubLogic(
IDataStore<IHub> itemStore,
            IRemoteHub remoteHub)
			: base(itemStore, remoteHub, new string[] { "H00", "H05", "V03", "Y00", "Y01", "Y03", "V06" })
		{
		}

		public bool AllowInternetAccess
		{
			get
			{
				return this._allowInternetAccess;
			}

			set
			{
				// The setter does not update the cached field; the cache changes only when a V06
				// response arrives.
				IEncryption encryption = CommandFactory.Encryption.Create();
				encryption.AllowInternetAccess = value;
				if (value)
				{
					encryption.EncryptionKey = this.RemoteHub.GenerateEncryptionKey();
				}
				else
				{
					// Turning access off sends a key of sixteen zero bytes.
					encryption.EncryptionKey = new byte[16];
				}

				// The hub replies with V06, which HandleEnableInternetAccess processes.
				RemoteHub.Send(new HubCommand("U06", "V06", encryption));
			}
		}

		/// <summary>
		/// This event is raised when hub has started a new search for components.
		/// </summary>
		protected void onComponentSearchStarted()
		{
			EventHandler handler = componentSearchStarted;
			if (handler != null)
				ThreadPool.QueueUserWorkItem(a => handler(this, EventArgs.Empty));
		}

		/// <summary>
		/// This event is raised when hub has started a new search for components.
		/// </summary>
		public event EventHandler ComponentSearchStarted
		{
			add
			{
				componentSearchStarted += value;
			}
			remove
			{
				componentSearchStarted -= value;
			}
		}

		/// <summary>
		/// This event is raised when hub has stopped search for components.
		/// </summary>
		protected void onComponentSearchCompleted()
		{
			EventHandler handler = componentSearchCompleted;
			if (handler != null)
				ThreadPool.QueueUserWorkItem(a => handler(this, EventArgs.Empty));
		}

		/// <summary>
		/// This event is raised whenhub has stopped search for components.
		/// </summary>
		public event EventHandler ComponentSearchCompleted
		{
			add
			{
				componentSearchCompleted += value;
			}
			remove
			{
				componentSearchCompleted -= value;
			}
		}

		/// <summary>
		/// This event is raised when a full update is initiated on this device.
		/// </summary>
		protected virtual void onFullUpdateStarting()
		{
			EventHandler handler = this.fullUpdateStarting;
			if (handler != null)
			{
				// This event is raised synchronously, unlike the search events that go through the
				// thread pool.
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// This event is raised when hub has completed the pairing procedure.
		/// </summary>
		public event EventHandler<ComponentPairingEventArgs> ComponentPairingCompleted
		{
			add
			{
				this._componentPairingCompleted += value;
			}
			remove
			{
				this._componentPairingCompleted -= value;
			}
		}

		public event EventHandler<NewClientEncryptionKeyEventArgs> NewClientEncryptionKey;
		private void onNewClientEncryptionKey(byte[] key)
		{
			EventHandler<NewClientEncryptionKeyEventArgs> handler = this.NewClientEncryptionKey;

			if (handler != null)
			{
				handler(this, new NewClientEncryptionKeyEventArgs(key));
			}
		}

		/// <summary>
		/// Raise ComponentPairingCompleted event.
		/// </summary>
		/// <param name="e">Event args.</param>
		protected virtual void onComponentPairingCompleted(ComponentPairingEventArgs e)
		{
			Console.WriteLine("onComponentPairingCompleted event invoker");
			EventHandler<ComponentPairingEventArgs> handler = this._componentPairingCompleted;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Hub does not support creating a new hub, because it is HUBALREADYEXISTS.
		/// </summary>
		/// <param name="item">ignored parameter.</param>
		public override void Create(IHub item)
		{
			throw new InvalidOperationException("Operation is not supported.");
		}

		/// <summary>
		/// Hub does not support deleting a hub, because it is a permanent entity set for each serialnr.
		/// </summary>
		/// <param name="item">ignored parameter.</param>
		public override void Delete(IHub item)
		{
			throw new InvalidOperationException("Operation is not supported.");
		}

		/// <summary>
		/// Change the hub configuration (name, time) after a response has been received from hub.
		/// </summary>
		/// <param name="item">hub to change.</param>
		public override void Save(IHub item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "Argument cannot be null.");
			ItemStore.Update(item);
			try
			{
				RemoteHub.Send(new HubCommand("U03", "V03", item.Copy()));
			}
			catch (Exception e)
			{
				throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
			}
		}

		/// <summary>
		/// Handle "activity" responses from hub, using canHandle method and raise events appropriately.
		/// Response H00 invokes FullUpdateStarting event.
		/// Response V03 invokes ItemUpdated event.
		/// Response H05 invokes ItemsAdded event.
		/// Response Y00 (vs X00) invokes ComponentSearchStarted event.
		/// Response Y01 (vs X01) invokes ComponentSearchCompleted event.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event args.</param>
		protected override void communicationsManager_HubResponseReceived(object sender, HubResponseReceivedEventArgs e)
		{
			if (e.Handled)
				return;
			if (!canHandle(e.HubResponse.Response))
				return;
			IHub hub = null;
			switch (e.HubResponse.Response)
			{
				case "H00":
				{
					// H00 never sets Handled, so later subscribers still see it.
					onFullUpdateStarting();
					break;
				}

				case "V03":
				{
					hub = e.HubResponse.Item as IHub;
					if (hub == null)
						break;
					ItemStore.Update(hub);
					e.Handled = true;
					break;
				}

				case "H05":
				{
					hub = e.HubResponse.Item as IHub;
					if (hub == null)
						break;
					ItemStore.Add(hub);
					e.Handled = true;
					break;
				}

				case "Y00":
				{
					onComponentSearchStarted();
					e.Handled = true;
					break;
				}

				case "Y01":
				{
					onComponentSearchCompleted();
					e.Handled = true;
					break;
				}

				case "Y03":
				{
					if (!handleComponentPairingCommand(e))
						break;
					e.Handled = true;
					break;
				}

				case "V06":
				{
					// V06 is marked handled even when the item is not an IEncryption; in that case
					// HandleEnableInternetAccess throws first.
					this.HandleEnableInternetAccess(e.HubResponse.Item);

					e.Handled = true;

					break;
				}
			}
		}

		private void HandleEnableInternetAccess(ISellazaSerializable item)
		{
			IEncryption internetAccess = item as IEncryption;

			// Access that is enabled but has an all-zero key makes this client generate a new key
			// and send it to the hub.
			if (internetAccess.AllowInternetAccess && Enumerable.SequenceEqual(internetAccess.EncryptionKey, new byte[16]))
			{
				AllowInternetAccess = true;
			}
			else
			{
				// Otherwise the hub's setting and key are accepted as they are and passed to
				// subscribers.
				this._allowInternetAccess = internetAccess.AllowInternetAccess;
				onNewClientEncryptionKey(internetAccess.EncryptionKey);
			}
		}

		private bool handleComponentPairingCommand(HubResponseReceivedEventArgs e)
		{
			IComponentPairing item = e.HubResponse.Item as IComponentPairing;
			if (item == null)
				return false;
			onComponentPairingCompleted(new ComponentPairingEventArgs(item.PairingSuccessful,item.Snr));
			return true;
		}

		/// <summary>
		/// Send a scan (x00) command to the hub. The hub will respond with an Activity message (y01) and sellaza objects (y02).
		/// </summary>
		public void SearchForComponents()
		{
			RemoteHub.Send(new HubCommand("X00", "Y00"));
		}

		/// <summary>
		/// Send a scan-stop command (x01) to the hub. The hub will respond with a scan complete message (y02).
		/// </summary>
		public void StopComponentSearch()
		{
			RemoteHub.Send(new HubCommand("X01", "Y01"));
		}

		public void PairWithComponent(IComponent item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "Argument cannot be null.");
			// The product name must be one of six kinds; the exception message lists only three of
			// them.
			if (item.ProductName != ComponentProductName.TCU
				&& item.ProductName != ComponentProductName.SW4
				&& item.ProductName != ComponentProductName.MSW
				&& item.ProductName != ComponentProductName.SUT
				&& item.ProductName != ComponentProductName.RDG4
				&& item.ProductName != ComponentProductName.TBS)
				throw new ArgumentException("Cannot pair with this component (only supported for TCU, SW4 and MSW).");
			// Only the serial number is sent; the hub's Y03 answer completes the pairing through
			// handleComponentPairingCommand.
			RemoteHub.Send(new HubCommand("X03", "Y03", new RawCommandStructure(item.Snr)));
		}
	}
}
