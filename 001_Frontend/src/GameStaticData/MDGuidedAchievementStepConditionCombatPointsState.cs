/*
 * Step condition on combat points, naming a state from the enum and a combat side; the constructor
 * tags it CombatPointsState.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("CombatPointsState")]
    public class MDGuidedAchievementStepConditionCombatPointsState : MDGuidedAchievementStepCondition
    {
        [DefaultValue(ECombatPointsState.Any)]
        public ECombatPointsState CombatPointsState;

        /// <summary>
        /// Neutral comes from the initializer too, so a side left out of the XML reads back as
        /// Neutral.
        /// </summary>
        [DefaultValue(ECombatSide.Neutral)]
        public ECombatSide CombatSide = ECombatSide.Neutral;
        
        public MDGuidedAchievementStepConditionCombatPointsState()
            : base(EGuidedAchievementStepConditionType.CombatPointsState)
        { }

        public enum ECombatPointsState
        {
            Any,
            NoneAvailable,
            InProduction,
            NotFull,
            Full
        }
    }
}
