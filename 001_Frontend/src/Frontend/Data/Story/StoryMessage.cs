/*
 * Story event link message: LinkMessage type from the base, StoryEvent view.
 */
using MessengerFrontend.Data;

namespace Frontend.Data.Story
{
	public class StoryMessage : MessageLink
	{
        public StoryMessage ( ) : base()
		{
			ViewType    = EMessageViewType.StoryEvent;
		}
	}
}
