/*
 * Supplies the object-in-range achievement condition in two forms that take the same nine search
 * parameters. GetObjectInRange returns the condition directly. GetObjectInRangeAsync returns
 * nothing and delivers the same condition type through a callback.
 */
using System;
using Frontend.View;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStaticData;

namespace Frontend.Achievements.StepConditions
{
    public interface IAchievementDataProviderRegionObjectInRange
    {
        /// <summary>
        /// The result arrives only through _asyncCallback, so callers have to act on it inside the
        /// callback rather than after this call returns.
        /// </summary>
        void GetObjectInRangeAsync(int _iRange, int _iNumRequired, EAvmRegionObjectType _campType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, EResourceType _eResourceType, bool _bHasNotBeenAttackedBefore, ERegionObjectCheckDirection _eSearchDirection, Action<MDGuidedAchievementStepConditionRegionObjectInRange> _asyncCallback);
        MDGuidedAchievementStepConditionRegionObjectInRange GetObjectInRange(int _iRange, int _iNumRequired, EAvmRegionObjectType _campType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, EResourceType _eResourceType, bool _bHasNotBeenAttackedBefore, ERegionObjectCheckDirection _eSearchDirection);
    }
}
