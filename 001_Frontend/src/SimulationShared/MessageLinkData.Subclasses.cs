/*
 * Turns a message link's string fields into typed data: each subclass constructor receives the
 * already split string array, passes its link type to MessageLinkData, and parses fields by
 * position. Numbers, booleans, GUIDs and enums go through the .NET Parse methods, so a malformed
 * or out-of-range field throws rather than falling back to a default. Several readers accept
 * shorter arrays and fill trailing fields only when enough entries exist, leaving the rest at
 * their default values.
 */
using GameStaticData;
using System;


namespace SimulationShared
{
    /// <summary>
    /// Combat report link; the first seven entries are required and later groups are optional,
    /// gated by the array length.
    /// </summary>
    public class CombatReportMessageLinkData : MessageLinkData
    {
        public Combat.CombatSimulation.ECombatResult CombatResult;
        public string CombatPlayerNameSource;
        public string CombatPlayerNameTarget;
        public System.Guid CombatReportGuid;
        public byte CombatBaseHealthStartPercentTarget;
        public byte CombatBaseHealthPercentTarget;
        public Combat.CombatSetup.ETargetType CombatTargetType;
        public Combat.SimCombatResult.ECombatReportType CombatReportType;
        public ENPCBaseType NpcBaseType;
        public byte TargetTechLevel;
        public bool DedicatedResourcePlunderedCompletely;

        public string TargetAllianceName;
        public string SourceAllianceName;
        public byte SourceTechLevel;
        public long DedicatedResourcePlundered;

        public string TargetOwnerPlayerName;
        public byte TargetOwnerPlayerTechLevel;

        public bool TargetConquered;

        public short IdMDItemLoot;

        public CombatReportMessageLinkData(EMessageLinkType _type, string[] _data)
            : base(_type)
        {
            // Enum.Parse accepts either a member name or its numeric text and throws on an unknown
            // name.
            CombatResult = (Combat.CombatSimulation.ECombatResult)Enum.Parse(typeof(Combat.CombatSimulation.ECombatResult), _data[0]);
            CombatPlayerNameSource = _data[1];
            CombatPlayerNameTarget = _data[2];
            CombatReportGuid = new System.Guid(_data[3]);
            // Index 4 fills CombatBaseHealthPercentTarget, while its Start counterpart only comes
            // from index 7 in longer arrays.
            CombatBaseHealthPercentTarget = byte.Parse(_data[4]);
            CombatTargetType = (Combat.CombatSetup.ETargetType)System.Enum.Parse(typeof(Combat.CombatSetup.ETargetType), _data[5]);
            CombatReportType = (Combat.SimCombatResult.ECombatReportType)Enum.Parse(typeof(Combat.SimCombatResult.ECombatReportType), _data[6]);
            // Optional groups are read cumulatively: a 9-entry array fills indices 7 and 8, 11
            // entries add 9 and 10, 17 add 11 to 16, 18 add TargetConquered and 19 add the loot
            // id. An array of 10 entries reads only up to index 8 and ignores index 9.
            if (_data.Length >= 9)
            {
                CombatBaseHealthStartPercentTarget = byte.Parse(_data[7]);
                NpcBaseType = (ENPCBaseType)Enum.Parse(typeof(ENPCBaseType), _data[8]);
            }

            if (_data.Length >= 11)
            {
                TargetTechLevel = byte.Parse(_data[9]);
                DedicatedResourcePlunderedCompletely = bool.Parse(_data[10]);
            }

            if (_data.Length >= 17)
            {
                TargetAllianceName = _data[11];
                SourceAllianceName = _data[12];
                SourceTechLevel = byte.Parse(_data[13]);
                DedicatedResourcePlundered = long.Parse(_data[14]);
                TargetOwnerPlayerName = _data[15];
                TargetOwnerPlayerTechLevel = byte.Parse(_data[16]);
            }
            if (_data.Length >= 18)
            {
                TargetConquered = bool.Parse(_data[17]);
            }
            if (_data.Length >= 19)
            {
                IdMDItemLoot = short.Parse(_data[18]);
            }
        }
    }

    public class GotoCoordinateMessageLinkData : MessageLinkData
    {
        public int X;
        public int Y;

        /// <summary>
        /// X and Y are the first two entries; any further entries are ignored.
        /// </summary>
        public GotoCoordinateMessageLinkData(string[] _data)
            : base(EMessageLinkType.GotoCoordinate)
        {
            X = int.Parse(_data[0]);
            Y = int.Parse(_data[1]);
        }
    }

