using System;
using System.Linq;
using Common;

namespace BusinessLogic
{
	/// <summary>
	/// Handle component responses from hub.
	/// </summary>
	public class ComponentLogic : BusinessLogicBase<IComponent>
	{
		private readonly IDataStore<IComponent> m_discoveryDataStore;
		/// <summary>
		/// All hub responses are handled under this lock, so store changes from concurrent
		/// responses do not interleave.
		/// </summary>
		volatile object _lock = new object();

		/// <summary>
		/// List of components found during a search.
		/// </summary>
		public IDataStore<IComponent> DiscoveryDataStore
		{
			get { return m_discoveryDataStore; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="itemStore">Storage for zone components.</param>
		/// <param name="remoteHub">Hub to communicate with.</param>
		/// <param name="componentScanner">Interface. We need to subscribe to events from components searcher.</param>
		public ComponentLogic(
IDataStore<IComponent> itemStore,
        IRemoteHub remoteHub,
        IComponentScanner componentScanner)
			: base(itemStore, remoteHub, new string[] { "B01", "V01", "S01", "H02", "Y02", "Y04" })
		{
			// Subscribing to the scanner lets the discovery list be reset whenever a new search
			// starts.
			componentScanner.ComponentSearchCompleted += HubLogic_ComponentSearchCompleted;
			componentScanner.ComponentSearchStarted += HubLogic_ComponentSearchStarted;
			m_discoveryDataStore = new DataStore<IComponent>(@"DiscoveryDataStore");
		}

		/// <summary>
		/// Create a component entry, and notify the hub that this has been done.
		/// </summary>
		/// <param name="item">Zone component to create.</param>
		public override void Create(IComponent item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "Argument cannot be null.");
			// The local store is changed before the send, so if the send fails the item stays in
			// the store even though an exception is thrown.
			ItemStore.Add(item);
			try
			{
				// A copy is sent, so later local edits do not change the queued command.
				RemoteHub.Send(new HubCommand("A01", "B01", item.Copy()));
			}
			catch (Exception e)
			{
				throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
			}
		}

		/// <summary>
		/// Remove a component entry, and notify the hub that this has been done.
		/// </summary>
		/// <param name="item">Component to delete.</param>
		public override void Delete(IComponent item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "Argument cannot be null.");
			ItemStore.Remove(item);
			try
			{
				RemoteHub.Send(new HubCommand("R01", "S01", item.Copy()));
			}
			catch (Exception e)
			{
				throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
			}
		}

		/// <summary>
		/// Save a component entry, and notify the hub that this has been done.
		/// </summary>
		/// <param name="item">Component entry to update.</param>
		public override void Save(IComponent item)
		{
			if (item == null)
				throw new ArgumentNullException("item", "Argument cannot be null.");
			ItemStore.Update(item);
			try
			{
				RemoteHub.Send(new HubCommand("U01", "V01", item.Copy()));
			}
			catch (Exception e)
			{
				throw new SellazaUnexpectedException("Unexpected exception caught. See InnerException for details.", e);
			}
		}

		/// <summary>
		/// Append, update or remove (via hub response) a zone component to the datastore. Raise events as needed.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Hub response and object received.</param>
		protected override void communicationsManager_HubResponseReceived(object sender, HubResponseReceivedEventArgs e)
		{
			if (e.Handled)
				return;
			// Responses with other prefixes return silently, which leaves them for other logic
			// classes.
			if (!canHandle(e.HubResponse.Response))
				return;
			lock (_lock)
			{
				// Every case except Y04 ignores a response whose item is not an IComponent; Y04
				// passes it on and DataStore.Add throws on null.
				var component = e.HubResponse.Item as IComponent;
				switch (e.HubResponse.Response)
				{
					case "B01":
						{
							if (component == null)
								break;
							ItemStore.Add(component);
							e.Handled = true;
						}
						break;

					case "V01":
						{
							if (component == null)
								break;
							ItemStore.Update(component);
							e.Handled = true;
						}
						break;

					case "S01":
						{
							if (component == null)
								break;
							ItemStore.Remove(component);
							e.Handled = true;
						}
						break;
					case "H02":
						{
							if (component == null)
								break;
							// The previously known temperature is carried over onto the incoming
							// component before it replaces the entry.
							IComponent original = ItemStore.Items.FirstOrDefault(x => x.Snr == component.Snr);
							if (original != null)
							{
								component.Temperature = original.Temperature;
							}
							ItemStore.Populate(component);
							e.Handled = true;
						}
						break;

					case "Y02":
						{
							if (component == null)
								break;

							// Y02 only refreshes the temperature of a known component, matched by
							// serial number; an unknown serial number is added as a new entry.
							IComponent oldComponent = ItemStore.Items.FirstOrDefault(x => x.Snr == component.Snr);
							if (oldComponent != null)
							{
								oldComponent.Temperature = component.Temperature;
								ItemStore.Update(oldComponent);
							}
							else
							{
								ItemStore.Add(component);
							}
							e.Handled = true;
						}
						break;

					case "Y04":
						{
							m_discoveryDataStore.Add(component);
							e.Handled = true;
						}
						break;
				}
			}
		}

		private void HubLogic_ComponentSearchStarted(object sender, EventArgs e)
		{
			// Components from the last search are dropped when a new search starts.
			m_discoveryDataStore.Clear();
		}

		private void HubLogic_ComponentSearchCompleted(object sender, EventArgs e)
		{
		}
	}
}
