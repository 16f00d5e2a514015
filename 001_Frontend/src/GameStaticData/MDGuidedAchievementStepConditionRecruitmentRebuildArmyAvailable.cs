/*
 * Step condition holding a CanRebuild flag, always written since it lacks a DefaultValue, and a
 * combat side that starts at Neutral; tagged RecruitmentRebuildArmyAvailable.
 */
using System.ComponentModel;
using System.Xml.Serialization;
namespace GameStaticData
{
    [XmlType("RecruitmentRebuildArmyAvailable")]
    public class MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable : MDGuidedAchievementStepCondition
    {
        public bool CanRebuild;

        [DefaultValue(ECombatSide.Neutral)]
        public ECombatSide CombatSide = ECombatSide.Neutral;

        public MDGuidedAchievementStepConditionRecruitmentRebuildArmyAvailable()
            : base(EGuidedAchievementStepConditionType.RecruitmentRebuildArmyAvailable)
        { }
    }
}
