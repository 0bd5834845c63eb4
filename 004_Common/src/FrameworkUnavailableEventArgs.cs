/*
 * Turns the exception behind a lost connection into a FrameworkUnavailableReason. The innermost
 * inner exception is classified by its exact runtime type, so a subclass of a listed exception
 * falls through to Unknown.
 */
using System;
using System.Net.Sockets;
using Common.Exceptions;
using Common.Interfaces;

namespace Common
{
   public class FrameworkUnavailableEventArgs : EventArgs
    {
       public FrameworkUnavailableEventArgs(Exception ex)
       {
           Exception e = extractRootException(ex);

           if (e.GetType() == typeof (HandshakeSerialNumberMismatchException))
           {
               Reason =  FrameworkUnavailableReason.HandshakeSerialNumberMismatch;
           }
           else if (e.GetType() == typeof (HandshakeRejectionException))
           {
               if (((HandshakeRejectionException) e).RejectionSource == HandshakeExceptionSource.Hub)
               {
                   // A hub rejection whose message contains "serial", matched case-sensitively,
                   // counts as a serial-number mismatch.
                   Reason = e.Message.Contains("serial") ? FrameworkUnavailableReason.HandshakeSerialNumberMismatch : FrameworkUnavailableReason.HandshakeRejectByHub;
               }
               else
               {
                   // Rejections from any other source are reported as a command-set mismatch.
                   Reason = FrameworkUnavailableReason.HandshakeCommandSetMismatch;
               }
           }
           else if (e.GetType() == typeof (HandshakeGarbageReplyException))
           {
               Reason = FrameworkUnavailableReason.HandshakeGarbageReply;
           }
           else if (e.GetType() == typeof(TimeoutException) || e.GetType() == typeof (SocketException))
           {
               Reason = FrameworkUnavailableReason.ConnectionUnavailable;
           }
           else
           {
               Reason = FrameworkUnavailableReason.Unknown;
           }

           Exception = e;
       }

       private static Exception extractRootException(Exception cause)
       {
           // Follows InnerException down to the last exception in the chain.
           return cause.InnerException == null ? cause : extractRootException(cause.InnerException);
       }

       public FrameworkUnavailableReason Reason {get; set;}
       /// <summary>
       /// The stored exception can be set publicly but read only inside this class.
       /// </summary>
       public Exception Exception { set; private get; }

        
    }
}
