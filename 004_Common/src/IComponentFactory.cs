/*
 * Creates components by serial number or QR text, and pairing results by serial number.
 */
namespace Common
{
    public interface IComponentFactory
    {
        IComponent Create(string snr);
        IComponent CreateFromQrCode(string qrCodeString);
        IComponentPairing Create(string snr, bool pairingSuccessful);
    }
}
