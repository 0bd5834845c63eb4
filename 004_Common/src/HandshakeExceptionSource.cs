/*
 * Side that raised a handshake failure; Client is 0, and Hub has a fixed explicit value.
 */
namespace Common
{
    public enum HandshakeExceptionSource
    {
        Client,
        Hub = 14243
    }
}
