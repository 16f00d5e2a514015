/*
 * Turns a comma-separated promotion notice into text worded from the reader's point of view. The
 * content has five fields: acting player id, acting name, promoted player id, promoted name and
 * role id. Content is set only when both ids and the role parse; otherwise it keeps whatever the
 * base constructor gave it.
 */
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceMemberPromoted : Message
    {
        public long PlayerId;
        public string PlayerName;
        public long PromotedPlayerId;
        public string PromotedPlayerName;
        public byte RoleId;

        public MessageAllianceMemberPromoted(Messenger.MessageData _data) : base(_data)
        {
            var sPlayers = _data.Content.Split(",".ToCharArray());
            // Fields sit at fixed positions, so at least five are needed or indexing position 4
            // throws; the names are read only once all three numbers parse.
            if (long.TryParse(sPlayers[0], out PlayerId) && long.TryParse(sPlayers[2], out PromotedPlayerId) && byte.TryParse(sPlayers[4], out RoleId))
            {
                PromotedPlayerName = sPlayers[3];
                PlayerName = sPlayers[1];

                string sRole = "";
                // Role ids 0 to 3 map to translated role names; any other id leaves the role text
                // empty.
                switch (RoleId)
                {
                    case 0: sRole = Localization.Translate("Messenger_AllianceRole0"); break;
                    case 1: sRole = Localization.Translate("Messenger_AllianceRole1"); break;
                    case 2: sRole = Localization.Translate("Messenger_AllianceRole2"); break;
                    case 3: sRole = Localization.Translate("Messenger_AllianceRole3"); break;
                }

                // The promoted-player check runs first, so if readers promoted themselves the "you
                // were promoted" wording wins.
                if (PromotedPlayerId == MessengerWindow.OwnPlayerId)
                {
                    Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberPromotedYou", PlayerName, sRole);
                }
                else
                {
                    if (PlayerId == MessengerWindow.OwnPlayerId)
                    {
                        Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberYouPromoted", PromotedPlayerName, sRole);
                    }
                    else
                    {
                        Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberPromoted", PromotedPlayerName, sRole, PlayerName);
                    }
                }
            }
        }
    }
}
