/*
 * Step condition comparing a fuel-rod count, for rods in the Available or Burning state, against
 * Amount using ComparisonType; tagged BaseFuelRodCount.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("BaseFuelRodCount")]
    public class MDGuidedAchievementStepConditionBaseFuelRodCount : MDGuidedAchievementStepCondition
    {
        /// <summary>
        /// Available is member 0, so the field's zero start already matches its DefaultValue
        /// without an initializer.
        /// </summary>
        [DefaultValue(EFuelRodState.Available)]
        public EFuelRodState FuelRodState;

        [DefaultValue(0)]
        public int Amount;

        [DefaultValue(ENumericComparisonType.GreaterOrEqual)]
        public ENumericComparisonType ComparisonType = ENumericComparisonType.GreaterOrEqual;

        public MDGuidedAchievementStepConditionBaseFuelRodCount()
            : base(EGuidedAchievementStepConditionType.BaseFuelRodCount)
        { }

        public enum EFuelRodState
        {
            Available,
            Burning
        }
    }
}
