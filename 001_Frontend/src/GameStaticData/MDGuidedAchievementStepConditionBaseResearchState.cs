/*
 * Step condition on research: which item kind, which state, a level compared with ComparisonType,
 * the combat side and a specific id; the constructor tags it BaseResearchState.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("BaseResearchState")]
    public class MDGuidedAchievementStepConditionBaseResearchState : MDGuidedAchievementStepCondition
    {
        [DefaultValue(EBaseResearchItem.Any)]
        public EBaseResearchItem ResearchItem;

        [DefaultValue(EBaseResearchState.Any)]
        public EBaseResearchState ResearchState;

        [DefaultValue(0)]
        public int Level;

        /// <summary>
        /// Offense is set by the initializer as well as the DefaultValue, so a side left out of the
        /// XML reads back as Offense.
        /// </summary>
        [DefaultValue(ECombatSide.Offense)]
        public ECombatSide CombatSide = ECombatSide.Offense;

        [DefaultValue(-1)]
        public int MDId = -1;

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionBaseResearchState()
            : base(EGuidedAchievementStepConditionType.BaseResearchState)
        { }

        public enum EBaseResearchItem
        {
            /// <summary>
            /// Any comes before None here, so Any is the zero value and the default.
            /// </summary>
            Any,
            None,
            Unit,
            TacticalWeapon,
        }

        public enum EBaseResearchState
        {
            Any,
            Upgrading,
            Finished
        }
    }
}
