/*
 * Contract for a device: a read-only serial number, role and product kind, plus a settable zone,
 * name and temperature. ActiveOverrideId can only be written. The base interfaces add disposal,
 * equality, status and command serialization.
 */
using System;
using Common;

namespace Common
{
    public interface IComponent : IDisposable, IStatusContainer, ISellazaObject, IEquatable<IComponent>, ISellazaSerializable
    {
        Guid              ZoneId { get; set; }
        string            Snr { get; }
        ComponentType     Type { get; }
        ComponentProductName ProductName { get; }
        string            Name { get; set; }
        bool              ReverseOnOff { get; set; }
        bool              IsTemperatureReader { get; }
        string            Temperature { get; set; }
        Guid              ActiveOverrideId { set; }
        Guid              TemperatureSensorForZoneId { get; set; }
    }
}
