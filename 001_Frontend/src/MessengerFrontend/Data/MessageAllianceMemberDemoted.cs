/*
 * Turns a comma-separated demotion notice into text worded from the reader's point of view. The
 * content has five fields: acting player id, acting name, demoted player id, demoted name and role
 * id. Content is set only when both ids and the role parse; otherwise it keeps whatever the base
 * constructor gave it.
 */
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceMemberDemoted : Message
    {
        public long PlayerId;
        public string PlayerName;
        public long DemotedPlayerId;
        public string DemotedPlayerName;
        public byte RoleId;

        public MessageAllianceMemberDemoted(Messenger.MessageData _data) : base(_data)
        {
            var sPlayers = _data.Content.Split(",".ToCharArray());
            // Fields sit at fixed positions, so the content needs at least five of them, or
            // indexing position 4 throws; the names are read only after all three numbers parse.
            if (long.TryParse(sPlayers[0], out PlayerId) && long.TryParse(sPlayers[2], out DemotedPlayerId) && byte.TryParse(sPlayers[4], out RoleId))
            {
                DemotedPlayerName = sPlayers[3];
                PlayerName = sPlayers[1];

                string sRole = "";
                // Role ids 0 to 3 map to translated role names; any other id leaves the role text
                // empty in the message.
                switch (RoleId)
                {
                    case 0: sRole = Localization.Translate("Messenger_AllianceRole0"); break;
                    case 1: sRole = Localization.Translate("Messenger_AllianceRole1"); break;
                    case 2: sRole = Localization.Translate("Messenger_AllianceRole2"); break;
                    case 3: sRole = Localization.Translate("Messenger_AllianceRole3"); break;
                }

                // The demoted-player check runs first, so if readers demoted themselves the "you
                // were demoted" wording is the one used.
                if (DemotedPlayerId == MessengerWindow.OwnPlayerId)
                {
                    Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberDemotedYou", PlayerName, sRole);
                }
                else
                {
                    if (PlayerId == MessengerWindow.OwnPlayerId)
                    {
                        Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberYouDemoted", DemotedPlayerName, sRole);
                    }
                    else
                    {
                        Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceMemberDemoted", DemotedPlayerName, sRole, PlayerName);
                    }
                }
            }
        }
    }
}
