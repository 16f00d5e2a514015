/*
 * Byte-coded state of sent support: whether some was sent and whether more is allowed. NotSet is
 * 0.
 */
namespace SimulationShared.Support
{
  public enum ESupportSentState : byte
  {
    NotSet=0x00,
    NoneSentNoneAllowed=0x01,
    NoneSentMoreAllowed = 0x02,
    SomeSentNoneAllowed = 0x03,
    SomeSentMoreAllowed = 0x04
  }
}
