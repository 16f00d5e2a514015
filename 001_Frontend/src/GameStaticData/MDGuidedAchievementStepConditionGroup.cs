/*
 * Wraps step conditions under the StepGroup XML name. The list starts empty, so a group with no
 * steps gives an empty list, not null.
 */
using System.Collections.Generic;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("StepGroup")]
public class MDGuidedAchievementStepConditionGroup
{
    public List<MDGuidedAchievementStepCondition> Steps = new List<MDGuidedAchievementStepCondition>();
    
    public MDGuidedAchievementStepConditionGroup()
    {}
}
}//namespace GameStaticData
