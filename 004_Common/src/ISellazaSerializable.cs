/*
 * Contract for objects that become command strings, with ids translated through an IIdMapper. They
 * can also be copied, compared, matched and remapped against other such objects.
 */
namespace Common
{
    public interface ISellazaSerializable
    {
        ISellazaSerializable Copy();
        string GetCommandStructure(IIdMapper<EntityType> mapper);
        bool IsCreatedFromEntity(IIdMapper<EntityType> mapper, ISellazaSerializable obj, bool isADeleteCommand);
        bool RemapToMatch(IIdMapper<EntityType> mapper, ISellazaSerializable obj);
        bool Equals(ISellazaSerializable obj);
    }
}
