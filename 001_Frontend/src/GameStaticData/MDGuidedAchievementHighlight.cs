/*
 * Base record for one highlight in a guided-achievement step, holding the highlight kind and an
 * optional camp-variation condition; subclasses fix the kind through the protected constructor and
 * add their own target fields.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    public class MDGuidedAchievementHighlight
    {
        [XmlIgnore]
        public EGuidedAchievementHighlightType HighlightType;

        [DefaultValue(EHighlightCondition.None)]
        public EHighlightCondition HighlightCondition;

        [DefaultValue(ENPCCampUnitVariation.None)]
        public ENPCCampUnitVariation NPCCampUnitVariation;

        protected MDGuidedAchievementHighlight(EGuidedAchievementHighlightType _eHighlight)
        {
            HighlightType = _eHighlight;
        }

        public enum EHighlightCondition
        {
            None,
            CampVariation
        }
    }
}
