/*
 * Contract for supplying the move-base achievement condition: GetMoveBaseState takes a condition
 * and returns a condition of the same type.
 */
using Frontend.View;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStaticData;
using SyraLin.Math;

namespace Frontend.Achievements.StepConditions
{
    public interface IAchievementDataProviderRegionMoveBase
    {
        MDGuidedAchievementStepConditionRegionMoveBase GetMoveBaseState(MDGuidedAchievementStepConditionRegionMoveBase _condition);
    }
}
