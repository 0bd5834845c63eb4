/*
 * Implements IZoneFactory by returning a new Zone that refers to the given week profile Guid.
 */
namespace Common
{
    using System;

    public class ZoneFactory : IZoneFactory
    {
        public IZone Create(Guid activeWeekProfileId)
        {
            return new Zone(activeWeekProfileId);
        }
    }
}
