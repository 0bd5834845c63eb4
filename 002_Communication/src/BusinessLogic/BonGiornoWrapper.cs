/*
 * Gives one shared wrapper over BonGiornoService for starting and stopping hub discovery. Its
 * HubFound event forwards the service's event on a thread-pool thread, so subscribers run there
 * rather than inside the service's call. Results and ResultsLock pass straight through to the
 * service. StopSearch keeps the task of the stop in progress, and StartSearch awaits that task
 * before starting again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Communication;

namespace BusinessLogic
{
    public class BonGiornoWrapper : IDisposable
    {
        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        private event EventHandler hubFound = (e, i) => {};
        public event EventHandler HubFound { add { hubFound += value; } remove { hubFound -= value; } }

        private static EventHandler _instanceDisposed = (e, i) => {};
        private Task stopping = Task.CompletedTask;

        public IList<BonGiornoDiscoverResult> Results
        {
            get
            {
                return BonGiornoService.Instance.Results;
            }
        }

        /// <summary>
        /// Lock this while reading Results during a search; the listener tasks add under it.
        /// </summary>
        public object ResultsLock
        {
            get
            {
                return BonGiornoService.Instance.resultsLock;
            }
        }

        private static BonGiornoWrapper _instance = null;
        public static BonGiornoWrapper Instance
        {
            get
            {
                // Created on first access. The constructor subscribes to the service, so creating
                // the wrapper is what starts the forwarding.
                if (_instance == null)
                {
                    _instance = new BonGiornoWrapper();
                }

                return _instance;
            }
        }

        private BonGiornoWrapper()
        {
            BonGiornoService.Instance.HubFound += Instance_HubFound;
        }

        private void Instance_HubFound(object sender, System.EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(i => hubFound(this, e));
        }

        private void onInstanceDisposed()
        {
            ThreadPool.QueueUserWorkItem(ctx => _instanceDisposed(null, EventArgs.Empty));
        }

        #region Public methods

        public async void StartSearch()
        {
            // A search still stopping is awaited first, as it counts as running until it ends.
            await stopping;
            // If a search is already running, the call does nothing.
            if (BonGiornoService.Instance.IsRunning == false)
            {
                BonGiornoService.Instance.Start();
            }
        }

        public void StopSearch()
        {
            // Does not wait; the returned task is kept for the next StartSearch.
            stopping = BonGiornoService.Instance.Stop();
        }

        #endregion

        public void Dispose()
        {
            // Only queues the static disposed handler on a pool thread.
            onInstanceDisposed();
        }
    }
}
