/*
 * Kinds of object an override can be aimed at.
 */
namespace Common
{
    public enum OverrideTarget
    {
        Hub,
        Zone,
        Component
    }
}
