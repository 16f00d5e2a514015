/*
 * Describes a point of interest that the reader's side conquered or lost. It first looks up the
 * POI type, the POI itself and the super weapon tied to that type in the static data. It then
 * picks a format string from four things: the message type, whether this POI is the first or last
 * of its type, whether the production time changed, and whether another alliance is named. Every
 * path ends by setting the same go-here button label.
 */
using SimulationShared;
using SyraLin.Localization;
using GameStaticData;

namespace MessengerFrontend.Data
{
    public class MessagePoiChange : MessageLink
    {
        public MessagePoiChange(Messenger.MessageData _data) : base(_data)
        {
            var linkData = LinkData as PoiChangeMessageLinkData;

            // The three lookups run before the switch, and the super weapon key is read from type,
            // so even the default branch needs the POI type to resolve.
            GameStaticData.MDPointOfInterestTypeData type = GameStaticData.MDMain.Instance.PointOfInterestTypes.GetByKey(linkData.PoiType);
            GameStaticData.MDPointOfInterest poi = GameStaticData.MDMain.Instance.PointsOfInterestsStatic.GetById(linkData.MdId);
            MDSuperWeapon superWeaponMd = MDMain.Instance.SuperWeapons.GetByKey(type.SuperWeaponType);

            switch (linkData.PoiMessageType)
            {
                case PoiChangeMessageLinkData.EPoiMessageType.Conquered:
                    // For the first or last POI of its type, the text gives the total production
                    // time. The value is multiplied by 60 before FormatSeconds, so it is held in
                    // minutes; 90 becomes 5400 seconds.
                    if (linkData.FirstOrLastOfType)
                    {
                        Content = Localization.TranslateFormat("POI:Conquered {0} level {1}, {2} ready in {3}",
                            poi.Name, linkData.Level, Localization.DynamicTranslate(superWeaponMd.Visuals.Name), Time.FormatSeconds(linkData.ProductionTimeTotal * 60));
                    }
                    else
                    {
                        //with time impact
                        if (linkData.ProductionTimeChange == 0)
                        {
                            // A zero change means this conquest did not move the production time,
                            // so the super weapon is not named at all.
                            Content = Localization.TranslateFormat("POI:Conquered {0} level {1}", poi.Name, linkData.Level);
                        }
                        else
                        {
                            // A nonzero change is shown as a reduction, in the same
                            // minutes-to-seconds units as the total time.
                            Content = Localization.TranslateFormat("POI:Conquered {0} level {1}, {2} time reduced by {3}",
                                poi.Name, linkData.Level, Localization.DynamicTranslate(superWeaponMd.Visuals.Name), Time.FormatSeconds(linkData.ProductionTimeChange * 60));
                        }
                    }
                    break;
                case PoiChangeMessageLinkData.EPoiMessageType.Lost:
                    // For the first or last POI of its type, the text reports that production is
                    // canceled and gives no time. Each pair of branches below names the winner
                    // only when OtherAllianceName is not null, empty or whitespace.
                    if (linkData.FirstOrLastOfType)
                    {
                        if (!string.IsNullOrWhiteSpace(linkData.OtherAllianceName))
                        {
                            Content = Localization.TranslateFormat("POI:Lost {0} level {1} to {2}, {3} production canceled",
                                poi.Name, linkData.Level, linkData.OtherAllianceName, Localization.DynamicTranslate(superWeaponMd.Visuals.Name));
                        }
                        else
                        {
                            Content = Localization.TranslateFormat("POI:Lost {0} level {1}, {2} production canceled",
                                poi.Name, linkData.Level, Localization.DynamicTranslate(superWeaponMd.Visuals.Name));
                        }
                    }
                    else
                    {
                        //with time impact
                        if (linkData.ProductionTimeChange == 0)
                        {
                            // With no time change, the text states there is no impact on the
                            // weapon.
                            if (!string.IsNullOrWhiteSpace(linkData.OtherAllianceName))
                            {
                                Content = Localization.TranslateFormat("POI:Lost {0} level {1} to {2}, no impact on {3}",
                                    poi.Name, linkData.Level, linkData.OtherAllianceName, Localization.DynamicTranslate(superWeaponMd.Visuals.Name));
                            }
                            else
                            {
                                Content = Localization.TranslateFormat("POI:Lost {0} level {1}, no impact on {2}",
                                    poi.Name, linkData.Level, Localization.DynamicTranslate(superWeaponMd.Visuals.Name));
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(linkData.OtherAllianceName))
                            {
                                // A nonzero change is shown as an increase, the mirror of the
                                // reduction on conquest, again converted from minutes to seconds.
                                Content = Localization.TranslateFormat("POI:Lost {0} level {1} to {2}, {3} time increased by {4}",
                                    poi.Name, linkData.Level, linkData.OtherAllianceName, Localization.DynamicTranslate(superWeaponMd.Visuals.Name), Time.FormatSeconds(linkData.ProductionTimeChange * 60));
                            }
                            else
                            {
                                Content = Localization.TranslateFormat("POI:Lost {0} level {1}, {2} time increased by {3}",
                                    poi.Name, linkData.Level, Localization.DynamicTranslate(superWeaponMd.Visuals.Name), Time.FormatSeconds(linkData.ProductionTimeChange * 60));
                            }
                        }
                    }
                    break;
                default:
                    // Any other message type gets fixed, untranslated text, but it still gets the
                    // button label below.
                    Content = "Unknown POI change type";
                    break;
            }

            // This is set after the switch, so every case, the default included, gets the same
            // button text.
            ButtonText = Localization.Translate("Messenger_PoiGoHereButton");
        }
    }
}
