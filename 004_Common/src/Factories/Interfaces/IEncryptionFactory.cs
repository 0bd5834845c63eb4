/*
 * Creates IEncryption objects; the type is named in full because no using imports it.
 */
namespace Common.Factories.Interfaces
{
    public interface IEncryptionFactory
    {
        Common.Interfaces.IEncryption Create();
    }
}
