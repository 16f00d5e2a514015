/*
 * Actions offered in the messenger's player context menu.
 */
namespace MessengerFrontend {
  public enum EMessengerContextAction {
    None,
    Cancel,
    PlayerInfo,
    Message,
    Show,
    AddFriend,
    RemoveFriend,
    Ignore,
    Unignore
  }
}
