/*
 * Icons a zone can show. They are grouped into week program states with lock variants, override
 * states, set-point energy icons in several sizes and colours, and single override and boost icons
 * by colour.
 */
namespace Common
{
    public enum ZoneIcon
    {
        WeekProgramEco,
        WeekProgramComfort,
        WeekProgramAway,
        WeekProgramOff,
        WeekProgramEcoLock,
        WeekProgramComfortLock,
        WeekProgramAwayLock,
        WeekProgramOffLock,
        OverrideEco,
        OverrideComfort,
        OverrideAway,
        OverrideOff,
        SetPointsEnergySmallOrange,
        SetPointsEnergyMediumOrange,
        SetPointsEnergyLargeOrange,
        SetPointsEnergySmallBlue,
        SetPointsEnergyMediumBlue,
        SetPointsEnergyLargeBlue,
        SetPointsEnergySmallFlame,
        SetPointsEnergyLargeFlame,
        OverrideOrange,
        OverrideBlue,
        OverrideFlame,
        BoostOrange
    }
}
