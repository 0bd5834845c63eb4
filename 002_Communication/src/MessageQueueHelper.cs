using System;
using System.Threading;

namespace Communication
{
    /// <summary>
    /// Lets the hub send what is still queued while the app goes to the background, and tells
    /// which notice the user needs when it could not.
    /// </summary>
    public class MessageQueueHelper
    {
        private readonly AppCore core;

        public MessageQueueHelper(AppCore core)
        {
            this.core = core;
        }

        /// <summary>
        /// Polls every 100 ms until the queue is empty or timeoutMs has passed. An override left
        /// behind is obsolete by the time the user comes back, so only-overrides are dropped from
        /// the queue (OverrideNotSaved); other changes stay queued for the next session
        /// (ChangesNotSaved). A failure while waiting is a SevereError; with no session, None.
        /// </summary>
        public NotificationTypeEnum WaitForEmptyMessageQueue(int timeoutMs)
        {
            try
            {
                var hub = core.Hub;
                if (hub == null)
                {
                    return NotificationTypeEnum.None;
                }

                var waited = 0;
                while (!hub.IsMessageQueueEmpty && waited < timeoutMs)
                {
                    Thread.Sleep(100);
                    waited += 100;
                }

                if (hub.IsMessageQueueEmpty)
                {
                    return NotificationTypeEnum.None;
                }

                if (hub.IsOnlyOverridesInMessageQueue)
                {
                    return hub.CleanObsoleteMessagesFromQueue() ? NotificationTypeEnum.OverrideNotSaved : NotificationTypeEnum.None;
                }

                return NotificationTypeEnum.ChangesNotSaved;
            }
            catch (Exception ex)
            {
                Console.WriteLine("MessageQueueHelper: {0}", ex);
                return NotificationTypeEnum.SevereError;
            }
        }
    }
}
