/*
 * Byte-coded achievement states: hidden, running, completed, collected.
 */
namespace SimulationShared
{
  public enum EAchievementState : byte
  {
    Hidden,
    Running,
    Completed,
    Collected,
  }
}
