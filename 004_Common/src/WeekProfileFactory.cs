/*
 * Implements IWeekProfileFactory by returning a new WeekProfile with the given name and every slot
 * set to Comfort.
 */
namespace Common
{
    public class WeekProfileFactory : IWeekProfileFactory
    {
        public IWeekProfile Create(string name)
        {
            return new WeekProfile(name);
        }
    }
}
