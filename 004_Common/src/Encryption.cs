/*
 * Holds the hub's internet-access flag and encryption key and writes them as one command line.
 * Comparisons check the flag and compare the key element by element, so two distinct arrays with
 * the same bytes count as equal.
 */
using System;
using System.Globalization;
using System.Linq;
using Common.Interfaces;
using Common.Interfaces.CommunicationEntities;

namespace Common {
    [Serializable]
    public class Encryption : Interfaces.IEncryption {
        public bool AllowInternetAccess {
            get; set;
        }
        public byte[] EncryptionKey {
            get; set;
        }

        /// <summary>
        /// A fresh random key of 16 bytes, the length the hub keeps.
        /// </summary>
        public static byte[] GenerateKey() {
            return System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
        }

        public ISellazaSerializable Copy() {
            // The copy refers to the same key array, so changing its bytes also changes the
            // original's.
            return new Encryption() { AllowInternetAccess = AllowInternetAccess, EncryptionKey = EncryptionKey };
        }

        public string GetCommandStructure(IIdMapper<EntityType> mapper) {
            // Each key byte is written in decimal after the flag, followed by two fixed zero
            // fields; a true flag with key bytes 10 and 255 gives "1 10 255 0 0".
            return string.Format(CultureInfo.InvariantCulture,
                                 "{0} {1} {2} {3}", AllowInternetAccess ? "1" : "0",
                                 string.Join(" ",EncryptionKey), "0", "0");
        }

        public bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand) {
            var that = obj as Encryption;
            if (that == null) return false;
            // Ignores isADeleteCommand and requires the concrete Encryption type, unlike Equals,
            // which accepts any IEncryption.
            return (AllowInternetAccess == that.AllowInternetAccess && EncryptionKey.SequenceEqual(that.EncryptionKey));
        }

        public bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj) {
            return false;
        }

        public bool Equals(ISellazaSerializable obj) {
            var that = obj as Interfaces.IEncryption;
            if (that == null) return false;
            return (AllowInternetAccess == that.AllowInternetAccess && EncryptionKey.SequenceEqual(that.EncryptionKey));
        }
    }
}
