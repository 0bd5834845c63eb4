/*
 * Carries the outcome of one pairing attempt and the serial number it concerned; both are
 * read-only after construction.
 */
using System;

namespace Common
{
    public class ComponentPairingEventArgs : EventArgs
    {
        public ComponentPairingEventArgs(bool success, string serialNumber)
        {
            Success = success;
            SerialNumber = serialNumber;
        }

        public bool Success { get; private set; }
        public string SerialNumber { get; private set; }
    }
}
