/*
 * Wraps highlights under the HighlightGroup XML name. The list starts empty, so a group with no
 * entries gives an empty list, not null.
 */
using System.Collections.Generic;

namespace GameStaticData {
[global::System.Xml.Serialization.XmlTypeAttribute("HighlightGroup")]
public class MDGuidedAchievementHighlightGroup
{
    public List<MDGuidedAchievementHighlight> Highlights = new List<MDGuidedAchievementHighlight>();
    
    public MDGuidedAchievementHighlightGroup()
    {}
}
}//namespace GameStaticData
