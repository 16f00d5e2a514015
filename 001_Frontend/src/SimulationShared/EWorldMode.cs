/*
 * Byte-coded world access modes; SpecialSafeGuardCheckRequested sits apart at 99.
 */
namespace SimulationShared
{
  public enum EWorldMode : byte 
  {
    Normal=0,
    NoNewPlayers=1,
    Locked=2,
    SpecialSafeGuardCheckRequested = 99
  }
}
