/*
 * An object whose status can be set but not read through this interface.
 */
namespace Common
{
    public interface IStatusContainer : ISellazaObject
    {
        Status Status { set; }
    }
}
