/*
 * Base for step conditions: subclasses set the XML-ignored condition kind through the protected
 * constructor, and Negate is written only when true.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    public class MDGuidedAchievementStepCondition
    {
        [DefaultValue(false)]
        public bool Negate;

        [XmlIgnore]
        public EGuidedAchievementStepConditionType StepConditionType;

        protected MDGuidedAchievementStepCondition(EGuidedAchievementStepConditionType _eStepType)
        {
            StepConditionType = _eStepType;
        }
    }
}
