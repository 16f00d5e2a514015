/*
 * Builds the text of a point-of-interest link message: LinkData is read as OpenPoiMessageLinkData,
 * and its name and level fill a translated message beside a translated button label.
 */
using SimulationShared;
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageOpenPoi : MessageLink
    {
        public MessageOpenPoi(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as OpenPoiMessageLinkData;

            ButtonText = Localization.Translate("Messenger_OpenPoiLinkButton");
            Content = Localization.TranslateFormat("Messenger_OpenPoiLinkMessage", linkData.PoiName, linkData.Level);
        }
    }
}
