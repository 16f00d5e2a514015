/*
 * Region NPC camp kinds, numbered implicitly from GrindCamp = 0 to BossCamp = 5.
 */
namespace Frontend.View.Region.VisEntities
{
    public enum ENPCCampType
    {
        GrindCamp,
        ProgressCamp,
        SpeedupCamp,
        CounterAttackCamp,
        ItemCamp,
        BossCamp
    }
}
