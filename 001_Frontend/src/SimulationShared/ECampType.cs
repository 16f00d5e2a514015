/*
 * Byte-coded kinds of camps and map sites, live and ruined, numbered 0x00 to 0x14.
 */
namespace SimulationShared
{
	public enum ECampType : byte
	{
    NPCCampDestroyed = 0x00,

    GrindCamp = 0x01,

    OutpostDestroyed = 0x02, 
    Outpost = 0x03,

    Fort = 0x04,

    ProgressCamp = 0x05,
    SpeedupCamp = 0x06,

    NukePrepare = 0x07,
    NukeCrater = 0x08,
    NewbieZoneCampSpawner = 0x09,
    RuinFort = 0x0A,
    RuinGrindCamp = 0x0B,
    RuinOutpost = 0x0C,
    RuinPlayerBase=0x0D,
    RuinProgressCamp = 0x0E,
    RuinSpeedupCamp = 0x0F,
    CounterAttack = 0x10,
    ItemCamp = 0x11,
    RuinItemCamp = 0x12,
    BossCamp = 0x13,
    RuinBossCamp = 0x14,

    /// <summary>
    /// Deleted (0x63) and None (0xFF) sit apart. Because None is not 0, default(ECampType) is
    /// NPCCampDestroyed.
    /// </summary>
    Deleted=0x63,
    None = 0xFF 
	}
}
