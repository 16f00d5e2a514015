/*
 * Step condition with two plain flags and no DefaultValue attributes, so XmlSerializer always
 * writes both; tagged PlayerSupportSent.
 */
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("PlayerSupportSent")]
    public class MDGuidedAchievementStepConditionPlayerSupportSent : MDGuidedAchievementStepCondition
    {
        public bool OwnPlayerIsTarget;

        public bool HasSent;

        public MDGuidedAchievementStepConditionPlayerSupportSent()
            : base(EGuidedAchievementStepConditionType.PlayerSupportSent)
        {}
    }
}
