using System;
using Frontend.Achievements.StepConditions.StepChecker;
using Frontend.View;
using Frontend.View.Base.Layers;
using Frontend.View.Base.Rooms;
using Frontend.View.Base.VisEntities;
using Frontend.View.Continent.Layers;
using Frontend.View.Continent.Rooms;
using Frontend.View.Continent.VisEntities;
using Frontend.View.Region.Rooms;
using GameState;
using GameState.StepEntities;
using GameStaticData;
using MagmaEngine.Collision;
using MagmaEngine.FrameWork;
using Frontend.Data;
using ViewModel;

namespace Frontend.Achievements.StepConditions
{
    /// <summary>
    /// Region search for objects the player can support, filtered by owner, object type and minimum
    /// player-base level.
    /// </summary>
    public interface IAchievementDataProviderRegionSupportableObjectInRange
    {
        MDGuidedAchievementStepConditionRegionSupportableObjectInRange GetSupportableObjectInRange(int _iRange, int _iNumRequired, ERegionSearchOwner _eOwner, ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, ERegionObjectCheckDirection _eSearchDirection);
        /// <summary>
        /// The callback takes the plain object-in-range condition type, not the supportable variant
        /// that the synchronous method returns.
        /// </summary>
        void GetSupportableObjectInRangeAsync(int _iRange, int _iNumRequired, ERegionSearchOwner _eOwner, ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, ERegionObjectCheckDirection _eSearchDirection, Action<MDGuidedAchievementStepConditionRegionObjectInRange> _asyncCallback);
    }
}
