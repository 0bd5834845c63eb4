/*
 * Kinds of component by role, with thermostats split into numbered heater and wall variants;
 * values follow declaration order from zero.
 */
namespace Common
{
    public enum ComponentType
    {
        Sender,
        Giver,
        OnOff1,
        OnOff2,
        ThermostatHeater1,
        ThermostatHeater2,
        ThermostatHeater3,
        ThermostatWall1,
        ThermostatWall2,
        ThermostatWall3,
        TempCtrlUnit,
        Security,
        Unknown,
        Nobox
    }
}
