/*
 * Contract for an override: a mode applied to a hub, zone or component, identified by Target and
 * TargetId.
 */
using System;

namespace Common
{
    public interface IOverride : IDisposable, ISellazaObject, IEquatable<IOverride>, ISellazaSerializable
    {
        Guid         Id { get; set; }
        OverrideType Type { get; }
        OverrideMode Mode { get; set; }
        OverrideTarget Target { get; }
        Guid         TargetId { get; }
    }
}
