using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceDescriptionChanged : Message
    {
        public MessageAllianceDescriptionChanged(Messenger.MessageData _data) : base(_data)
        {
            // The sender is the member who changed the description; the new text is not repeated
            // in the channel.
            Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceDescriptionChanged", _data.SenderName);
        }
    }
}
