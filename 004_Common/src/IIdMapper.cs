/*
 * Maps between Guids and integer ids within an enum category. GuidToInt may return no id at all.
 */
using System;

namespace Common
{
    public interface IIdMapper<T> 
        where T : struct, IConvertible, IComparable, IFormattable
    {
        int? GuidToInt(Guid guid, T category);
        Guid GetOrAddMapping(int id, T category);
        void UpdateMapping(int id, Guid guid, T category);
    }
}
