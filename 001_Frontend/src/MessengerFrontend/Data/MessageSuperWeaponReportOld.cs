/*
 * Builds a super weapon report from SuperWeaponReportOldMessageLinkData. It uses the same
 * translation keys as MessageSuperWeaponReport but chooses the wording by the IsLaunch flag and
 * reads Level and ImpactedPlayerName. The weapon is named only for the Nuke type.
 */
using GameStaticData;
using SyraLin.Localization;
using SimulationShared;

namespace MessengerFrontend.Data
{
    public class MessageSuperWeaponReportOld : MessageLink
    {
        public MessageSuperWeaponReportOld(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as SuperWeaponReportOldMessageLinkData;

            string weaponName = "";
            switch (linkData.PoiType)
            {
                case EPointOfInterestType.Nuke:
                    weaponName = Localization.DynamicTranslate(GameStaticData.MDMain.Instance.Nuke.Visuals.Name);
                    break;
                default:
                    break;
            }

            // True gives the launched headline and body with the level. False gives the hit texts,
            // which also name the impacted player.
            if (linkData.IsLaunch)
            {
                Headline = Localization.Translate("Messenger_SuperWeapon launched");
                Content = Localization.TranslateFormat("Messenger_SuperWeapon launched content",
                    weaponName, linkData.Level);
            }
            else
            {
                Headline = Localization.Translate("Messenger_SuperWeapon hit");
                Content = Localization.TranslateFormat("Messenger_SuperWeapon hit content",
                    weaponName, linkData.Level, linkData.ImpactedPlayerName);
            }

            ButtonText = "";
        }
    }
}
