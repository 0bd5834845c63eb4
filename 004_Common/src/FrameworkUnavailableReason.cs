/*
 * Reasons the connection framework cannot be used: handshake failures from either side, a missing
 * connection, unmet Bluetooth LE or location prerequisites, or no hub component.
 */
namespace Common
{
    public enum FrameworkUnavailableReason
    {
        HandshakeCommandSetMismatch,
        HandshakeSerialNumberMismatch,
        HandshakeGarbageReply,
        HandshakeRejectByHub,
        HandshakeRejectByClient,
        ConnectionUnavailable,
        Unknown,
        NotBluetoothLE,
        BluetoothNotAvailable,
        BluetoothNotPowered,
        LocationPermissionNotGranted,
        LocationNotPowered,
        NoSellazaHubComponent
    }
}
