/*
 * Builds a link message offering to open an alliance: a translated button label, with text naming
 * the alliance from AllianceMessageLinkData.
 */
using SimulationShared;
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageOpenAlliance : MessageLink
    {
        public MessageOpenAlliance(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as AllianceMessageLinkData;

            ButtonText = Localization.Translate("Messenger_OpenAllianceLinkButton");
            Content = Localization.TranslateFormat("Messenger_OpenAllianceLinkMessage", linkData.AllianceName);
        }
    }
}
