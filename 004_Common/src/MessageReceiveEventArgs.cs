/*
 * Event data for one received message, stamped with local time when created. Handled can be set by
 * a handler but read only inside this class.
 */
using System;

// ReSharper disable InconsistentNaming

namespace Common
{
    public class MessageReceiveEventArgs : EventArgs
    {
        private DateTime TimeStamp { set; get; }
        public string Message { private set; get; }
        public bool Handled { set; private get; }

        public MessageReceiveEventArgs()
        {
            TimeStamp = DateTime.Now;
            Handled = false;
        }

        public MessageReceiveEventArgs(string message) : this()
        {
            Message = message;
        }
    }
}
