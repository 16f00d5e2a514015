/*
 * Step condition on the active view mode, with extra filters for fuel rods, level range, camp
 * type, attack range, conquerable forts and distance; the constructor tags it CurrentViewMode.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("CurrentViewMode")]
    public class MDGuidedAchievementStepConditionCurrentViewMode : MDGuidedAchievementStepCondition
    {
        [DefaultValue(EViewMode.Any)]
        public EViewMode ViewMode = EViewMode.Any;
        
        [DefaultValue(false)]
        public bool HasBetterFuelRodCheck;

        [DefaultValue(false)]
        public bool LevelOffsetsAbsolute;

        [DefaultValue(0)]
        public int MinLevel;

        [DefaultValue(0)]
        public int MaxLevel;
        
        /// <summary>
        /// Starts at OwnBase through its initializer, matching its DefaultValue, so omitting it in
        /// XML keeps OwnBase.
        /// </summary>
        [DefaultValue(EAvmRegionObjectType.OwnBase)]
        public EAvmRegionObjectType CampType = EAvmRegionObjectType.OwnBase;
        
        [DefaultValue(EAttackRangeCheck.Any)]
        public EAttackRangeCheck CheckIfInAttackRange;

        [DefaultValue(false)]
        public bool IsConquerableFort;
        
        [DefaultValue(0)]
        public double Range;
        
        /// <summary>
        /// Defaults to LessOrEqual, the reverse of the GreaterOrEqual default the other comparisons
        /// in these conditions use.
        /// </summary>
        [DefaultValue(ENumericComparisonType.LessOrEqual)]
        public ENumericComparisonType RangeComparisionType = ENumericComparisonType.LessOrEqual;
        
        public MDGuidedAchievementStepConditionCurrentViewMode()
            : base(EGuidedAchievementStepConditionType.CurrentViewMode)
        {}

        public enum EViewMode
        {
            /// <summary>
            /// Any is zero and the DefaultValue, so a condition that leaves ViewMode out reads back
            /// as Any.
            /// </summary>
            Any,
            Default,
            BaseOwnBase,
            VisitBase,
            BaseScout,
            CombatAttack,
            CombatSpectate,
            MoveBase,
            BaseNotOwn,
        }
    }
}
