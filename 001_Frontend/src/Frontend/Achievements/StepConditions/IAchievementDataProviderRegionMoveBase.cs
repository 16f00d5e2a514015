using Frontend.Achievements.StepConditions.StepChecker;
using Frontend.Authentication;
using Frontend.View;
using Frontend.View.Base.Layers;
using Frontend.View.Base.Rooms;
using Frontend.View.Base.VisEntities;
using Frontend.View.Continent.Layers;
using Frontend.View.Continent.Rooms;
using Frontend.View.Continent.VisEntities;
using Frontend.View.Continent.Worlds;
using Frontend.View.Region.Rooms;
using GameState;
using GameState.StepEntities;
using GameStaticData;
using MagmaEngine.Collision;
using MagmaEngine.FrameWork;
using SyraLin.Math;
using ViewModel;

namespace Frontend.Achievements.StepConditions
{
    /// <summary>
    /// Supplies the base-move state that a guided achievement step checks against its condition.
    /// </summary>
    public interface IAchievementDataProviderRegionMoveBase
    {
        /// <summary>
        /// Takes the step's condition and returns a condition object that carries the current
        /// move-base state.
        /// </summary>
        MDGuidedAchievementStepConditionRegionMoveBase GetMoveBaseState(MDGuidedAchievementStepConditionRegionMoveBase _condition);
    }
}
