/*
 * Step condition naming a UI window from EUIWindow, optionally with a building id, tagged
 * UIWindowOpen by its constructor.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace GameStaticData
{
    [XmlType("UIWindowOpen")]
    public class MDGuidedAchievementStepConditionUIWindowOpen : MDGuidedAchievementStepCondition
    {
        [DefaultValue(EUIWindow.Any)]
        public EUIWindow UIWindow;

        /// <summary>
        /// -1 is the start value and the DefaultValue, so it is left out when writing and the
        /// initializer restores it when reading.
        /// </summary>
        [DefaultValue(-1)]
        public int MDBuildingId = -1;

        public MDGuidedAchievementStepConditionUIWindowOpen()
            : base(EGuidedAchievementStepConditionType.UIWindowOpen)
        { }

        /// <summary>
        /// Members take implicit values from 0 upward in declaration order, so Any is 0 and the
        /// DefaultValue, and a member inserted mid-list shifts all later numbers; XmlSerializer
        /// writes names, so XML text is unaffected.
        /// </summary>
        public enum EUIWindow
        {
            Any,
            None,
            OffenseUnitSelection,
            DefenseUnitSelection,
            Build,
            OffenseResearchArmy,
            OffenseResearchTW,
            DefenseResearch,
            Achievement,
            BuildingInformationWindow,
            BuildingInformationWindowUpgrade,
            UseFuelRodMenuWindow,
            MeWindow,
            JoinAllianceWindow,
            BuildingFinishConfirmationWindow,
            TooltipCoolantResource,
            AchievementsWindow,
            SupportMenuWinow,
            SupportMenuWinowCustom,
            SupportMenuWinowCustomAutoFill,
            RebuildDefenseArmyConfirmationWindow,
            TechLevelWindow,
            SpeedupConfirmationWindow,
            BuildDefense,
            BuildOther,
            CombatReportWindow,
            AchievementGuideWindow,
            CombatResultWindow,
            CombatPointsConfirmationWindow,
            ReconWindow,
            ReconWindowDetail,
            InventoryWindow,
        }
    }
}
