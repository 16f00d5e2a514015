/*
 * Names a region action: an ongoing attack, or the point after an attack, a support or a base
 * move.
 */
using GameState;
using SimulationShared;

namespace Frontend.Data
{
    public enum RegionActiontype
    {
        ActiveAttack,
        AfterAttack,
        AfterSupport,
        AfterBaseMove
    }
}
