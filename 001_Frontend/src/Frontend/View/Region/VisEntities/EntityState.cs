/*
 * Visual state of a region entity. None is 0, and the other members name attack, damage or
 * protection states.
 */
namespace Frontend.View.Region.VisEntities
{
    public enum EntityState
    {
        None,

        UnderAttack,
        Damaged,
        Protected,
        NewbieProtected,
        RecentlyAttacked,
    }
}
