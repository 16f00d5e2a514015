/*
 * Step condition on what is selected in the base view: a selected-or-not flag plus filters on
 * target type, upgradeability, construction state and building id, tagged BaseCurrentSelection by
 * its constructor.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("BaseCurrentSelection")]
    public class MDGuidedAchievementStepConditionBaseCurrentSelection : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// True is both initial value and DefaultValue, so only false is written to XML.
        /// </summary>
        [DefaultValue(true)]
        public bool IsSelected = true;

        [DefaultValue(EBaseSelectionTargetType.Any)]
        public EBaseSelectionTargetType SelectionTargetType;

        [DefaultValue(EBaseSelectionUpgradeability.Any)]
        public EBaseSelectionUpgradeability Upgradeability;

        /// <summary>
        /// Shares the construction-state enum of the building construction condition.
        /// </summary>
        [DefaultValue(MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState.Any)]
        public MDGuidedAchievementStepConditionBaseBuildingConstructionState.EBuildingConstructionState BuildingConstructionState;
            
        /// <summary>
        /// -1 is both initial value and DefaultValue, so it is omitted when writing and restored by
        /// the initializer when reading.
        /// </summary>
        [DefaultValue(-1)]
        public int MDBuildingId = -1;

        public MDGuidedAchievementStepConditionBaseCurrentSelection()
            : base(EGuidedAchievementStepConditionType.BaseCurrentSelection)
        { }

        public enum EBaseSelectionTargetType
        {
            Any,
            None,

            BuildingAny,
            Building,

            ObstacleAny,
            ObstacleBoulder,
            ObstacleRock,
            ObstacleMud,
            ObstacleThornHedge,

            ObstacleSpawnHatch,

            TransporterOffense,
            TransporterOffenseAssaultSquad,
            TransporterOffenseEmpty,
            TransporterDefense,
        }
    }
}
