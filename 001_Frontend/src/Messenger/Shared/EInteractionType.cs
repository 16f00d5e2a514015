/*
 * Kinds of recorded interactions between players, numbered from 0.
 */
namespace Messenger.Shared
{
	public enum EInteractionType
	{
		WatchedPlayerInfo,
		InvitedToAlliance,
		HasAttackedPlayer,
    HasBeenAttackeByPlayer,
		HasScoutedPlayer,
		MessageContact,
	}
}
