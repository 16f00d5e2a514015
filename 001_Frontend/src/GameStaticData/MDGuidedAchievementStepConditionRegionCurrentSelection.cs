/*
 * Step condition on the current selection in the region view, filtering by object type, resource,
 * loot value, level offsets, supportability, attack range, conquerable forts and distance; tagged
 * RegionCurrentSelection.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("RegionCurrentSelection")]
    public class MDGuidedAchievementStepConditionRegionCurrentSelection : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// True is both start and DefaultValue, so only an explicit false is written.
        /// </summary>
        [DefaultValue(true)]
        public bool IsSelected = true;

        [DefaultValue(EAvmRegionObjectType.Any)]
        public EAvmRegionObjectType SelectionTargetType = EAvmRegionObjectType.Any;

        [DefaultValue(EResourceType.None)]
        public EResourceType ResourceType;

        [DefaultValue(0)]
        public int MinLootValue;
			
        [DefaultValue(false)]
        public bool LevelOffsetsAbsolute;

        [DefaultValue(0)]
        public int MinLevelOffset;

        [DefaultValue(0)]
        public int MaxLevelOffset;

        [DefaultValue(false)]
        public bool IsSupportable;
        
        [DefaultValue(EAttackRangeCheck.Any)]
        public EAttackRangeCheck CheckIfInAttackRange;

        [DefaultValue(false)]
        public bool IsConquerableFort;
        
        [DefaultValue(0)]
        public double Range;

        /// <summary>
        /// LessOrEqual by default, as in the view-mode condition, unlike the GreaterOrEqual default
        /// of the count comparisons.
        /// </summary>
        [DefaultValue(ENumericComparisonType.LessOrEqual)]
        public ENumericComparisonType RangeComparisionType = ENumericComparisonType.LessOrEqual;

        /// <summary>
        /// Written to XML only when true.
        /// </summary>
        [DefaultValue(false)]
        public bool IsForcedFTUE;

        public MDGuidedAchievementStepConditionRegionCurrentSelection()
            : base(EGuidedAchievementStepConditionType.RegionCurrentSelection)
        { }
    }
}
