/*
 * Result of pairing one component: its serial number and whether pairing succeeded.
 */
namespace Common
{
    public interface IComponentPairing : ISellazaSerializable
    {
        string Snr { get; }
        bool PairingSuccessful { get; }
    }
}
