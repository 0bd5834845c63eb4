using System;
using System.Collections.Generic;
using System.Threading;
using Common;
using Common.Classes;

namespace BusinessLogic
{
	/// <summary>
	/// Storage class for hub appliance objects.
	/// </summary>
	/// <typeparam name="T">ISellazaObject subclass.</typeparam>
	public class DataStore<T> : IDataStore<T> where T : ISellazaObject
	{
		/// <summary>
		/// Each event starts as an empty delegate, so the null checks in the raise methods are
		/// never true.
		/// </summary>
		EventHandler<DataStoreEventArgs<T>> itemUpdated = delegate { };

		EventHandler<DataStoreEventArgs<T>> itemsAdded = delegate { };

		EventHandler<DataStoreEventArgs<T>> itemsRemoved = delegate { };

		EventHandler<DataStoreEventArgs<T>> itemsPopulated = delegate { };

		/// <summary>
		/// Assign an arbitrary identifier to an instance to make debugging easier.
		/// </summary>
		private string m_identifier;

		/// <summary>
		/// The property is write-only, and the value is stored but never read in this class.
		/// </summary>
		private string Identifier
		{
			set { this.m_identifier = value; }
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DataStore() : this(string.Empty)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="identifier">Identifier for this instance. Maybe useful for future debugging.</param>
		public DataStore(string identifier)
		{
			Identifier = identifier;
		}

		/// <summary>
		/// Actual storage.
		/// </summary>
		private readonly ThreadsafeList<T> m_items = new ThreadsafeList<T>();

		/// <summary>
		/// All items of type T.
		/// </summary>
		public List<T> Items
		{
			get
			{
				// Null entries are filtered out of the result.
				return m_items.Where(x => x != null);
			}
		}

		/// <summary>
		/// Add an item to storage.
		/// </summary>
		/// <param name="item">Item (hub appliance) to add.</param>
		public void Add(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item", @"Parameter cannot be null or empty");

			Console.WriteLine(@"DataStore ({0}) adding item ({1})", typeof(T), item);
			// Adding does not check for duplicates.
			m_items.Add(item);

			// Every change event carries exactly one item.
			var eventArgs = new DataStoreEventArgs<T> { Items = new[] { item }, Action = DataStoreEventArgsType.Add };
			onItemsAdded(eventArgs);
		}

		/// <summary>
		/// Return found objects matching filter condition.
		/// </summary>
		/// <param name="filter">Comparison/filter function.</param>
		/// <returns>List of all items matching criteria.</returns>
		public IEnumerable<T> GetItems(Predicate<T> filter)
		{
			return m_items.FindAll(filter);
		}

		/// <summary>
		/// Remove an object from storage.
		/// </summary>
		/// <param name="item">Item (hub appliance) to remove.</param>
		public void Remove(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item", @"Parameter cannot be null or empty");

			Console.WriteLine(@"DataStore ({0}) removing item ({1})", typeof(T), item);
			m_items.Remove(item);

			var eventArgs = new DataStoreEventArgs<T> { Items = new[] { item }, Action = DataStoreEventArgsType.Remove };
			onItemsRemoved(eventArgs);
		}

		/// <summary>
		/// Update an item in the storage.
		/// </summary>
		/// <param name="item">Item (hub appliance) to update.</param>
		public void Update(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item", @"Parameter cannot be null or empty");

			Console.WriteLine(@"DataStore ({0}) updating item ({1})", typeof(T), item);
			// The list's Add takes out an equal entry (the same id) first, so the item replaces it.
			m_items.Add(item);

			var eventArgs = new DataStoreEventArgs<T> { Items = new[] { item }, Action = DataStoreEventArgsType.Update };
			onItemUpdated(eventArgs);
		}

		/// <summary>
		/// Populate object storage with items.
		/// </summary>
		/// <param name="item">Item (e.g. a component) to populate the storage with.</param>
		public void Populate(T item)
		{
			if (item == null)
				throw new ArgumentNullException("item", @"Parameter cannot be null or empty");

			Console.WriteLine(@"DataStore ({0}) populating item ({1})", typeof(T), item);
			// Populate also adds without checking for duplicates; only the event type differs from
			// Add.
			m_items.Add(item);

			var eventArgs = new DataStoreEventArgs<T> { Items = new[] { item }, Action = DataStoreEventArgsType.Populate };
			onItemsPopulated(eventArgs);
		}

		/// <summary>
		/// Clear storage of all items.
		/// </summary>
		public void Clear()
		{
			Console.WriteLine(@"DataStore ({0}) clearing items", typeof(T));
			// Clear raises no event, so subscribers are not told that the store was emptied.
			m_items.Clear();
		}

		/// <summary>
		/// This event informs that item in the datastore has been updated.
		/// </summary>
		public event EventHandler<DataStoreEventArgs<T>> ItemUpdated
		{
			add
			{
				itemUpdated += value;
			}
			remove
			{
				itemUpdated -= value;
			}
		}

		private void onItemUpdated(DataStoreEventArgs<T> e)
		{
			EventHandler<DataStoreEventArgs<T>> handler = itemUpdated;
			// Handlers run on thread-pool threads, so they can run after the call returns, in any
			// order and not on the caller's thread.
			if (handler != null)
				ThreadPool.QueueUserWorkItem(a => handler(this, e));
		}

		/// <summary>
		/// This event informs that item(s) have been added to the datastore.
		/// </summary>
		public event EventHandler<DataStoreEventArgs<T>> ItemsAdded
		{
			add
			{
				itemsAdded += value;
			}
			remove
			{
				itemsAdded -= value;
			}
		}

		private void onItemsAdded(DataStoreEventArgs<T> e)
		{
			EventHandler<DataStoreEventArgs<T>> handler = itemsAdded;
			if (handler != null)
				ThreadPool.QueueUserWorkItem(a => handler(this, e));
		}

		/// <summary>
		/// This event informs that item(s) have been removed from the datastore.
		/// </summary>
		public event EventHandler<DataStoreEventArgs<T>> ItemsRemoved
		{
			add
			{
				itemsRemoved += value;
			}
			remove
			{
				itemsRemoved -= value;
			}
		}

		private void onItemsRemoved(DataStoreEventArgs<T> e)
		{
			EventHandler<DataStoreEventArgs<T>> handler = itemsRemoved;
			if (handler != null)
				ThreadPool.QueueUserWorkItem(a => handler(this, e));
		}

		/// <summary>
		/// This event informs that item(s) have been populated to the datastore.
		/// </summary>
		public event EventHandler<DataStoreEventArgs<T>> ItemsPopulated
		{
			add
			{
				itemsPopulated += value;
			}
			remove
			{
				itemsPopulated -= value;
			}
		}

		private void onItemsPopulated(DataStoreEventArgs<T> e)
		{
			EventHandler<DataStoreEventArgs<T>> handler = itemsPopulated;
			if (handler != null)
				ThreadPool.QueueUserWorkItem(a => handler(this, e));
		}
	}
}
