/*
 * Kinds of collect effect by collected item. None is 0 and the default.
 */
namespace Frontend.View.ViewEffects
{
    public enum ECollectEffectType
    {
        None,
        GrindResource,
        ProgressResource,
        SpeedupResource,
        TWResource,
        Premium,
        Coolant,
        XP
    }
}
