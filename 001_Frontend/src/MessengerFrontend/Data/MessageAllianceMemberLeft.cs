/*
 * Builds the member-left notice from content "id,name"; the parsed id only gates the text, which
 * names the player the same way for every reader.
 */
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceMemberLeft : Message
    {
        public long PlayerId;
        public string PlayerName;

        public MessageAllianceMemberLeft(Messenger.MessageData _data) : base(_data)
        {
            var sPlayer = _data.Content.Split(",".ToCharArray());

            PlayerName = sPlayer[1];
            if (long.TryParse(sPlayer[0], out PlayerId))
            {
                Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberLeft", PlayerName);
            }
        }
    }
}
