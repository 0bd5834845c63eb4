/*
 * Modes an override can apply; Normal is zero and so the default.
 */
namespace Common
{
    public enum OverrideMode
    {
        Normal,
        Comfort,
        Eco,
        Away,
        Frost,
        Timer
    }
}
