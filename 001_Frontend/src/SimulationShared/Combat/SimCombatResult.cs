/*
 * Holds the outcome of one combat, such as names, HQ levels, target health, result, time, loot,
 * resource rewards and unit losses, and fills itself from a versioned binary stream.
 * ReadBinaryStream reads a leading version byte and then reads fields only for versions 1 through
 * 11. For any other version it reads nothing more and every field keeps its default. Fields added
 * in later versions are read only when the version is high enough, so the byte order must match
 * the writer's order for that version exactly. Several properties have only setters, so those
 * values are stored here but cannot be read back through this class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using GameStaticData;

namespace SimulationShared.Combat
{
    [DataContractAttribute(Name = "SimCombatResult")]
    public class SimCombatResult : IBinarySerializable
    {

        public enum ECombatReportType : byte
        {
            None        = 0,
            Offense     = 1,
            Defense     = 2,
            Spectator   = 3


        }

        private string m_sAllianceNameSource;
        private string m_sAllianceNameTarget;

        private string m_sPlayerNameSource;
        private string m_sPlayerNameTarget;
        private short m_iPlayerHqLevelSource;
        private short m_iPlayerHqLevelTarget;

        private byte m_iBaseHealthPercentTarget;
        private byte m_iStartBaseHealthPercentTarget;

        private int m_iCombatLengthSteps;

        private bool m_bHasBeenAttackedBefore;

        private CombatSimulation.ECombatResult m_eCombatResult;
        private CombatSetup.ETargetType m_eTargetType;
        private DateTime m_TimeStamp;

        private short m_iIdMDItemLoot;

        private Dictionary<EResourceType, long>             m_dResourceReward;
        /// <summary>
        /// Stays null, not empty, when the stream's unit-loss count is zero or negative, so readers
        /// of UnitLostSource must check for null. The same holds for m_dResourceReward.
        /// </summary>
        private Dictionary<EUnitType, short>                m_dUnitLostSource           = null;

        private short m_iPlayerHqLevelTargetOwner;
        private byte m_iDefenseAcademyHealthPercent;
        private byte m_iInstantRepairPercentage;
        private ECombatEndReason m_eEndReason;



        public SimCombatResult()
        {
        }

        public void ReadBinaryStream(BinaryReader _reader)
        {
            // The version byte decides which fields follow. A version-4 stream, for example, has
            // no owner name and no fields from version 6 onward, so the reader goes from
            // HasBeenAttackedBefore straight to the resource count.
            byte version = _reader.ReadByte();

            if (version >= 1 && version <= 11)
            {
                // Each optional string is preceded by a presence flag. When the flag is false, no
                // string bytes follow and the property stays null.
                if (_reader.ReadBoolean())
                {
                    AllianceNameSource = _reader.ReadString();
                }

                if (_reader.ReadBoolean())
                {
                    AllianceNameTarget = _reader.ReadString();
                }

                if (_reader.ReadBoolean())
                {
                    PlayerNameSource = _reader.ReadString();
                }

                if (_reader.ReadBoolean())
                {
                    PlayerNameTarget = _reader.ReadString();
                }

                // The owner name sits between the target name and the HQ levels. Reading it under
                // the wrong version would shift every later field.
                if(version >= 5)
                {
                    if(_reader.ReadBoolean())
                    {
                        PlayerNameTargetOwner   = _reader.ReadString();                        
                    }
                }

                PlayerHqLevelSource     = _reader.ReadInt16();
                PlayerHqLevelTarget     = _reader.ReadInt16();                
                BaseHealthPercentTarget = _reader.ReadByte();                
                
                // Streams before version 3 carry no start health, so the field keeps its default
                // of 0.
                if(version >= 3)
                {
                    StartBaseHealthPercentTarget = _reader.ReadByte();
                }

                CombatResult            = (CombatSimulation.ECombatResult)   _reader.ReadByte();
                TargetType              = (CombatSetup.ETargetType)          _reader.ReadByte();


                // FromBinary decodes an Int64 made by DateTime.ToBinary, which keeps the
                // DateTimeKind along with the ticks.
                TimeStamp = DateTime.FromBinary(_reader.ReadInt64());

                if (version >= 2)
                {
                    CombatLengthSteps   = _reader.ReadInt32();
                }

                if (version >= 4)
                {
                    HasBeenAttackedBefore           = _reader.ReadBoolean();
                }

                if(version >= 6)
                {
                    TargetConquered                 = _reader.ReadBoolean();
                }

                if(version >= 7)
                {
                    DedicatedResourcePlunderedCompletely    = _reader.ReadBoolean();
                }

                // Version 8 added two fields at once, an Int64 followed by an Int16. Both must be
                // read in this order.
                if(version >= 8)
                {
                    DedicatedResourcePlundered              = _reader.ReadInt64();
                    PlayerHqLevelTargetOwner                = _reader.ReadInt16();
                }

                // Version 9 adds three single bytes: the loot reason as an enum byte, then two
                // percentages.
                if(version >= 9)
                {
                    ProgressLootReason                      = (EProgressLootReason) _reader.ReadByte();
                    DefenseAcademyHealthPercent             = _reader.ReadByte();
                    InstantRepairPercentage                 = _reader.ReadByte();
                }

                if (version >= 10)
                {
                    EndReason                               = (ECombatEndReason)_reader.ReadByte();
                }

                if (version >= 11)
                {
                    IdMDItemLoot = _reader.ReadInt16();
                }
                // The resource count is an Int16. Each entry is one key byte plus an Int64 value,
                // so a count of 2 consumes 18 bytes. A count of zero or less reads no entries and
                // leaves ResourceReward unchanged.
                short size = _reader.ReadInt16();
                
                if (size > 0)
                {
                    ResourceReward = new Dictionary<EResourceType, long>();

                    for (int i = 0; i < size; ++i)
                    {
                        // C# evaluates arguments left to right, so the key byte is read before the
                        // value, matching the stream order. A repeated key makes Dictionary.Add
                        // throw ArgumentException.
                        ResourceReward.Add((EResourceType)_reader.ReadByte(), _reader.ReadInt64());
                    }
                }

                // The unit-loss count follows directly after the last resource entry, which is why
                // the resource loop must consume exactly its count of entries.
                size = _reader.ReadInt16();

                if (size > 0)
                {
                    UnitLostSource = new Dictionary<EUnitType, short>();

                    for (int i = 0; i < size; ++i)
                    {
                        // Unlike resource keys, unit-type keys are read as Int16, so each entry
                        // takes 4 bytes, a key short then a count short.
                        UnitLostSource.Add((EUnitType)_reader.ReadInt16(), _reader.ReadInt16());
                    }
                }
            }
        }

        

        public String AllianceNameSource
        {
            get { return m_sAllianceNameSource;}
            set { m_sAllianceNameSource = value; }
        }

        public String AllianceNameTarget
        {
            get { return m_sAllianceNameTarget;}
            set { m_sAllianceNameTarget = value; }
        }

        public byte BaseHealthPercentTarget
        {
            get { return m_iBaseHealthPercentTarget; }
            set { m_iBaseHealthPercentTarget = value; }
        }

        public int CombatLengthSteps
        {
            get { return m_iCombatLengthSteps; }
            set { m_iCombatLengthSteps = value; }
        }


        public CombatSimulation.ECombatResult CombatResult
        {
            get { return m_eCombatResult; }
            set { m_eCombatResult = value; }
        }

        /// <summary>
        /// Has only a setter, so the value read from the stream is kept but not exposed by this
        /// class.
        /// </summary>
        public bool HasBeenAttackedBefore
        {
            set { m_bHasBeenAttackedBefore = value; }
        }
        
        public short IdMDItemLoot
        {
            get { return m_iIdMDItemLoot; }
            set { m_iIdMDItemLoot = value;  }
        }
        
        public String PlayerNameSource
        {
            get { return m_sPlayerNameSource;}
            set { m_sPlayerNameSource = value; }
        }

        public String PlayerNameTarget
        {
            get { return m_sPlayerNameTarget; }
            set { m_sPlayerNameTarget = value; }
        }

        /// <summary>
        /// An auto-property with no backing field. It is set only from streams of version 5 or
        /// later and otherwise stays null.
        /// </summary>
        public string PlayerNameTargetOwner{get;set;}

        public short PlayerHqLevelSource
        {
            set { m_iPlayerHqLevelSource = value; }
        }

        public short PlayerHqLevelTarget
        {
            set { m_iPlayerHqLevelTarget = value; }
        }

        public short PlayerHqLevelTargetOwner
        {
            set { m_iPlayerHqLevelTargetOwner = value; }
        }

        public Dictionary<EResourceType,long> ResourceReward
        {
            get { return m_dResourceReward; }
            set { m_dResourceReward = value; }
        }

        public byte StartBaseHealthPercentTarget
        {
            set { m_iStartBaseHealthPercentTarget = value; }
        }

        public CombatSetup.ETargetType TargetType
        {
            get { return m_eTargetType; }
            set { m_eTargetType = value; }
        }

        public DateTime TimeStamp
        {
            get { return m_TimeStamp; }
            set { m_TimeStamp = value; }
        }

        public Dictionary<EUnitType, short> UnitLostSource
        {
            get { return m_dUnitLostSource; }
            // The private setter means only ReadBinaryStream assigns this dictionary. Callers can
            // still change its contents through the getter.
            private set { m_dUnitLostSource = value; }
        }

        /// <summary>
        /// Set only from streams of version 6 or later, otherwise false.
        /// </summary>
        public bool TargetConquered
        {
            get;
            set;
        }

        public bool DedicatedResourcePlunderedCompletely
        {
            get;
            set;
        }
        
        /// <summary>
        /// Set only from streams of version 8 or later, otherwise 0.
        /// </summary>
        public long DedicatedResourcePlundered
        {
            get;
            set;
        }
        
        public EProgressLootReason ProgressLootReason
        {
            get;
            set;
        }

        public byte DefenseAcademyHealthPercent
        {
            set { m_iDefenseAcademyHealthPercent = value; }
        }

        public byte InstantRepairPercentage
        {
            set { m_iInstantRepairPercentage = value; }
        }
        /// <summary>
        /// Set only from streams of version 10 or later. Older streams leave the enum at its zero
        /// value.
        /// </summary>
        public ECombatEndReason EndReason
        {
            set { m_eEndReason = value; }
        }

        
    }
}
