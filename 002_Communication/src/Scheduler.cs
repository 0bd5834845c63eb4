using System.Threading;

namespace Communication
{
    /// <summary>
    /// Runs each scheduled action on a thread-pool thread, never on the caller's: the connection
    /// manager schedules its connect from event handlers, and the connect blocks until it ends.
    /// </summary>
    public class Scheduler : IScheduler
    {
        public void Schedule(Schedulable action)
        {
            ThreadPool.QueueUserWorkItem(_ => action());
        }
    }
}
