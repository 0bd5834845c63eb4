/*
 * Implements IEncryptionFactory by returning a new Encryption instance on every Create call.
 */
namespace Common.Factories.v1._0
{
    using Common.Factories.Interfaces;
    using Common.Interfaces;

    public class EncryptionFactory : IEncryptionFactory
    {
        public IEncryption Create()
        {
            return new Encryption();
        }
    }
}
