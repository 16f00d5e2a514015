/*
 * Byte-coded outcome for progress loot: none available, too low, or added.
 */
namespace SimulationShared
{
  public enum EProgressLootReason : byte
  {
    NoneAvailable,
    TooLow,
    Added
  }
}
