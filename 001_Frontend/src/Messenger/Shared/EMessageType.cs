/*
 * Byte-coded message kinds. No entry has the value 3, so the values jump from ParticipantLeft (2)
 * to AllianceMemberJoined (4).
 */
namespace Messenger.Shared
{
	public enum EMessageType : byte
	{
		Text = 0,
		ParticipantsAdded = 1,
		ParticipantLeft = 2,
		AllianceMemberJoined = 4,
		AllianceMemberLeft = 5,
		KickedFromAlliance = 6,
		AllianceMemberPromoted = 7,
		AllianceMemberDemoted = 8,
		LinkMessage = 9,
    CombatReport = 10,
    AllianceRelationChanged = 11,
    AllianceRename = 12,
    AllianceDescriptionChanged = 13,
	}
}
