/*
 * Builds a super weapon report with a headline and body. The weapon is named only for the Nuke
 * type. The report type chooses between launched and hit wording, and ButtonText is set to an
 * empty string.
 */
using GameStaticData;
using SyraLin.Localization;
using SimulationShared;

namespace MessengerFrontend.Data
{
    public class MessageSuperWeaponReport : MessageLink
    {
        public MessageSuperWeaponReport(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as SuperWeaponReportMessageLinkData;

            string weaponName = "";
            switch (linkData.PoiType)
            {
                case EPointOfInterestType.Nuke:
                    weaponName = Localization.DynamicTranslate(GameStaticData.MDMain.Instance.Nuke.Visuals.Name);
                    break;
                default:
                    break;
            }

            // Only NukeImpact picks the launched texts, with the weapon name and level. Every
            // other report type falls to the hit texts, which add TargetPlayerName as a third
            // argument.
            if (linkData.ReportType == EReportType.NukeImpact)
            {
                Headline = Localization.Translate("Messenger_SuperWeapon launched");
                Content = Localization.TranslateFormat("Messenger_SuperWeapon launched content",
                    weaponName, linkData.NukeLevel);
            }
            else
            {
                Headline = Localization.Translate("Messenger_SuperWeapon hit");
                Content = Localization.TranslateFormat("Messenger_SuperWeapon hit content",
                    weaponName, linkData.NukeLevel, linkData.TargetPlayerName);
            }

            // Empty string here, where the charged notice sets null.
            ButtonText = "";
        }
    }
}
