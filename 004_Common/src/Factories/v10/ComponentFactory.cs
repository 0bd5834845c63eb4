namespace Common.Factories.v10
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Creates components from a serial number or a scanned code, and pairing results.
    /// </summary>
    public class ComponentFactory : IComponentFactory
    {
        public IComponent Create(string snr)
        {
            return new Component(snr);
        }

        /// <summary>
        /// Takes the first valid 12-digit serial in the code, its groups of three digits may be
        /// spaced; null when there is none.
        /// </summary>
        public IComponent CreateFromQrCode(string qrCodeString)
        {
            if (string.IsNullOrEmpty(qrCodeString))
            {
                return null;
            }

            foreach (Match m in Regex.Matches(qrCodeString, @"(?<!\d)\d{3} ?\d{3} ?\d{3} ?\d{3}(?!\d)"))
            {
                var snr = m.Value.Replace(" ", string.Empty);
                if (snr.IsValidSerialNumber())
                {
                    return new Component(snr);
                }
            }

            return null;
        }

        public IComponentPairing Create(string snr, bool pairingSuccessful)
        {
            return new ComponentPairing(snr, pairingSuccessful);
        }
    }
}
