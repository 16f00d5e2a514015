/*
 * Kinds of links a message can carry. They are numbered 0 to 12, and StoryMessage sits apart at
 * 100.
 */
namespace SimulationShared
{
	public enum EMessageLinkType
	{
		CombatReport = 0,
    SharedCombatReport = 1,
		GotoCoordinate = 2,
		AllianceInvite = 3,
		OpenAlliance = 4,
		OpenPlayerBase = 5,
		OpenNpcBase = 6,
		PlayerSwitchedServer = 7,
		PoiChange = 8,
    SuperWeaponReportOld = 9,
    SuperWeaponCharged = 10,
    OpenPoi = 11,
    SuperWeaponReport = 12,
    StoryMessage = 100
    
	}
}
