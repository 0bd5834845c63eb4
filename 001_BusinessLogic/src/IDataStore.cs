using System;
using System.Collections.Generic;
using Common;

namespace BusinessLogic
{
    /// <summary>
    /// Definition of a Sellaza object data store. Implementers of this
    /// interface must be able to store objects of the generic type.
    /// </summary>
    public interface IDataStore<T> where T : ISellazaObject
    {
        /// <summary>
        /// Returns a list of all objects in this store.
        /// </summary>
        List<T> Items { get; }

        /// <summary>
        /// Adds an object to this store.
        /// </summary>
        void Add(T item);

        /// <summary>
        /// Returns a list of all items matching the filter.
        /// </summary>
        /// <param name="filter">Filter delegate.</param>
        IEnumerable<T> GetItems(Predicate<T> filter);

        /// <summary>
        /// Removes an object from this store.
        /// </summary>
        void Remove(T item);

        /// <summary>
        /// Updates an object in this store.
        /// </summary>
        void Update(T item);

        /// <summary>
        /// Populates an object to this store via a response.
        /// </summary>
        void Populate(T item);

        /// <summary>
        /// Clears the store of all chied objects.
        /// </summary>
        void Clear();

        #region Events

        /// <summary>
        /// Event raised when an object is updated.
        /// </summary>
        event EventHandler<DataStoreEventArgs<T>> ItemUpdated;

        /// <summary>
        /// Event raised when one or more objects are added to the store.
        /// </summary>
        event EventHandler<DataStoreEventArgs<T>> ItemsAdded;

        /// <summary>
        /// Event raised when one or more objects are removed from the store.
        /// </summary>
        event EventHandler<DataStoreEventArgs<T>> ItemsRemoved;

        /// <summary>
        /// Event raised when one or more objects are populated to the store,
        /// </summary>
        event EventHandler<DataStoreEventArgs<T>> ItemsPopulated;

        #endregion
    }
}
