namespace Common
{
    /// <summary>
    /// Marks the hub's entities (hub, zones, components, week profiles, overrides) that data
    /// stores and logic classes hold.
    /// </summary>
    public interface ISellazaObject
    {
    }
}
