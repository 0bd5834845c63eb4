/*
 * Anything that exposes a raw command as a byte array.
 */
namespace Common
{
    public interface ICommandContainer
    {
        byte[] Bytes { get; }
    }
}