    public class AllianceMessageLinkData : MessageLinkData
    {
        public long AllianceId;
        public string AllianceName;

        /// <summary>
        /// The link type comes from the caller, so this class can back more than one link type that
        /// shares an id-then-name layout.
        /// </summary>
        public AllianceMessageLinkData(EMessageLinkType _type, string[] _data)
            : base(_type)
        {
            AllianceId = long.Parse(_data[0]);
            AllianceName = _data[1];
        }
    }

    public class OpenNpcBaseMessageLinkData : MessageLinkData
    {
        public long NpcBaseId;
        public byte Level;
        public byte NPCType;

        /// <summary>
        /// All three fields are numeric; NPCType is kept as a raw byte rather than cast to an enum.
        /// </summary>
        public OpenNpcBaseMessageLinkData(string[] _data)
            : base(EMessageLinkType.OpenNpcBase)
        {
            NpcBaseId = long.Parse(_data[0]);
            Level = byte.Parse(_data[1]);
            NPCType = byte.Parse(_data[2]);
        }
    }

    public class OpenPoiMessageLinkData : MessageLinkData
    {
        public short PoiMdId;
        public string PoiName;
        public byte Level;
        public byte PoiType;

        public OpenPoiMessageLinkData(string[] _data)
            : base(EMessageLinkType.OpenPoi)
        {
            PoiMdId = short.Parse(_data[0]);
            // Only the name goes through the base class's ReplaceEscapedDelimiter; the other
            // string fields in these readers are stored as received.
            PoiName = ReplaceEscapedDelimiter(_data[1]);
            Level = byte.Parse(_data[2]);
            PoiType = byte.Parse(_data[3]);
        }
    }

    public class PlayerSwitchedServerLinkData : MessageLinkData
    {
        public long PlayerId;
        public string PlayerName;

        public PlayerSwitchedServerLinkData(string[] _data)
            : base(EMessageLinkType.PlayerSwitchedServer)
        {
            PlayerId = long.Parse(_data[0]);
            PlayerName = _data[1];
        }
    }

    public class PoiChangeMessageLinkData : MessageLinkData
    {
        /// <summary>
        /// The explicit byte values matter because the constructor casts the parsed byte directly;
        /// a value other than 1 or 2 still casts and yields an undefined enum value.
        /// </summary>
        public enum EPoiMessageType : byte
        {
            Conquered = 1,
            Lost = 2,
        }

        public PoiChangeMessageLinkData.EPoiMessageType PoiMessageType;
        public int MdId;
        public int Level;
        public EPointOfInterestType PoiType;
        public int Coord;
        public bool FirstOrLastOfType;
        public int ProductionTimeTotal;
        public int ProductionTimeChange;
        public string OtherAllianceName;

        public PoiChangeMessageLinkData(string[] _data)
            : base(EMessageLinkType.PoiChange)
        {
            PoiMessageType = (PoiChangeMessageLinkData.EPoiMessageType)byte.Parse(_data[0]);
            MdId = int.Parse(_data[1]);
            Level = int.Parse(_data[2]);
            // PoiType is parsed as a byte and then cast, so this entry must hold the numeric
            // value, not the enum name.
            PoiType = (EPointOfInterestType)byte.Parse(_data[3]);
            Coord = int.Parse(_data[4]);
            FirstOrLastOfType = bool.Parse(_data[5]);
            ProductionTimeTotal = int.Parse(_data[6]);
            ProductionTimeChange = int.Parse(_data[7]);
            OtherAllianceName = _data[8];
        }
    }

    public class SuperWeaponReportOldMessageLinkData : MessageLinkData
    {
        public class ImpactData
        {
            public int ImpactedBases;
            public int ImpactedCamps;
            public int ImpactedOutposts;
            public int ImpactedForts;
            public int ImpactedPoiForts;

            /// <summary>
            /// Reads one impact block and advances the shared offset. An empty entry means no data,
            /// consumes a single slot and leaves all counts at zero; otherwise five consecutive
            /// integers are consumed. For example, starting at offset 12, an empty entry moves the
            /// offset to 13, while a filled one reads entries 12 to 16 and leaves it at 17.
            /// </summary>
            public static ImpactData Deserialize(string[] _data, ref int _offset)
            {
                if (String.IsNullOrEmpty(_data[_offset]))
                {
                    ++_offset;
                    return new ImpactData();
                }
                else
                {
                    return new ImpactData
                    {
                        ImpactedBases = int.Parse(_data[_offset++]),
                        ImpactedCamps = int.Parse(_data[_offset++]),
                        ImpactedOutposts = int.Parse(_data[_offset++]),
                        ImpactedForts = int.Parse(_data[_offset++]),
                        ImpactedPoiForts = int.Parse(_data[_offset++]),
                    };
                }
            }
        }

