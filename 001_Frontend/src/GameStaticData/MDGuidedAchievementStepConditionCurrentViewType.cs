/*
 * Step condition naming a view type; the constructor tags it CurrentViewType.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("CurrentViewType")]
    public class MDGuidedAchievementStepConditionCurrentViewType : MDGuidedAchievementStepCondition
    {
        [DefaultValue(EViewType.Any)]
        public EViewType ViewType = EViewType.Any;

        public MDGuidedAchievementStepConditionCurrentViewType()
            : base(EGuidedAchievementStepConditionType.CurrentViewType)
        {}

        public enum EViewType
        {
            /// <summary>
            /// Unlike most enums here, None precedes Any, so zero is None and the initializer is
            /// needed to start at Any.
            /// </summary>
            None,
            Any,
            Base,
            Region,
            Combat,
            Continent,
        }
    }
}
