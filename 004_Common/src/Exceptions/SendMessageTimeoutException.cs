namespace Common.Exceptions
{
    using System;

    /// <summary>
    /// Raised when a message sent to the hub gets no reply in time.
    /// </summary>
    public class SendMessageTimeoutException : Exception
    {
        public SendMessageTimeoutException()
        {
        }
    }
}
