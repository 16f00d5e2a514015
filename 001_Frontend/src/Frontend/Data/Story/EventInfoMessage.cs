/*
 * Message subtype for story info entries, preset to the Info view type.
 */
using MessengerFrontend.Data;

namespace Frontend.Data.Story
{
    public class EventInfoMessage : Message
    {
        public EventInfoMessage()
        {
            ViewType    = EMessageViewType.Info;
        }
    }
}
