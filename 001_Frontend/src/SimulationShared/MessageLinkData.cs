/*
 * Holds the link type of a link message and rebuilds typed link data from its comma-separated text
 * form. The first field is the numeric link type, and the remaining fields go to the matching
 * subclass. ReplaceEscapedDelimiter lets subclasses turn '|' in a field back into ',', since a raw
 * comma would split the field.
 */
using System;
using System.Linq;

namespace SimulationShared
{
    public class MessageLinkData
    {
        public EMessageLinkType Type { get; private set; }

        public MessageLinkData(EMessageLinkType _type)
        {
            Type = _type;
        }

        public static MessageLinkData Deserialize(string _data)
        {
            // Example: "7,42,Bob" splits into ["7","42","Bob"], giving type 7 and subdata
            // ["42","Bob"]. A null string throws NullReferenceException here.
            string[] dataItems = _data.Split(",".ToCharArray()); //{1,PlayerId,SenderName} could be different if we have subclasses
            int type;
            // An empty or non-numeric first field, such as "" or "x,1", fails TryParse and goes to
            // the parse error.
            if(int.TryParse(dataItems[0], out type))
            {
                string[] subdata = dataItems.Skip(1).ToArray();
 
                // Any int casts to the enum, so numbers with no case, and StoryMessage, reach
                // default and throw.
                switch ((EMessageLinkType)type)
                {
                    case EMessageLinkType.CombatReport:
                        return new CombatReportMessageLinkData(EMessageLinkType.CombatReport, subdata);
                    case EMessageLinkType.SharedCombatReport:
                        return new CombatReportMessageLinkData(EMessageLinkType.SharedCombatReport, subdata);
                    case EMessageLinkType.GotoCoordinate:
                        return new GotoCoordinateMessageLinkData(subdata);
                    case EMessageLinkType.AllianceInvite:
                        return new AllianceMessageLinkData(EMessageLinkType.AllianceInvite, subdata);
                    case EMessageLinkType.OpenAlliance:
                        return new AllianceMessageLinkData(EMessageLinkType.OpenAlliance, subdata);
					case EMessageLinkType.OpenPlayerBase:
						return new OpenPlayerBaseMessageLinkData(subdata);
					case EMessageLinkType.OpenNpcBase:
						return new OpenNpcBaseMessageLinkData(subdata);
					case EMessageLinkType.OpenPoi:
						return new OpenPoiMessageLinkData(subdata);
					case EMessageLinkType.PlayerSwitchedServer:
						return new PlayerSwitchedServerLinkData(subdata);
					case EMessageLinkType.PoiChange:
						return new PoiChangeMessageLinkData(subdata);
					case EMessageLinkType.SuperWeaponReportOld:
						return new SuperWeaponReportOldMessageLinkData(subdata);
					case EMessageLinkType.SuperWeaponCharged:
						return new SuperWeaponChargedMessageLinkData(subdata);
					case EMessageLinkType.SuperWeaponReport:
						return new SuperWeaponReportMessageLinkData(subdata);
                    default:
                        throw new Exception(String.Format("Missing MessageLinkType: {0} / content: {1}", type, _data));
                }
            }
            else
            {
                throw new Exception(String.Format("Error parsing MessageLinkData / content: {0}", _data));
            }
        }

        protected static string ReplaceEscapedDelimiter(string _sValue)
        {
            // Null, empty and whitespace-only values come back as given; otherwise "a|b" becomes
            // "a,b".
            if(string.IsNullOrWhiteSpace(_sValue))
            {
                return _sValue;
            }
            return _sValue.Replace("|", ",");
        }
    }
}
