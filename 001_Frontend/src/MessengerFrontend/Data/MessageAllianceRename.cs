/*
 * Builds the rename notice from content "oldName,newName" and credits the rename to the sender
 * name in the raw message data; the fields are not checked, so both must be present.
 */
using SyraLin.Localization;

namespace MessengerFrontend.Data
{
    public class MessageAllianceRename : Message
    {
        public string AllianceOldName;
        public string AllianceNewName;

        public MessageAllianceRename(Messenger.MessageData _data) : base(_data)
        {
            var sAlliances = _data.Content.Split(",".ToCharArray());

            AllianceOldName = sAlliances[0];
            AllianceNewName = sAlliances[1];

            Content = Localization.TranslateFormat("Messenger_ChannelInfoAllianceRename", _data.SenderName, AllianceOldName, AllianceNewName);
        }
    }
}
