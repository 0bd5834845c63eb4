using System;
using System.Text;
using Common.Interfaces;

namespace Common
{
    class CommandContainer : ICommandContainer
    {
        public CommandContainer(string command, Guid uniqueId, Encoding currentEncoding)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentNullException("command",
                                                "Parameter property message was null or empty. Stop that!");
            }
            Snooki = command;
            TheSituation = uniqueId;
            try
            {
                JWoww = currentEncoding.GetBytes(Snooki);
                if (JWoww.Length < 3)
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

        private Guid TheSituation { set; get; }

        public string Snooki { get; private set; }
        public byte[] JWoww { get; private set; }
    }
}
