/*
 * Outcomes of saving a component's settings: Ok on success, otherwise the one reason the save was
 * refused.
 */
namespace Common.Enums
{
    public enum SaveComponentResult
    {
        Ok,
        ZoneAlreadyPopulatedByOtherComponents,
        ZoneAlreadyHasAThermostat,
        NameInvalid,
        SpinnerItemSelectedInvalid,
        OutsideChangableRange,
        TooLong,
        DeviceReadOnly,
        DeviceOffline,
        TooManyComponentsInZone,
        TooManyOnOffComponent
    }
}
