/*
 * Step condition on placing a building, naming a building id and a placement mode; the constructor
 * tags it BaseBuildingPlacementState.
 */
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("BaseBuildingPlacementState")]
    public class MDGuidedAchievementStepConditionBaseBuildingPlacementState : MDGuidedAchievementStepCondition
    {
        public int MDBuildingId;
        
        /// <summary>
        /// New is member 2, not the enum's zero, so the initializer makes an omitted element read
        /// back as New.
        /// </summary>
        [System.ComponentModel.DefaultValue(EPlacementMode.New)]
        public EPlacementMode PlacementMode = EPlacementMode.New;

        public MDGuidedAchievementStepConditionBaseBuildingPlacementState()
            : base(EGuidedAchievementStepConditionType.BaseBuildingPlacementState)
        {}

        public enum EPlacementMode
        {
            None,
            Any,
            New,
            Move
        }

    } 
}
