/*
 * Contract for a named week program that maps each weekday to an int array. It can report its
 * current status, serialize its profile and copy itself under a new name.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    public interface IWeekProfile : IName, IDisposable, ISellazaObject, ICloneable, IEquatable<IWeekProfile>, ISellazaSerializable
    {
        Guid Id { get; set; }
        Dictionary<WeekDay, int[]> Profile { get; }
        string GetProfileCommandStructure();
        Status GetCurrentStatus();
        bool IsReadOnly { get; set; }        
        bool IsDefault { get; set; }
        IWeekProfile CreateCopyWithName(string name);
    }
}
