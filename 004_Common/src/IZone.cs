/*
 * Contract for a zone: its id, the week profile it follows, int comfort and eco temperatures, and
 * whether overrides are allowed.
 */
using System;

namespace Common
{
    public interface IZone : IName, IDisposable, IStatusContainer, ISellazaObject, IEquatable<IZone>, ISellazaSerializable
    {
        Guid   Id { get; set; }
        Guid   ActiveWeekProfileId { get; set; }
        bool   AllowOverride { get; set; }
        int    ComfortTemperature { get; set; }
        int    EcoTemperature { get; set; }
        Guid   ActiveOverrideId { set; }
    }
}
