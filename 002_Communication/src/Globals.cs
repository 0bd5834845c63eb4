/*
 * Holds the fixed settings of the hub protocol and builds the opening HELLO message from them. The
 * text encoding, the app's command set version and the message formats are fixed, while the hub's
 * command set version and the session key are settable and shared by everything that reads them.
 */
using System;
using System.Text;
using System.Net.Sockets;
using Common;
using System.Globalization;

namespace Communication
{
	/// <summary>
	/// Protocol statics.
	/// </summary>
	public static class Globals
	{

        public static System.Text.Encoding CurrentEncoding
        {
            get { return Encoding.UTF8; }
        }

        public static string AppCommandSetVersion
        {
            get { return "1.1"; }
        }

        private static string _hubCmdSetVer = String.Empty;
        public static string HubCommandSetVersion
        {
            get { return _hubCmdSetVer; }
            set { _hubCmdSetVer = value; }
        }

        public static string HelloFormat
        {
            // The three placeholders take the app command set version, the hub serial number and
            // the local time, and the message ends with a carriage return.
            get { return "HELLO {0} {1} {2}\r"; }
        }

        public static string HandshakeTimeFormat
        {
            get { return "yyyyMMddHHmmss"; }
        }

        /// <summary>
        /// Builds the HELLO message sent to the hub.
        /// </summary>
        public static byte[] HelloMessage(string hubSn)
        {
            // The invariant culture keeps the text the same on any machine. With a hub serial
            // "ABC" the text is "HELLO 1.1 ABC " followed by fourteen timestamp digits and "\r".
            string message = String.Format(
                CultureInfo.InvariantCulture,
                Globals.HelloFormat,
                Globals.AppCommandSetVersion,
                hubSn,
                DateTime.Now.ToString(Globals.HandshakeTimeFormat, CultureInfo.InvariantCulture));

            return Globals.CurrentEncoding.GetBytes(message);
        }

        /// <summary>
        /// The session key.
        /// </summary>
        public static byte[] SessionKey
        {
            get; set;
        }
	}
}
