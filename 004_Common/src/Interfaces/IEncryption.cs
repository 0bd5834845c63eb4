/*
 * Holds the encryption key bytes and an internet access flag, and serializes like other entities.
 */
namespace Common.Interfaces
{
    public interface IEncryption : ISellazaSerializable
    {
        bool AllowInternetAccess { get; set; }
        byte[] EncryptionKey { get; set; }
    }
}
