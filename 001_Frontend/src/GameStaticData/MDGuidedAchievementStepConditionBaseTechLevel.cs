/*
 * Step condition holding a TechLevel and the ComparisonType to apply to it; TechLevel has no
 * DefaultValue, so XmlSerializer always writes it, even at 0.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("BaseTechLevel")]
    public class MDGuidedAchievementStepConditionBaseTechLevel : MDGuidedAchievementStepCondition
    {
        public int TechLevel;

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionBaseTechLevel()
            : base(EGuidedAchievementStepConditionType.BaseTechLevel)
        { }
    }
}
