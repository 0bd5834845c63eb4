/*
 * Creates hub objects through a Create method that takes no arguments.
 */
namespace Common
{
    public interface IHubFactory
    {
        IHub Create();
    }
}
