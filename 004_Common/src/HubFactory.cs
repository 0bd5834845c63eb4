/*
 * Implements IHubFactory by returning a new Hub with every field at its default value.
 */
namespace Common
{
    public class HubFactory : IHubFactory
    {
        public IHub Create()
        {
            return new Hub();
        }
    }
}
