/*
 * Builds the text of a player-base link message: LinkData is read as
 * OpenPlayerBaseMessageLinkData, and its player name and HQ level fill a translated message beside
 * a translated button label.
 */
using SimulationShared;
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageOpenPlayerBase : MessageLink
    {
        public MessageOpenPlayerBase(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as OpenPlayerBaseMessageLinkData;

            ButtonText = Localization.Translate("Messenger_OpenPlayerBaseLinkButton");
            Content = Localization.TranslateFormat("Messenger_OpenPlayerBaseLinkMessage", linkData.PlayerName, linkData.PlayerHQLevel);
        }
    }
}
