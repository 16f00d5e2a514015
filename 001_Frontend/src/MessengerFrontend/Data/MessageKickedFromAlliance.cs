/*
 * Builds the kicked-from-alliance notice from content
 * "kickedId,kickedName,allianceId,allianceName". The kicked reader gets personal text naming the
 * sender and the alliance. Everyone else sees only the kicked player's name.
 */
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageKickedFromAlliance : Message
    {
        public string AllianceName;
        public long AllianceId;
        public long KickedPlayerId;
        public string KickedPlayerName;

        public MessageKickedFromAlliance(Messenger.MessageData _data) : base(_data)
        {
            var sData = _data.Content.Split(",".ToCharArray());

            KickedPlayerName = sData[1];
            AllianceName = sData[3];
            // Both names are stored before parsing, so they are set even when an id fails and
            // Content stays as the base left it; four fields are required.
            if (long.TryParse(sData[0], out KickedPlayerId) && long.TryParse(sData[2], out AllianceId))
            {
                if (KickedPlayerId == MessengerWindow.OwnPlayerId)
                {
                    Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberKickedYou", SenderName, AllianceName);
                }
                else
                {
                    Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberKicked", KickedPlayerName);
                }
            }
        }
    }
}
