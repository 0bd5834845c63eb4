/*
 * Creates a week profile with the given name.
 */
namespace Common
{
    public interface IWeekProfileFactory
    {
        IWeekProfile Create(string name);
    }
}
