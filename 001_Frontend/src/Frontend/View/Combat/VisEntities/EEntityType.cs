/*
 * Kinds of combat view entity, from units and formations to ruins. Unit is 0 and the default.
 */
namespace Frontend.View.Combat.VisEntities
{
    public enum EEntityType
    {
        Unit,
        UnitFormation,
        Projectile,
        Resource,
        Wall,
        EffectTacticalWeapon,
        EvacuationTransporter,
        Ruin,
    }
}
