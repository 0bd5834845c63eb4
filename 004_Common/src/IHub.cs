/*
 * Contract for the hub: serial number, version strings, production date and a default away
 * override length. Name can only be written, and the hub tracks which override is active.
 */
using System;

namespace Common
{
    public interface IHub : IDisposable, ISellazaObject, IEquatable<IHub>, ISellazaSerializable
    {
        string   Name { set; }
        Guid     ActiveOverrideId { get; set; }
        string   Snr { get; set; }
        int      DefaultAwayOverrideLength { get; set; }
        string   SoftwareVersion { get; set; }
        string   HardwareVersion { get; set; }
        DateTime ProductionDate { get; set; }
    }
}
