/*
 * Creates a zone bound to the week profile id it is given.
 */
using System;

namespace Common
{
    public interface IZoneFactory
    {
        IZone Create(Guid activeWeekProfileId);
    }
}
