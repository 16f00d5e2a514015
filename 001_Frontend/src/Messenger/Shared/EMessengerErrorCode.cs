/*
 * Messenger result codes numbered 0 to 11. Success is 0, which is also the default value.
 */
namespace Messenger.Shared
{
	public enum EMessengerErrorCode
	{
		Success = 0,
		Fail = 1,
		InvalidArguments = 2,
		InvalidChannelType = 3,
		UserNotParticipantInChannel = 4,
		UserChannelLimitReached = 5,
		ChannelParticipantLimitReached = 6,
		NoChange = 7,
		SessionInvalid = 8,
		DbOperationFailed = 9,
		BlockedByUser = 10,
		UserMuted = 11
	}
}
