/*
 * Categories that IIdMapper uses to keep its Guid and int mappings apart.
 */
namespace Common
{
    public enum EntityType
    {
        Override,
        Zone,
        Hub,
        WeekProgram,
        OverrideGroup
    }
}
