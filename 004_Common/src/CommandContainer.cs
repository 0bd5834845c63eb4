/*
 * Wraps one outgoing command string together with its encoded bytes, which the constructor
 * computes once with the caller's encoding. Empty input is rejected before encoding, and the
 * encoded form must be at least three bytes long. Any ArgumentException-derived failure during
 * encoding, including that length check, is rethrown as a SellazaCommunicationManagerException,
 * and anything else as a SellazaUnexpectedException.
 */
using System;
using System.Text;
using Common.Interfaces;

namespace Common
{
    class CommandContainer : ICommandContainer
    {
        public CommandContainer(string command, Guid uniqueId, Encoding currentEncoding)
        {
            // This check sits outside the try block, so its ArgumentNullException reaches the
            // caller unwrapped.
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException("command",
                                                "Parameter property message was null or empty. Stop that!");
            }
            Command = command;
            UniqueId = uniqueId;
            // The derived argument exceptions must be caught before ArgumentException, or the
            // compiler reports their handlers as unreachable.
            try
            {
                Bytes = currentEncoding.GetBytes(Command);
                // For example "ab" in UTF-8 gives two bytes and is rejected; this
                // ArgumentException is caught by the ArgumentException handler below and wrapped.
                if (Bytes.Length < 3)
                {
                    throw new ArgumentException("We have abraham lincoln vampire hunter here. your argument is invalid");
                }
            }
            catch (ArgumentNullException ane)
            {
                throw new SellazaCommunicationManagerException("ArgumentNullException caught while preparing message for sending.", ane);
            }
            catch (ArgumentOutOfRangeException aore)
            {
                throw new SellazaCommunicationManagerException("ArgumentOutOfRangeException caught while preparing message for sending.", aore);
            }
            catch (EncoderFallbackException efe)
            {
                throw new SellazaCommunicationManagerException("EncoderFallbackException caught while preparing message for sending.", efe);
            }
            catch (ArgumentException ae)
            {
                throw new SellazaCommunicationManagerException("ArgumentException caught while preparing message for sending.", ae);
            }
            catch (Exception e)
            {
                throw new SellazaUnexpectedException("Unexpected exception caught while preparing message for sending. Ouch!",
                                                  e);
            }
        }

        private Guid UniqueId { set; get; }

        public string Command { get; private set; }
        public byte[] Bytes { get; private set; }
    }
}
