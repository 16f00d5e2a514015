/*
 * Step condition on resources, chosen by ResourceCondition: a plain resource amount, or the costs
 * of a building level or a research, with fields for the resource, building, research and level
 * and a comparison mode.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("PlayerHasResources")]
    public class MDGuidedAchievementStepConditionPlayerHasResources : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// None is zero and the DefaultValue, so a condition with no ResourceCondition element
        /// reads back as None.
        /// </summary>
        [DefaultValue(EResourceCondition.None)]
        public EResourceCondition ResourceCondition;

        [DefaultValue(EResourceType.None)]
        public EResourceType ResourceType;

        [DefaultValue(0)]
        public int Amount;

        [DefaultValue(0)]
        public int MDBuildingId;

        [DefaultValue(0)]
        public int MDResearchId;

        [DefaultValue(EResearchType.None)]
        public EResearchType ResearchType;


        [DefaultValue(0)]
        public int TargetLevel;

        /// <summary>
        /// GreaterOrEqual as both initializer and DefaultValue keeps written and read values in
        /// step.
        /// </summary>
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionPlayerHasResources()
            : base(EGuidedAchievementStepConditionType.PlayerHasResources)
        {}

        public enum EResourceCondition
        {
            None,
            CheckResourceAmount,
            CheckBuildingLevelCosts,
            CheckResearchCosts
        }

        public enum EResearchType
        {
            None,
            Unit,
            TacticalWeapon,
        }
    }
}
