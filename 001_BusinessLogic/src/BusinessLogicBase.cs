using System;
using System.Runtime.CompilerServices;
using Common;
using System.Threading;

namespace BusinessLogic
{
    /// <summary>
    /// Abstract class that does basic initialization on business layer objects
    /// </summary>
    /// <typeparam name="T">Type of object that logic class handles.</typeparam>
    public abstract class BusinessLogicBase<T> : IDisposable where T : ISellazaObject
    {
        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check; it is static, so
        /// it is shared by every closed generic type of this base.
        /// </summary>
        static EventHandler _instanceDisposed = delegate { };

        /// <summary>
        /// Datastore that caches devices / components in order to record user session actions.
        /// </summary>
        private readonly IDataStore<T> m_itemStore;

        /// <summary>
        /// Return the items datastore.
        /// </summary>
        public IDataStore<T> ItemStore
        {
            get { return m_itemStore; }
        }

        /// <summary>
        /// INTERNAL USE ONLY. Return the hub communications/UDP/pipe access. May throw exception on get if used by third party.
        /// The third party protection does not work as internalsvisibleto is for assembly, not namespace.
        /// </summary>
        protected IRemoteHub RemoteHub { get; private set; }

        /// <summary>
        /// Hub commands that the event handler expects to identify.
        /// </summary>
        protected string[] AssociatedReturnCommands { get; private set; }

        /// <summary>
        /// Determines if an event handler can handle this response command.
        /// </summary>
        /// <param name="message">The hub response command.</param>
        /// <returns>Whether the command can be handled.</returns>
        protected bool canHandle(string message)
        {
            // A response code must be present and at least three characters long, because only its
            // first three characters are matched.
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message", "parameter cannot be null or empty");
            if (message.Length < 3)
                throw new ArgumentOutOfRangeException("message", "parameter must be at least 3 characters long");
            try
            {
                // Only the first three characters are compared, so for example "B01xyz" matches
                // "B01".
                string messageCommand = message.Substring(0, 3);
                // A null AssociatedReturnCommands throws here and comes out wrapped in
                // SellazaUnexpectedException.
                foreach (string s in AssociatedReturnCommands)
                    if (s == messageCommand)
                        return true;
            }
            catch (ArgumentOutOfRangeException ae)
            {
                throw new SellazaBusinessLogicException("ArgumentOutOfRangeException caught. See innerException for details.", ae);
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught. See innerException for details.", e);
            }

            // The prefix is not among the commands this handler knows, so other subscribers may
            // still take it.
            return false;
        }

        /// <summary>
        /// Event handler for handling changed responses from communications. Subclasses must override this method.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Response command and object arguments.</param>
        protected abstract void communicationsManager_HubResponseReceived(object sender, HubResponseReceivedEventArgs e);

        /// <summary>
        /// Create a new item of type T.
        /// </summary>
        /// <param name="item">T type.</param>
        public abstract void Create(T item);

        /// <summary>
        /// Delete item of type T.
        /// </summary>
        /// <param name="item">T type.</param>
        public abstract void Delete(T item);

        /// <summary>
        /// Save/update item of type T.
        /// </summary>
        /// <param name="item">T type.</param>
        public abstract void Save(T item);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="itemStore">Item storage to be used.</param>
        /// <param name="remoteHub">Handle to communications interface.</param>
        /// <param name="associatedReturnCommands">Hub commands that the event handler expects to identify.</param>
        protected BusinessLogicBase(IDataStore<T> itemStore, IRemoteHub remoteHub, string[] associatedReturnCommands)
        {
            // The commands are assigned before the event subscription, because a response can
            // arrive on another thread as soon as the handler is attached.
            AssociatedReturnCommands = associatedReturnCommands;
            // The handler is detached again in Dispose.
            remoteHub.MessageReceived += new EventHandler<HubResponseReceivedEventArgs>(communicationsManager_HubResponseReceived);
            m_itemStore = itemStore;
            RemoteHub = remoteHub;
        }

        /// <summary>
        /// The static event is raised on a thread-pool thread with a null sender, so handlers run
        /// asynchronously and cannot tell which instance was disposed.
        /// </summary>
        void onInstanceDisposed()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                _instanceDisposed(null, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // Dispose stops the hub's responses reaching this instance, then raises the notification.
            RemoteHub.MessageReceived -= communicationsManager_HubResponseReceived;
            onInstanceDisposed();
        }
    }
}
