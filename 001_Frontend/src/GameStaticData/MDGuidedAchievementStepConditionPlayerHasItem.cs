/*
 * Step condition naming an item id and an Amount, read from XML elements typed PlayerHasItemGuide
 * while its kind is PlayerHasItem.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("PlayerHasItemGuide")]
    public class MDGuidedAchievementStepConditionPlayerHasItem : MDGuidedAchievementStepCondition
    {
        [DefaultValue(0)]
        public int Amount;

        [DefaultValue(-1)]
        public int MDItemId = -1;

        public MDGuidedAchievementStepConditionPlayerHasItem()
            : base(EGuidedAchievementStepConditionType.PlayerHasItem)
        {}
    }
}
