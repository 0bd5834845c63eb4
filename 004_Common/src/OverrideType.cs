/*
 * How an override's duration is set, one member for each override interface.
 */
namespace Common
{
    public enum OverrideType
    {
        Now,
        Timer,
        FromTo,
        Constant
    }
}
