/*
 * Highlight record naming an on-screen element through an EUIElement choice and an NUIPath string;
 * the parameterless constructor tags the base HighlightType as UIElement, so that kind comes from
 * the C# type and is never read from XML.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("UIElement")]
    public class MDGuidedAchievementHighlightUIElement : MDGuidedAchievementHighlight
    {
        [DefaultValue(EUIElement.None)]
        public EUIElement UIElement;

        public string NUIPath = "";

        public MDGuidedAchievementHighlightUIElement()
            : base(EGuidedAchievementHighlightType.UIElement)
        {
        }

        /// <summary>
        /// Members after an explicit value count up from it, so BaseShopPowerPlantButton is 11,
        /// BaseShopWallButton 16 and CombatUnitBarJeep 123; inserting a member inside such a run
        /// shifts every later number in that run.
        /// </summary>
        public enum EUIElement
        {
            None,
            FullQualifiedNUIElement,
            BaseShopSteelFactoryButton = 10,
            BaseShopPowerPlantButton,
            BaseShopOilRefineryButton,
            BaseShopTrainingCenterButton,
            BaseShopNuclearPowerPlantButton,
            BaseShopDefenseAcademyButton,
            BaseShopWallButton,
            BaseShopDefenseShrapnelCannon = 20,
            ResearchAssaultSquad = 30,
            ResearchGrenadier,
            ResearchAllAffordable = 35,
            ResearchAllUnlocked,
            UnitAssaultSquad = 50,
            UnitGrenadier,
            TabBaseShopBuildings = 71,
            TabBaseShopDefense,
            TabBaseShopOther,
            TabResearchUnit,
            TabReseatchTW,
            AllianceJoinCreate = 100,
            CombatUnitBarAssaultSquad = 120,
            CombatUnitBarGrenadier,
            CombatUnitBarTWGuidedMissile,
            CombatUnitBarJeep,
            ResourceCollectIconGrind = 150,
            InventoryFirstItem = 160,
        }
    }
}
