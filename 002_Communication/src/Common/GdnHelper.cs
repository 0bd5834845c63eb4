/*
 * Builds GDN messages as byte arrays and supplies the byte helpers they use. A message is the
 * three bytes of GDN, one type byte and a 4-byte hub serial. Types from Confirmation upward add
 * the 16-byte client id, and types from GetAll upward add a big-endian length and the payload. The
 * encrypted form drops the length, prefixes 16 random bytes, and zero-pads both the header and the
 * payload to 16-byte boundaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    public class Gdn
    {
        private int length;

        public MessageType MessageType { get; private set; }

        public string HubSerialNumber { get; private set; }

        public Guid ClientId { get; private set; }

        public string ErrorCode { get; private set; }

        private int Length
        {
            set { length = value; }
        }

        public byte[] Message { get; private set; }

        public Gdn(MessageType messageType, string hubSerialNumber, Guid clientId, byte[] message = null)
        {
            MessageType = messageType;
            HubSerialNumber = hubSerialNumber;
            ClientId = clientId;
            Length = (message != null ? message.Length : new byte[0].Length) + 28;
            Message = message ?? new byte[0];
        }

        public Gdn(string errorCode)
        {
            MessageType = MessageType.Error;
            ErrorCode = errorCode;
            // ClientId is left as Guid.Empty for error messages.
            Length = 8;
            // No hub: a zero serial; the error code is the payload, as the client reads an error.
            HubSerialNumber = "000000000000";
            Message = Encoding.UTF8.GetBytes(errorCode);
        }

        public byte[] ToBytes(bool forEncryption = false)
        {
            var gdnBytes = Encoding.UTF8.GetBytes("GDN");
            var type = new[] { (byte)this.MessageType };
            var serialNumber = this.HubSerialNumber.ToByteArray();

            var clientId = new byte[0];
            var lengthArray = new byte[0];
            var messageArray = new byte[0];

            // Relies on the numeric order of MessageType values: any type at or above Confirmation
            // carries a client id, and any type at or above GetAll also carries a length and
            // payload.
            if (this.MessageType >= MessageType.Confirmation)
            {
                clientId = this.ClientId.ToByteArray();
            }

            if (this.MessageType >= MessageType.GetAll)
            {
                lengthArray = BitConverter.GetBytes(Message.Length);

                // Reversed on little-endian machines so the length is always sent most significant
                // byte first; for example, 300 becomes 00 00 01 2C.
                if (BitConverter.IsLittleEndian)
                {
                    lengthArray = lengthArray.Reverse().ToArray();
                }
                messageArray = Message;
            }

            if (forEncryption)
            {
                byte[] randomSalt = new byte[16];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(randomSalt);
                }

                // Example: with a client id, the header is 16 + 3 + 1 + 4 + 16 = 40 bytes, padded
                // to 48; a 10-byte payload then gives 58, padded to 64. No length field is written
                // in this form.
                return randomSalt.Concat(gdnBytes).Concat(type).Concat(serialNumber).Concat(clientId).MakeMultiplumOf16().Concat(messageArray).MakeMultiplumOf16().ToArray();
            }

            return gdnBytes.Concat(type).Concat(serialNumber).Concat(clientId).Concat(lengthArray).Concat(messageArray).ToArray();
        }
    }

    public static class GdnHelpers
    {
        public static IEnumerable<byte> MakeMultiplumOf16(this IEnumerable<byte> enumerable)
        {
            var bytes = enumerable.ToArray();
            // The outer % 16 leaves aligned input unchanged: 27 bytes gets 5 zeros to make 32,
            // while 32 bytes gets none.
            var length = (16 - (bytes.Length % 16)) % 16;

            var padded = new byte[bytes.Length + length];
            Array.Copy(bytes, padded, bytes.Length);

            return padded.ToList();
        }

        /// <summary>
        /// Copies length elements starting at index; Array.Copy throws if that range runs past the
        /// source.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Expects at least 12 digits in four groups of three, each group a byte value; for
        /// example, "123045006007" gives 123, 45, 6, 7. A group over 255 makes Byte.Parse throw,
        /// and a shorter string makes Substring throw.
        /// </summary>
        public static IEnumerable<byte> ToByteArray(this string serialNumber)
        {
            var serialBytes = new byte[4];
            for (var i = 0; i < 4; i++)
            {
                serialBytes[i] = Byte.Parse(serialNumber.Substring(3 * i, 3));
            }

            return serialBytes;
        }

        /// <summary>
        /// Inverse of ToByteArray: each byte is written as three digits, so 123, 45, 6, 7 gives
        /// back "123045006007".
        /// </summary>
        public static string ToSerialNumber(this IEnumerable<byte> bytes)
        {
            return bytes.Select(t => (int)t).Aggregate(String.Empty, (current, sub) => current + sub.ToStringWithPadding());
        }

        private static string ToStringWithPadding(this int value)
        {
            if (value >= 100)
            {
                return value.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }

            // Values under 100 are zero-padded by hand to three digits; for example, 6 becomes 006
            // and 45 becomes 045.
            return value >= 10 ? "0" + value : "00" + value;
        }
    }
}
