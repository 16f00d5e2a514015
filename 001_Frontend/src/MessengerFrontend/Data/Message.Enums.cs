/*
 * Read state of a message, with Invalid as default, and how its entry is shown.
 */
using SyraLin.Display;

namespace MessengerFrontend.Data
{
	public enum EMessageReadStatus
	{
		Invalid = 0,
		Pending,
		Read,
		Unread
	}

	public enum EMessageViewType
	{
		Me,
		Other,
		Info,
		Report,
		StoryEvent,
		NewsInfo,
		Hidden
	}
}
