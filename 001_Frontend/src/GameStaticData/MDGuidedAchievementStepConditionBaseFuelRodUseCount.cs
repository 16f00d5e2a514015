/*
 * Step condition comparing a fuel-rod use count against Amount with ComparisonType, which starts
 * at GreaterOrEqual and is left out of XML while unchanged.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("BaseFuelRodUseCount")]
    public class MDGuidedAchievementStepConditionBaseFuelRodUseCount : MDGuidedAchievementStepCondition
    {
        [DefaultValue(0)]
        public int Amount;

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionBaseFuelRodUseCount()
            : base(EGuidedAchievementStepConditionType.BaseFuelRodUseCount)
        {}
    }
}
