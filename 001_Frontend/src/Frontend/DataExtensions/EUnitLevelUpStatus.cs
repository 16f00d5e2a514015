/*
 * Unit level-up status with explicit values. Ok is 0 and the default, and values 1 to 8 each name
 * one other status, from Invalid to UnitUnlockedByConsumable.
 */
using SimulationShared;

namespace Frontend.DataExtensions
{
    public enum EUnitLevelUpStatus
    {
        Ok                              = 0,
        Invalid                         = 1,
        DefenseResearchBuildingMissing  = 2,
        OffenseResearchBuildingMissing  = 3,
        DefenseResearchBuildingTooLow   = 4,
        OffenseResearchBuildingTooLow   = 5,
        UnitReachedMaxLevel             = 6,
        UnitNotUnlocked                 = 7,
        UnitUnlockedByConsumable        = 8,
    }
}
