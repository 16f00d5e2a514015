/*
 * Builds an alliance-invite link message with a translated button label, and text naming the
 * alliance and the time left, counted 48 hours from the send time.
 */
using SimulationShared;
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceInvite : MessageLink
    {
        public MessageAllianceInvite(Messenger.MessageData _data) : base(_data)
        {
            // LinkData must be an AllianceMessageLinkData; for any other type the as cast gives
            // null and reading AllianceName throws.
            var linkData = LinkData as AllianceMessageLinkData;

            ButtonText = Localization.Translate("Messenger_LinkAllianceInviteButtonText");
            Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceInvite", linkData.AllianceName, Time.FormatRemainingInterval(SendTime, SendTime.AddHours(48)));
        }
    }
}
