/*
 * Operating states a zone or component can take; Eco is zero and so the default.
 */
namespace Common
{
    public enum Status
    {
        Eco,
        Comfort,
        Frost,
        Stop,
        Off,
        Away,
        Normal
    }
}