        public DateTime ImpactTime;
        public short Level;
        public EPointOfInterestType PoiType;
        public int Coord;
        public long AttackerPlayerId;
        public string AttackerPlayerName;
        public short AttackerPlayerLevel;
        public long AttackerAllianceId;
        public string AttackerAllianceName;
        public long ImpactedPlayerId;
        public string ImpactedPlayerName;
        public short ImpactedPlayerLevel;
        public ImpactData OwnImpact;
        public ImpactData FriendlyImpact;
        public ImpactData EnemyImpact;
        public bool IsLaunch;
        public long ResourceLostGrid;
        public long ResourceLostSpeedup;

        /// <summary>
        /// Fields are read through a running offset because each of the three impact blocks takes
        /// either one or five entries, so later positions cannot be fixed indices.
        /// </summary>
        public SuperWeaponReportOldMessageLinkData(string[] _data)
            : base(EMessageLinkType.SuperWeaponReportOld)
        {
            int offset = 0;
            // DateTime.FromBinary decodes the 64-bit form produced by DateTime.ToBinary, which
            // carries the DateTime kind along with the ticks.
            ImpactTime = DateTime.FromBinary(long.Parse(_data[offset++]));
            Level = short.Parse(_data[offset++]);
            PoiType = (EPointOfInterestType)byte.Parse(_data[offset++]);
            Coord = int.Parse(_data[offset++]);
            AttackerPlayerId = long.Parse(_data[offset++]);
            AttackerPlayerName = _data[offset++];
            AttackerPlayerLevel = short.Parse(_data[offset++]);
            AttackerAllianceId = long.Parse(_data[offset++]);
            AttackerAllianceName = _data[offset++];
            ImpactedPlayerId = long.Parse(_data[offset++]);
            ImpactedPlayerName = _data[offset++];
            ImpactedPlayerLevel = short.Parse(_data[offset++]);
            OwnImpact = ImpactData.Deserialize(_data, ref offset);
            FriendlyImpact = ImpactData.Deserialize(_data, ref offset);
            EnemyImpact = ImpactData.Deserialize(_data, ref offset);
            IsLaunch = bool.Parse(_data[offset++]);
            // The two resource-loss totals are optional; when the array ends right after IsLaunch
            // they stay 0.
            if (_data.Length > offset)
            {
                ResourceLostGrid = long.Parse(_data[offset++]);
                ResourceLostSpeedup = long.Parse(_data[offset++]);
            }
        }
    }

    public class SuperWeaponChargedMessageLinkData : MessageLinkData
    {
        public EPointOfInterestType PoiType;
        public short Level;
        public SuperWeaponChargedMessageLinkData(string[] _data)
            : base(EMessageLinkType.SuperWeaponCharged)
        {
            // The POI type is read as a numeric byte and then cast, and the level follows as a
            // short.
            PoiType = (EPointOfInterestType)byte.Parse(_data[0]);
            Level = short.Parse(_data[1]);
        }
    }

    public class SuperWeaponReportMessageLinkData : MessageLinkData
    {
        public string ReportGuid;
        public EReportType ReportType;
        public DateTime TimeStamp;
        public byte NukeLevel;
        public EPointOfInterestType PoiType;
        public byte SourcePlayerLevel;
        public string SourcePlayerName;
        public string TargetPlayerName;

        /// <summary>
        /// Fixed eight-entry layout read by offset; ReportGuid stays a string rather than being
        /// parsed into a Guid as in the combat report.
        /// </summary>
        public SuperWeaponReportMessageLinkData(string[] _data)
            : base(EMessageLinkType.SuperWeaponReport)
            {
            int offset = 0;
            ReportGuid = _data[offset++];
            ReportType = (EReportType)byte.Parse(_data[offset++]);
            TimeStamp = DateTime.FromBinary(long.Parse(_data[offset++]));
            NukeLevel = byte.Parse(_data[offset++]);
            PoiType = (EPointOfInterestType)byte.Parse(_data[offset++]);
            SourcePlayerLevel = byte.Parse(_data[offset++]);
            SourcePlayerName = _data[offset++];
            TargetPlayerName = _data[offset++];
            }
    }
}
