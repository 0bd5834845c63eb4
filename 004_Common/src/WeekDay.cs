/*
 * Days of the week starting with Monday, unlike System.DayOfWeek, which starts with Sunday.
 */
namespace Common
{
    public enum WeekDay
    {
        Monday,
        Tuesday,
        Wednesday, 
        Thursday,
        Friday,
        Saturday,
        Sunday
    }
}
