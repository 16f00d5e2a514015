/*
 * Supplies the supportable-object-in-range achievement condition, either returned directly or
 * delivered through a callback. Both forms take the same six search parameters.
 */
using System;
using Frontend.View;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStaticData;
using Frontend.Data;

namespace Frontend.Achievements.StepConditions
{
    public interface IAchievementDataProviderRegionSupportableObjectInRange
    {
        MDGuidedAchievementStepConditionRegionSupportableObjectInRange GetSupportableObjectInRange(int _iRange, int _iNumRequired, ERegionSearchOwner _eOwner, ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, ERegionObjectCheckDirection _eSearchDirection);
        /// <summary>
        /// The callback is typed Action&lt;MDGuidedAchievementStepConditionRegionObjectInRange&gt;,
        /// the object-in-range condition type, not the supportable-object type that
        /// GetSupportableObjectInRange returns.
        /// </summary>
        void GetSupportableObjectInRangeAsync(int _iRange, int _iNumRequired, ERegionSearchOwner _eOwner, ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, ERegionObjectCheckDirection _eSearchDirection, Action<MDGuidedAchievementStepConditionRegionObjectInRange> _asyncCallback);
    }
}
