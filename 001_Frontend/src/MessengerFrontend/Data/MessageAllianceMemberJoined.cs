/*
 * Builds the member-joined notice from content "id,name", using second-person text when the
 * joining player is the reader and naming the player otherwise.
 */
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceMemberJoined : Message
    {
        public long PlayerId;
        public string PlayerName;

        public MessageAllianceMemberJoined(Messenger.MessageData _data) : base(_data)
        {
            var sPlayer = _data.Content.Split(",".ToCharArray());

            PlayerName = sPlayer[1];
            // The name is stored before the id is parsed, so it is set even when parsing fails and
            // Content stays as the base left it; fewer than two fields throws.
            if (long.TryParse(sPlayer[0], out PlayerId))
            {
                if (PlayerId == MessengerWindow.OwnPlayerId)
                {
                    Content = Localization.Translate("Messenger_ChannelInfoAllianceMemberJoinedYou");
                }
                else
                {
                    Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberJoined", PlayerName);
                }
            }
        }
    }
}
