/*
 * Builds a notice that a super weapon is charged. It names the weapon only for the Nuke type; any
 * other type leaves the name empty in the text. ButtonText is cleared to null.
 */
using GameStaticData;
using SyraLin.Localization;
using SimulationShared;

namespace MessengerFrontend.Data
{
    public class MessageSuperWeaponCharged : MessageLink
    {
        public MessageSuperWeaponCharged(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as SuperWeaponChargedMessageLinkData;

            string weaponName = "";
            switch (linkData.PoiType)
            {
                case EPointOfInterestType.Nuke:
                    weaponName = Localization.DynamicTranslate(GameStaticData.MDMain.Instance.Nuke.Visuals.Name);
                    break;
                default:
                    break;
            }

            Content = Localization.TranslateFormat("POI:SuperWeapon {0} charged", weaponName);

            ButtonText = null;
        }
    }
}
