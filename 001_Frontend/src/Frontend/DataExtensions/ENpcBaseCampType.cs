/*
 * NPC camp types with explicit, non-contiguous values: 0 to 8, then 17 to 20, then 98 and 99. A
 * number converted to this enum must be one of these to map to a name.
 */
using SimulationShared;

namespace Frontend.DataExtensions
{
    public enum ENpcBaseCampType
    {
        NPCCampDestroyed     = 0,
        GrindCamp            = 1,
        OutpostDestroyed     = 2,
        Outpost              = 3,
        Fort                 = 4,
        ProgressCamp         = 5,
        SpeedupCamp          = 6,
        NukePrepare          = 7,
        NukeCrater           = 8,
        ItemCamp             = 17,
        RuinItemCamp         = 18,
        BossCamp             = 19,
        RuinBossCamp         = 20,
        MarkedForDelete      = 98,
        Deleted              = 99,
    }
}
