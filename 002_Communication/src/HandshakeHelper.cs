/*
 * Checks the text replies a hub sends during the handshake and throws a handshake exception when
 * one is not acceptable. CheckCommandSet reads the hub's HELLO, stores its command set version in
 * Globals and compares that version's major number with the app's. When they differ it sends
 * REJECT to the hub before throwing. CheckForReject and VerifyFinalReply match other replies
 * against fixed patterns.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Communication.Internet;
using System.Globalization;
using Common.Exceptions;
using Common;

namespace Communication
{
    public static class HandshakeHelper
    {
        /// <summary>
        /// Returns false when the text does not look like "major.minor" or when its major number
        /// differs from the app's.
        /// </summary>
        private static bool verifyCmdSetVer(string cmdSetVer)
        {
            Regex setVersRegex = new Regex(@"^(?<major>\d+).(?<minor>\d+)$");

			// check the format of the command set version
            if (!setVersRegex.IsMatch(cmdSetVer))
                return false;

			// get values of server command set
            Match serverSetVersMatch = setVersRegex.Match(cmdSetVer);
            int serverMajor = Int32.Parse(serverSetVersMatch.Groups["major"].Value, CultureInfo.InvariantCulture);
            // The minor number is parsed but not kept, so only the major numbers decide the
            // result.
            Int32.Parse(serverSetVersMatch.Groups["minor"].Value, CultureInfo.InvariantCulture);

			// get values of client command set
            if (!setVersRegex.IsMatch(Globals.AppCommandSetVersion))
                throw new SellazaUnexpectedException("Command set regex does not match Statix.CmdSetVer. This should never happen!");
            Match clientSetVersMatch = setVersRegex.Match(Globals.AppCommandSetVersion);
            int clientMajor = Int32.Parse(clientSetVersMatch.Groups["major"].Value, CultureInfo.InvariantCulture);
            Int32.Parse(clientSetVersMatch.Groups["minor"].Value, CultureInfo.InvariantCulture);

            // With the app at "1.1", a hub version of "1.7" passes because 1 equals 1, and "2.0"
            // fails because 2 differs from 1.
            if (serverMajor != clientMajor)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns without doing anything when the text is not a word, one space, one digit and a
        /// carriage return. When it does match, it always throws.
        /// </summary>
        public static void CheckForReject(string received)
        {
            // The first word is not checked, so "REJECT 1\r" and any other "word digit\r" text are
            // handled alike.
            Regex rejectRegex = new Regex(@"^(\w+)\x20(?<status>\d){1}\x0D$");
            Match match = rejectRegex.Match(received);
            if (match.Success)
            {
                if (!String.IsNullOrEmpty(match.Groups["status"].Value) && 
                    match.Groups["status"].Value.Length == 1 &&
                    match.Groups["status"].Value == "0")
                {
                    throw new HandshakeRejectionException(HandshakeExceptionSource.Client, "Client command set version too old");
                }
                if (!String.IsNullOrEmpty(match.Groups["status"].Value) &&
                    match.Groups["status"].Value.Length == 1 &&
                    match.Groups["status"].Value == "1")
                {
                    // Status 1 reports that the serial numbers do not match, and status 0 reports
                    // that the client's command set is too old.
                    throw new HandshakeSerialNumberMismatchException();
                }
                else
                {
                    // Any status digit other than 0 or 1 ends up here.
                    throw new HandshakeGarbageReplyException(HandshakeExceptionSource.Hub, "Hub is talking rubbish. Excepted proper REJECT, got rubbish.");
                }
            }
        }

        /// <summary>
        /// Verifies the final HANDSHAKE reply from the hub.
        /// </summary>
        /// <param name="finalHandshake"></param>
        public static void VerifyFinalReply(string finalHandshake)
        {
            // Only the exact text "HANDSHAKE" followed by a carriage return is accepted.
            Regex handshakeRegex = new Regex(@"^(HANDSHAKE)\x0D$");
            if (handshakeRegex.IsMatch(finalHandshake))
            {
                // all done
            }
            else
            {
                // must have got garbage.
                throw new HandshakeRejectionException(HandshakeExceptionSource.Hub, "Handshake rejected by hub.");
            }
        }


        public static void CheckCommandSet(string received, ClientBase client)
        {
            // check the command set format 
            // HELLO 1.2
            Regex setVersRegex = new Regex(@"^(HELLO) (?<cmdsetver>\d+\.\d+)\r$");
            Match match = setVersRegex.Match(received);

            // See, the message was no good. Perhaps it was a bad stream start (encrypted or a failed handshake)
            if (!match.Success) 
                throw new HandshakeGarbageReplyException(HandshakeExceptionSource.Hub, "Hub is talking rubbish. Expected HELLO with CMDSETVER, got rubbish.");

            // The version is stored before it is checked, so it stays in Globals even when the
            // check fails.
            Globals.HubCommandSetVersion = match.Groups["cmdsetver"].Value;

            if (!Communication.HandshakeHelper.verifyCmdSetVer(Globals.HubCommandSetVersion))
            {
                // The hub is sent REJECT before the exception is thrown, so it learns of the
                // rejection before the caller deals with the failure.
                byte[] reply = Encoding.UTF8.GetBytes("REJECT\r");
                client.Send(reply);
                throw new HandshakeGarbageReplyException(HandshakeExceptionSource.Hub, "Hub command set version too old");
            }
        }
    }
}
