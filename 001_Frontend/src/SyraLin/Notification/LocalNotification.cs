/*
 * Callback that hands over a push token together with its token type.
 */
namespace SyraLin.Notification {
  public delegate void PushTokenMethod(PushTokenType type, string token);

  public enum PushTokenType {
    Unknown, Apple, Google, Microsoft
  }
}
