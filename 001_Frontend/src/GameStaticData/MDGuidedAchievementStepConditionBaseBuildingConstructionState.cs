using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    /// <summary>
    /// Serialized under the element name "BaseBuildingConstructionState".
    /// </summary>
    [XmlType("BaseBuildingConstructionState")]
    public class MDGuidedAchievementStepConditionBaseBuildingConstructionState : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// No DefaultValue: the field is always written, even when 0.
        /// </summary>
        public int MDBuildingId;
        
        [DefaultValue(EBuildingSelection.Any)]
        public EBuildingSelection Selection;

        [DefaultValue(EBuildingConstructionState.Any)]
        public EBuildingConstructionState ConstructionState;

        /// <summary>
        /// No DefaultValue: always written; compared using ComparisonType.
        /// </summary>
        public int Level;

        [DefaultValue(EBuildingPlacement.Any)]
        public EBuildingPlacement BuildingPlacement;

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;
        
        /// <summary>
        /// Initializer 1 matches DefaultValue(1), so an omitted Amount means one building, not
        /// zero.
        /// </summary>
        [DefaultValue(1)]
        public int Amount = 1;

        /// <summary>
        /// Applies to Amount, while ComparisonType applies to Level.
        /// </summary>
        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType AmountComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionBaseBuildingConstructionState()
            : base(EGuidedAchievementStepConditionType.BaseBuildingConstructionState)
        { }

        public enum EBuildingSelection
        {
            Any,
            None,
            All,
            Amount
        }

        public enum EBuildingConstructionState
        {
            Any,
            Complete,
            InConstruction,
            Upgrading,
            InConstructionOrUpgrading
        }

        /// <summary>
        /// The check is always done with an OR
        /// Top4Rows and BelowHQ will just check if the building is in those spots, which means that it doesn take into account the actual count of the building.
        /// If you want to have exactly 6 buildings and 2 of them have to be in spots x, y than you have to describe it in the following:
        /// BaseBuildingConstructionState For MDBuildingId: Amount: 2 Placement Top4Rows  --> at least 2 are on the top 4 rows
        /// BaseBuildingConstructionState For MDBuildingId: Amoung: 2 Placement BelowHQ   --> at least 2 are below the HQ
        /// BaseBuildingConstructionState For MDBuildingId: Amount: 2 Placement Any       --> a total of 2 of the building
        /// 
        /// </summary>
        [Flags]
        public enum EBuildingPlacement
        {
            /// <summary>
            /// Any is 0, so it means no placement bit is set; Top4Rows | BelowHQ gives 3.
            /// </summary>
            Any = 0,
            Top4Rows = 1,
            BelowHQ = 2,
        }
    }
}
