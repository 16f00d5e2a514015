/*
 * Byte-coded relation to another player: friend (0) or ignored (1).
 */
namespace Messenger.Shared
{
  public enum EPlayerRelationType : byte
  {
    Friend,
    Ignore
  }
}
