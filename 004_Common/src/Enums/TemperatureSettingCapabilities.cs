/*
 * Says whether a temperature setting applies to all, some or none of the components concerned.
 */
namespace Common.Enums
{
    public enum TemperatureSettingCapabilities
    {
        CanSetForAllComponents,
        CanSetForSomeComponents,
        CanSetForNoComponents,
    }
}
