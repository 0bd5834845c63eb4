/*
 * Anything with a name that can be both read and written.
 */
namespace Common
{
    public interface IName
    {
        string Name { get; set; }
    }
}
