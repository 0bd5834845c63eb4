using System;

namespace Common
{
    /// <summary>
    /// Raised when the communication channel to the hub breaks down.
    /// </summary>
    public class CommunicationChannelErrorEventArgs : EventArgs
    {
    }
}
