/*
 * Base view entity kinds. Blank lines group them into buildings, three resource kinds, and the
 * environment objects from EnvironmentObject to Ruin.
 */
namespace Frontend.View.Base.VisEntities
{
    public enum EEntityType
    {
        Building, 

        RessourceSpeedup,
        RessourceProgress,
        RessourceGrind,

        EnvironmentObject,
        Mud,
        Boulder,
        Rock,
        ThornHedge,
        SpawnHatch,
        Ruin,
    }
}
