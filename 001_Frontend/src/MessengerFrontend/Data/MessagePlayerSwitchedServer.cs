/*
 * Builds an info-style notice that a player switched server, naming the player from the link data
 * and setting the view type to Info.
 */
using SyraLin.Localization;
using SimulationShared;

namespace MessengerFrontend.Data
{
    public class MessagePlayerSwitchedServer : MessageLink
    {
        public MessagePlayerSwitchedServer(Messenger.MessageData _data) : base(_data)
        {
            var linkdata = LinkData as PlayerSwitchedServerLinkData;

            Content = Localization.TranslateFormat("Messenger_PlayerSwitchedServer", linkdata.PlayerName);

            ViewType = EMessageViewType.Info;
        }
    }
}
