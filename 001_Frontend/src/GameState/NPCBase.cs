/*
 * Holds the client-side copy of an NPC base that mirrors the GameState.Shadow.NPCBase given to the
 * constructor. Loading code fills it through internal SetX methods, which compare and assign
 * without any transaction, and through Insert and Remove methods on two keyed unit dictionaries.
 * Readers see the scalars only through the explicit INPCBase members. ISync.Sync decrements
 * m_SyncCounter, and only on the call that leaves it at zero does it pull every scalar back from
 * the shadow. That same call hands each unit dictionary to the shadow when its force flag is set
 * and reports whether anything changed. FireChange passes a ChangeReason on to OnChange observers.
 */
using System;
using System.Collections.Generic;
using GameState.Shadow;
using SyraLin.Network;


namespace GameState
{
    /// <summary>
    /// Exposes no public setters and no transaction checks. Every write goes through internal
    /// members, and every scalar read goes through an explicit INPCBase member, so callers need an
    /// INPCBase reference to read them.
    /// </summary>
    public class NPCBase 
        : INPCBaseChangeable
    {
        private long m_Id;

        private bool m_IsVisibleOnRegion;

        private uint m_Position;

        private uint m_PositionImpact;

        /// <summary>
        /// Stationary defence units keyed by an int index. Insert and Remove change this map
        /// without setting m_SyncStationaryDefenseUnits, so the shadow's SyncStationaryDefenseUnits
        /// receives it only at a Sync that follows ForceStationaryDefenseUnitsSync.
        /// </summary>
        private Dictionary<int, NPCUnit> m_StationaryDefenseUnits = new Dictionary<int, NPCUnit>();

        private int m_Seed;

        private byte m_Level;

        /// <summary>
        /// Stored as float and compared with exact equality both in SetHealth and in Sync, so any
        /// difference at all counts as a change.
        /// </summary>
        private float m_Health;

        private long m_IncomingAttackId;

        private long m_OutgoingAttackId;

        private byte m_Type;

        private bool m_HasBeenAttackedRecently;

        private long m_LastCombatStep;

        private bool m_IsDamaged;

        private long m_AmountLootedGrind;

        private long m_AmountLootedSpeedup;

        private short m_IdMDItemLoot;

        private long m_ClaimTerritoryPriority;

        private long m_OwnerPlayerId;

        private long m_OwnerPlayerBaseId;

        private long m_OwnerNPCBaseId;

        private long m_OwnerAllianceId;

        private long m_SpawnStep;

        private long m_SuperWeaponLastIncomingLaunchedStep;

        private byte m_NPCCampUnitVariation;

        /// <summary>
        /// The four defence boost fields, two doubles, a long step and another double, are each set
        /// and synced independently. Nothing here relates them to one another.
        /// </summary>
        private double m_DefenseBoostBase;

        private long m_DefenseBoostStep;

        private double m_DefenseBoostMin;

        private double m_DefenseBoostDelta;

        private short m_SupportStrength;

        /// <summary>
        /// Incoming support units keyed by an int index. This map follows the same rules as the
        /// stationary defence units, with its own force flag.
        /// </summary>
        private Dictionary<int, SupportUnit> m_IncomingSupportUnits = new Dictionary<int, SupportUnit>();

        /// <summary>
        /// Each flag is set by its Force...Sync method and cleared by Sync right after the matching
        /// shadow call. One forced flag therefore causes at most one dictionary sync.
        /// </summary>
        private bool m_SyncStationaryDefenseUnits;

        private bool m_SyncIncomingSupportUnits;

        /// <summary>
        /// Raw terrain bytes held as a private clone. Sync never compares this field with the
        /// shadow, so it changes only through SetTerrainRawData.
        /// </summary>
        private byte[] m_TerrainRawData;


        /// <summary>
        /// Assigned only in the constructor. Sync treats it as the source of every scalar value it
        /// copies back.
        /// </summary>
        private GameState.Shadow.NPCBase m_ShadowObject;

        /// <summary>
        /// Sync decrements this before doing any work, and CanSync reports true only while it is
        /// zero.
        /// </summary>
        private int m_SyncCounter;

        public NPCBase(GameState.Shadow.NPCBase shadow)
        {
            m_ShadowObject = shadow;
        }

        public GameState.Shadow.NPCBase Shadow
        {
            get { return m_ShadowObject; }
        }


        /// <summary>
        /// Every scalar SetX method follows this shape. It returns false and writes nothing when
        /// the value is already stored; otherwise it assigns and returns true. For example,
        /// SetLevel(3) on a level-3 base returns false.
        /// </summary>
        internal bool SetId(long value)
        {
            if(m_Id == value)
                return false;
            m_Id = value;
            return true;
        }

        long INPCBase.Id
        {
            get { return m_Id; }
        }

        /// <summary>
        /// Called without a transaction. The change reaches observers only if the caller fires
        /// FireChange itself.
        /// </summary>
        internal bool SetIsVisibleOnRegion(bool value)
        {
            if(m_IsVisibleOnRegion == value)
                return false;
            m_IsVisibleOnRegion = value;
            return true;
        }

        bool INPCBase.IsVisibleOnRegion
        {
            get { return m_IsVisibleOnRegion; }
        }

        internal bool SetPosition(uint value)
        {
            if(m_Position == value)
                return false;
            m_Position = value;
            return true;
        }

        uint INPCBase.Position
        {
            get { return m_Position; }
        }

        internal bool SetPositionImpact(uint value)
        {
            if(m_PositionImpact == value)
                return false;
            m_PositionImpact = value;
            return true;
        }

        uint INPCBase.PositionImpact
        {
            get { return m_PositionImpact; }
        }

        /// <summary>
        /// Assigning through the indexer adds or overwrites the entry under that key. Calling it
        /// twice with index 4 keeps only the second unit.
        /// </summary>
        internal void InsertStationaryDefenseUnits(int index, NPCUnit element)
        {
            m_StationaryDefenseUnits[index] = element;
        }

        /// <summary>
        /// Removing a key that is not present does nothing; Dictionary.Remove returns false instead
        /// of throwing.
        /// </summary>
        internal void RemoveStationaryDefenseUnits(int index)
        {
            m_StationaryDefenseUnits.Remove(index);
        }

        /// <summary>
        /// Only marks the map for the next Sync that reaches a zero counter. Until then the shadow
        /// is not called.
        /// </summary>
        internal void ForceStationaryDefenseUnitsSync()
        {
            m_SyncStationaryDefenseUnits = true;
        }

        /// <summary>
        /// An unknown index returns null, so callers must null-check rather than catch.
        /// </summary>
        public NPCUnit GetStationaryDefenseUnits(int index)
        {
            NPCUnit currentValue;

            if (m_StationaryDefenseUnits.TryGetValue(index, out currentValue))
                return currentValue;

            return null;
        }

        /// <summary>
        /// Returns the live Values view of the dictionary, typed as INPCUnit. Enumerating it while
        /// units are inserted or removed throws.
        /// </summary>
        IEnumerable<GameState.INPCUnit> INPCBase.AllStationaryDefenseUnits
        {
            get { return m_StationaryDefenseUnits.Values; }
        }

        internal bool SetSeed(int value)
        {
            if(m_Seed == value)
                return false;
            m_Seed = value;
            return true;
        }

        int INPCBase.Seed
        {
            get { return m_Seed; }
        }

        internal bool SetLevel(byte value)
        {
            if(m_Level == value)
                return false;
            m_Level = value;
            return true;
        }

        byte INPCBase.Level
        {
            get { return m_Level; }
        }

        /// <summary>
        /// Exact float comparison: a health of 0.5f set again as 0.5f returns false, while any tiny
        /// rounding difference returns true and overwrites.
        /// </summary>
        internal bool SetHealth(float value)
        {
            if(m_Health == value)
                return false;
            m_Health = value;
            return true;
        }

        float INPCBase.Health
        {
            get { return m_Health; }
        }

        /// <summary>
        /// The incoming and outgoing attack ids are separate longs, each with the same
        /// compare-and-assign rule and the same sync step.
        /// </summary>
        internal bool SetIncomingAttackId(long value)
        {
            if(m_IncomingAttackId == value)
                return false;
            m_IncomingAttackId = value;
            return true;
        }

        long INPCBase.IncomingAttackId
        {
            get { return m_IncomingAttackId; }
        }

        internal bool SetOutgoingAttackId(long value)
        {
            if(m_OutgoingAttackId == value)
                return false;
            m_OutgoingAttackId = value;
            return true;
        }

        long INPCBase.OutgoingAttackId
        {
            get { return m_OutgoingAttackId; }
        }

        internal bool SetType(byte value)
        {
            if(m_Type == value)
                return false;
            m_Type = value;
            return true;
        }

        byte INPCBase.Type
        {
            get { return m_Type; }
        }

        internal bool SetHasBeenAttackedRecently(bool value)
        {
            if(m_HasBeenAttackedRecently == value)
                return false;
            m_HasBeenAttackedRecently = value;
            return true;
        }

        bool INPCBase.HasBeenAttackedRecently
        {
            get { return m_HasBeenAttackedRecently; }
        }

        internal bool SetLastCombatStep(long value)
        {
            if(m_LastCombatStep == value)
                return false;
            m_LastCombatStep = value;
            return true;
        }

        long INPCBase.LastCombatStep
        {
            get { return m_LastCombatStep; }
        }

        internal bool SetIsDamaged(bool value)
        {
            if(m_IsDamaged == value)
                return false;
            m_IsDamaged = value;
            return true;
        }

        bool INPCBase.IsDamaged
        {
            get { return m_IsDamaged; }
        }

        /// <summary>
        /// The two looted amounts are independent longs. Neither setter accumulates; each replaces
        /// the stored amount outright.
        /// </summary>
        internal bool SetAmountLootedGrind(long value)
        {
            if(m_AmountLootedGrind == value)
                return false;
            m_AmountLootedGrind = value;
            return true;
        }

        long INPCBase.AmountLootedGrind
        {
            get { return m_AmountLootedGrind; }
        }

        internal bool SetAmountLootedSpeedup(long value)
        {
            if(m_AmountLootedSpeedup == value)
                return false;
            m_AmountLootedSpeedup = value;
            return true;
        }

        long INPCBase.AmountLootedSpeedup
        {
            get { return m_AmountLootedSpeedup; }
        }

        internal bool SetIdMDItemLoot(short value)
        {
            if(m_IdMDItemLoot == value)
                return false;
            m_IdMDItemLoot = value;
            return true;
        }

        short INPCBase.IdMDItemLoot
        {
            get { return m_IdMDItemLoot; }
        }

        internal bool SetClaimTerritoryPriority(long value)
        {
            if(m_ClaimTerritoryPriority == value)
                return false;
            m_ClaimTerritoryPriority = value;
            return true;
        }

        long INPCBase.ClaimTerritoryPriority
        {
            get { return m_ClaimTerritoryPriority; }
        }

        /// <summary>
        /// The four owner ids are stored and synced independently; no setter here checks that only
        /// one of them is set.
        /// </summary>
        internal bool SetOwnerPlayerId(long value)
        {
            if(m_OwnerPlayerId == value)
                return false;
            m_OwnerPlayerId = value;
            return true;
        }

        long INPCBase.OwnerPlayerId
        {
            get { return m_OwnerPlayerId; }
        }

        internal bool SetOwnerPlayerBaseId(long value)
        {
            if(m_OwnerPlayerBaseId == value)
                return false;
            m_OwnerPlayerBaseId = value;
            return true;
        }

        long INPCBase.OwnerPlayerBaseId
        {
            get { return m_OwnerPlayerBaseId; }
        }

        internal bool SetOwnerNPCBaseId(long value)
        {
            if(m_OwnerNPCBaseId == value)
                return false;
            m_OwnerNPCBaseId = value;
            return true;
        }

        long INPCBase.OwnerNPCBaseId
        {
            get { return m_OwnerNPCBaseId; }
        }

        internal bool SetOwnerAllianceId(long value)
        {
            if(m_OwnerAllianceId == value)
                return false;
            m_OwnerAllianceId = value;
            return true;
        }

        long INPCBase.OwnerAllianceId
        {
            get { return m_OwnerAllianceId; }
        }

        internal bool SetSpawnStep(long value)
        {
            if(m_SpawnStep == value)
                return false;
            m_SpawnStep = value;
            return true;
        }

        long INPCBase.SpawnStep
        {
            get { return m_SpawnStep; }
        }

        internal bool SetSuperWeaponLastIncomingLaunchedStep(long value)
        {
            if(m_SuperWeaponLastIncomingLaunchedStep == value)
                return false;
            m_SuperWeaponLastIncomingLaunchedStep = value;
            return true;
        }

        long INPCBase.SuperWeaponLastIncomingLaunchedStep
        {
            get { return m_SuperWeaponLastIncomingLaunchedStep; }
        }

        internal bool SetNPCCampUnitVariation(byte value)
        {
            if(m_NPCCampUnitVariation == value)
                return false;
            m_NPCCampUnitVariation = value;
            return true;
        }

        byte INPCBase.NPCCampUnitVariation
        {
            get { return m_NPCCampUnitVariation; }
        }

        /// <summary>
        /// Double fields use exact equality like the float health, so values computed by different
        /// routes may register as changed.
        /// </summary>
        internal bool SetDefenseBoostBase(double value)
        {
            if(m_DefenseBoostBase == value)
                return false;
            m_DefenseBoostBase = value;
            return true;
        }

        double INPCBase.DefenseBoostBase
        {
            get { return m_DefenseBoostBase; }
        }

        internal bool SetDefenseBoostStep(long value)
        {
            if(m_DefenseBoostStep == value)
                return false;
            m_DefenseBoostStep = value;
            return true;
        }

        long INPCBase.DefenseBoostStep
        {
            get { return m_DefenseBoostStep; }
        }

        internal bool SetDefenseBoostMin(double value)
        {
            if(m_DefenseBoostMin == value)
                return false;
            m_DefenseBoostMin = value;
            return true;
        }

        double INPCBase.DefenseBoostMin
        {
            get { return m_DefenseBoostMin; }
        }

        internal bool SetDefenseBoostDelta(double value)
        {
            if(m_DefenseBoostDelta == value)
                return false;
            m_DefenseBoostDelta = value;
            return true;
        }

        double INPCBase.DefenseBoostDelta
        {
            get { return m_DefenseBoostDelta; }
        }

        internal bool SetSupportStrength(short value)
        {
            if(m_SupportStrength == value)
                return false;
            m_SupportStrength = value;
            return true;
        }

        short INPCBase.SupportStrength
        {
            get { return m_SupportStrength; }
        }

        /// <summary>
        /// Same overwrite-by-key behaviour as the stationary units. It also leaves
        /// m_SyncIncomingSupportUnits unset.
        /// </summary>
        internal void InsertIncomingSupportUnits(int index, SupportUnit element)
        {
            m_IncomingSupportUnits[index] = element;
        }

        internal void RemoveIncomingSupportUnits(int index)
        {
            m_IncomingSupportUnits.Remove(index);
        }

        internal void ForceIncomingSupportUnitsSync()
        {
            m_SyncIncomingSupportUnits = true;
        }

        /// <summary>
        /// A missing index yields null.
        /// </summary>
        public SupportUnit GetIncomingSupportUnits(int index)
        {
            SupportUnit currentValue;

            if (m_IncomingSupportUnits.TryGetValue(index, out currentValue))
                return currentValue;

            return null;
        }

        /// <summary>
        /// Live Values view exposed as ISupportUnit, with the same enumeration caveat as the
        /// stationary units.
        /// </summary>
        IEnumerable<GameState.ISupportUnit> INPCBase.AllIncomingSupportUnits
        {
            get { return m_IncomingSupportUnits.Values; }
        }

        /// <summary>
        /// Clones the incoming array so the caller cannot change the stored bytes afterwards.
        /// Unlike the scalar setters it always returns true, even for identical contents, and null
        /// clears the field.
        /// </summary>
        internal bool SetTerrainRawData(byte[] value)
        {
            m_TerrainRawData = value != null ? (byte[]) value.Clone() : null;
            return true;
        }

        /// <summary>
        /// Returns the stored array itself, so writes into it by a caller change this object's copy
        /// directly.
        /// </summary>
        public byte[] TerrainRawData
        {
            get { return m_TerrainRawData; }
        }


        /// <summary>
        /// True only while no decrement is pending, that is, when the counter sits at zero.
        /// </summary>
        internal bool CanSync
        {
            get
            {
                return m_SyncCounter == 0;
            }
        }

        internal void FireChange(ChangeReason reason)
        {
            // Taking a local copy of the delegate guards against a handler being removed between
            // the null test and the invocation.
            var oldOnChange = OnChange;
            if(oldOnChange != null)
                oldOnChange(reason);
        }

        void SyraLin.Network.ISync.FireChange(ChangeReason reason)
        {
            this.FireChange(reason);
        }


        /// <summary>
        /// Decrements first. Any call that leaves the counter non-zero returns false without
        /// comparing anything. Only the call that lands exactly on zero proceeds to copy from the
        /// shadow.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            m_SyncCounter--;
            if (m_SyncCounter != 0)
                return false;


            bool isDirty = false;

            // For each scalar the shadow's value replaces the local one when they differ, and one
            // mismatch is enough to make the whole result true.
            if (m_Id != ((INPCBase) m_ShadowObject).Id)
            {
                m_Id = ((INPCBase) m_ShadowObject).Id;
                isDirty = true;
            }

            if (m_IsVisibleOnRegion != ((INPCBase) m_ShadowObject).IsVisibleOnRegion)
            {
                m_IsVisibleOnRegion = ((INPCBase) m_ShadowObject).IsVisibleOnRegion;
                isDirty = true;
            }

            if (m_Position != ((INPCBase) m_ShadowObject).Position)
            {
                m_Position = ((INPCBase) m_ShadowObject).Position;
                isDirty = true;
            }

            if (m_PositionImpact != ((INPCBase) m_ShadowObject).PositionImpact)
            {
                m_PositionImpact = ((INPCBase) m_ShadowObject).PositionImpact;
                isDirty = true;
            }

            if (m_Seed != ((INPCBase) m_ShadowObject).Seed)
            {
                m_Seed = ((INPCBase) m_ShadowObject).Seed;
                isDirty = true;
            }

            if (m_Level != ((INPCBase) m_ShadowObject).Level)
            {
                m_Level = ((INPCBase) m_ShadowObject).Level;
                isDirty = true;
            }

            // Exact float comparison again; any difference from the shadow's health copies it over
            // and marks dirty.
            if (m_Health != ((INPCBase) m_ShadowObject).Health)
            {
                m_Health = ((INPCBase) m_ShadowObject).Health;
                isDirty = true;
            }

            if (m_IncomingAttackId != ((INPCBase) m_ShadowObject).IncomingAttackId)
            {
                m_IncomingAttackId = ((INPCBase) m_ShadowObject).IncomingAttackId;
                isDirty = true;
            }

            if (m_OutgoingAttackId != ((INPCBase) m_ShadowObject).OutgoingAttackId)
            {
                m_OutgoingAttackId = ((INPCBase) m_ShadowObject).OutgoingAttackId;
                isDirty = true;
            }

            if (m_Type != ((INPCBase) m_ShadowObject).Type)
            {
                m_Type = ((INPCBase) m_ShadowObject).Type;
                isDirty = true;
            }

            if (m_HasBeenAttackedRecently != ((INPCBase) m_ShadowObject).HasBeenAttackedRecently)
            {
                m_HasBeenAttackedRecently = ((INPCBase) m_ShadowObject).HasBeenAttackedRecently;
                isDirty = true;
            }

            if (m_LastCombatStep != ((INPCBase) m_ShadowObject).LastCombatStep)
            {
                m_LastCombatStep = ((INPCBase) m_ShadowObject).LastCombatStep;
                isDirty = true;
            }

            if (m_IsDamaged != ((INPCBase) m_ShadowObject).IsDamaged)
            {
                m_IsDamaged = ((INPCBase) m_ShadowObject).IsDamaged;
                isDirty = true;
            }

            if (m_AmountLootedGrind != ((INPCBase) m_ShadowObject).AmountLootedGrind)
            {
                m_AmountLootedGrind = ((INPCBase) m_ShadowObject).AmountLootedGrind;
                isDirty = true;
            }

            if (m_AmountLootedSpeedup != ((INPCBase) m_ShadowObject).AmountLootedSpeedup)
            {
                m_AmountLootedSpeedup = ((INPCBase) m_ShadowObject).AmountLootedSpeedup;
                isDirty = true;
            }

            if (m_IdMDItemLoot != ((INPCBase) m_ShadowObject).IdMDItemLoot)
            {
                m_IdMDItemLoot = ((INPCBase) m_ShadowObject).IdMDItemLoot;
                isDirty = true;
            }

            if (m_ClaimTerritoryPriority != ((INPCBase) m_ShadowObject).ClaimTerritoryPriority)
            {
                m_ClaimTerritoryPriority = ((INPCBase) m_ShadowObject).ClaimTerritoryPriority;
                isDirty = true;
            }

            if (m_OwnerPlayerId != ((INPCBase) m_ShadowObject).OwnerPlayerId)
            {
                m_OwnerPlayerId = ((INPCBase) m_ShadowObject).OwnerPlayerId;
                isDirty = true;
            }

            if (m_OwnerPlayerBaseId != ((INPCBase) m_ShadowObject).OwnerPlayerBaseId)
            {
                m_OwnerPlayerBaseId = ((INPCBase) m_ShadowObject).OwnerPlayerBaseId;
                isDirty = true;
            }

            if (m_OwnerNPCBaseId != ((INPCBase) m_ShadowObject).OwnerNPCBaseId)
            {
                m_OwnerNPCBaseId = ((INPCBase) m_ShadowObject).OwnerNPCBaseId;
                isDirty = true;
            }

            if (m_OwnerAllianceId != ((INPCBase) m_ShadowObject).OwnerAllianceId)
            {
                m_OwnerAllianceId = ((INPCBase) m_ShadowObject).OwnerAllianceId;
                isDirty = true;
            }

            if (m_SpawnStep != ((INPCBase) m_ShadowObject).SpawnStep)
            {
                m_SpawnStep = ((INPCBase) m_ShadowObject).SpawnStep;
                isDirty = true;
            }

            // Same compare-and-copy as the other scalars, only wrapped across lines for length.
            if (m_SuperWeaponLastIncomingLaunchedStep !=
                ((INPCBase) m_ShadowObject).SuperWeaponLastIncomingLaunchedStep)
            {
                m_SuperWeaponLastIncomingLaunchedStep =
                    ((INPCBase) m_ShadowObject).SuperWeaponLastIncomingLaunchedStep;
                isDirty = true;
            }

            if (m_NPCCampUnitVariation != ((INPCBase) m_ShadowObject).NPCCampUnitVariation)
            {
                m_NPCCampUnitVariation = ((INPCBase) m_ShadowObject).NPCCampUnitVariation;
                isDirty = true;
            }

            // The doubles are compared exactly, so the shadow's value is adopted whenever its bits
            // differ.
            if (m_DefenseBoostBase != ((INPCBase) m_ShadowObject).DefenseBoostBase)
            {
                m_DefenseBoostBase = ((INPCBase) m_ShadowObject).DefenseBoostBase;
                isDirty = true;
            }

            if (m_DefenseBoostStep != ((INPCBase) m_ShadowObject).DefenseBoostStep)
            {
                m_DefenseBoostStep = ((INPCBase) m_ShadowObject).DefenseBoostStep;
                isDirty = true;
            }

            if (m_DefenseBoostMin != ((INPCBase) m_ShadowObject).DefenseBoostMin)
            {
                m_DefenseBoostMin = ((INPCBase) m_ShadowObject).DefenseBoostMin;
                isDirty = true;
            }

            if (m_DefenseBoostDelta != ((INPCBase) m_ShadowObject).DefenseBoostDelta)
            {
                m_DefenseBoostDelta = ((INPCBase) m_ShadowObject).DefenseBoostDelta;
                isDirty = true;
            }

            if (m_SupportStrength != ((INPCBase) m_ShadowObject).SupportStrength)
            {
                m_SupportStrength = ((INPCBase) m_ShadowObject).SupportStrength;
                isDirty = true;
            }

            // Dictionaries are skipped unless forced. When forced, the shadow's bool result is
            // ORed in, so a collection change alone makes Sync report dirty.
            if (m_SyncStationaryDefenseUnits)
            {
                isDirty |= m_ShadowObject.SyncStationaryDefenseUnits(m_StationaryDefenseUnits);
                m_SyncStationaryDefenseUnits = false;
            }

            if (m_SyncIncomingSupportUnits)
            {
                isDirty |= m_ShadowObject.SyncIncomingSupportUnits(m_IncomingSupportUnits);
                m_SyncIncomingSupportUnits = false;
            }

            // True when at least one scalar was copied or a forced dictionary sync reported a
            // change.
            return isDirty;
        }

        /// <summary>
        /// A observer can attach for any property change to the current item.
        /// </summary>
        public event Change OnChange;
    }
}
