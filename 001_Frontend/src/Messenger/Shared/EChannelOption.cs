/*
 * Per-channel options: unread counter, notification bubbles and push notifications.
 */
namespace Messenger.Shared
{
	public enum EChannelOption
	{
		IncreaseNewCounter,
		ShowNotification,
        PushNotifications,
	}
}
