/*
 * Combat view mode: attack, spectate, replay or quick attack. None is 0 and the default.
 */
namespace Frontend.View
{
    public enum ECombatMode
    {
        None,
        Attack,
        Spectate,
        Replay,
        QuickAttack,
    }
}
