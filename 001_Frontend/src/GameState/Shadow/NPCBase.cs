/*
 * Keeps a local mirror of an NPC base's state, filled from a binary update stream and pushed to a
 * paired GameState.NPCBase client object. ParseUpdateData reads a run of uint tags, each followed
 * by its payload, until a zero tag. For each scalar it stores the new value and, when the client
 * object exists and CanSync is set, forwards it through the matching setter. Keyed unit
 * collections are added or removed per tag, and each entry parses its own nested update from the
 * same reader. The two Sync methods bring a client dictionary into line with the shadow's keys,
 * and the explicit interface properties expose the stored values read-only.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    /// <summary>
    /// Holds the values as last received from the stream and implements INPCBase over them. The
    /// paired GameState.NPCBase is where parsed changes are forwarded.
    /// </summary>
    public class NPCBase : INPCBase
    {
        /// <summary>
        /// Scalar fields start at their type defaults. A first update carrying a default value (0,
        /// false, 0.0) is therefore seen as unchanged and is not forwarded to the client object.
        /// </summary>
        long m_Id = 0;
        bool m_IsVisibleOnRegion = false;
        uint m_Position = 0;
        uint m_PositionImpact = 0;
        int m_Seed = 0;
        byte m_Level = 0;
        float m_Health = 0.0f;
        long m_IncomingAttackId = 0;
        long m_OutgoingAttackId = 0;
        byte m_Type = 0;
        bool m_HasBeenAttackedRecently = false;
        long m_LastCombatStep = 0;
        bool m_IsDamaged = false;
        long m_AmountLootedGrind = 0;
        long m_AmountLootedSpeedup = 0;
        short m_IdMDItemLoot = 0;
        long m_ClaimTerritoryPriority = 0;
        long m_OwnerPlayerId = 0;
        long m_OwnerPlayerBaseId = 0;
        long m_OwnerNPCBaseId = 0;
        long m_OwnerAllianceId = 0;
        long m_SpawnStep = 0;
        long m_SuperWeaponLastIncomingLaunchedStep = 0;
        byte m_NPCCampUnitVariation = 0;
        double m_DefenseBoostBase = 0.0;
        long m_DefenseBoostStep = 0;
        double m_DefenseBoostMin = 0.0;
        double m_DefenseBoostDelta = 0.0;
        /// <summary>
        /// Entries are added by the insert tag and dropped by the remove tag. The same shadow
        /// instances reach the client through their ClientObject.
        /// </summary>
        Dictionary <int, NPCUnit> m_StationaryDefenseUnits = new Dictionary<int, NPCUnit>();
        Dictionary <int, SupportUnit> m_IncomingSupportUnits = new Dictionary<int, SupportUnit>();
        short m_SupportStrength = 0;
        /// <summary>
        /// Null until a terrain tag arrives. A negative length on the wire resets it to null, while
        /// a length of zero gives an empty array.
        /// </summary>
        byte[] m_TerrainRawData = null;
        

        /// <summary>
        /// Set only by the parameterless constructor. With the byte-array constructor it stays
        /// null, so every forward to the client is skipped.
        /// </summary>
        GameState.NPCBase m_ClientObject;

        /// <summary>
        /// Passes itself to the client object so the two sides are paired from the start, before
        /// any data is parsed.
        /// </summary>
        public NPCBase()
        {
            m_ClientObject = new GameState.NPCBase(this);
        }        

        /// <summary>
        /// Parses one complete record from the buffer at once, with no changed-object set and no
        /// client object, so the data lands only in the shadow fields and the interface properties.
        /// </summary>
        public NPCBase(byte[] data)
        {
            MemoryStream inputStream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(inputStream);
            ParseUpdateData(reader, null);
        }
        
        /// <summary>
        /// Null for instances built from a byte array.
        /// </summary>
        public GameState.NPCBase ClientObject
        {
            get { return m_ClientObject; }
        }
        

        /// <summary>
        /// Applies one tagged record from the reader. Each loop pass switches on a uint tag, reads
        /// that field's payload in the width the case expects, then reads the next tag; a zero tag
        /// ends the record. The reader must sit on a tag when called, and payload widths must match
        /// the writer, since no lengths are checked here. changedObjects may be null, in which case
        /// nothing is reported.
        /// </summary>
        internal void ParseUpdateData(BinaryReader reader, HashSet<SyraLin.Network.ISync> changedObjects)
        {
            // Becomes true when a forwarded setter reports a change or a collection entry is added
            // or removed. It alone decides whether the client object is reported at the end.
            var isChanged = false;
            var id = reader.ReadUInt32();

            // Leaves only through the zero-tag case's return. A stream that ends before that tag
            // makes BinaryReader throw EndOfStreamException.
            while(true)
            {
                 switch (id)
                 {
                     // Every scalar case follows this pattern: read the value, compare it with the
                     // stored one, store it, and forward it only when the client exists and
                     // CanSync is true. The setter's bool result is OR'ed in, so a setter
                     // returning false never clears a change found earlier. With CanSync false the
                     // shadow still updates and the value stays readable through INPCBase.
                     case 717046770:
                     {
                        var value = reader.ReadInt64();
                        if (m_Id != value)
                        {
                            m_Id = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetId(value);
                            }
                        }
                        break;
                     }

                     case 2016652531:
                     {
                        var value = reader.ReadBoolean();
                        if (m_IsVisibleOnRegion != value)
                        {
                            m_IsVisibleOnRegion = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetIsVisibleOnRegion(value);
                            }
                        }
                        break;
                     }

                     case 3210380963:
                     {
                        var value = reader.ReadUInt32();
                        if (m_Position != value)
                        {
                            m_Position = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetPosition(value);
                            }
                        }
                        break;
                     }

                     case 137999784:
                     {
                        var value = reader.ReadUInt32();
                        if (m_PositionImpact != value)
                        {
                            m_PositionImpact = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetPositionImpact(value);
                            }
                        }
                        break;
                     }

                     case 3837086776:
                     {
                        var value = reader.ReadInt32();
                        if (m_Seed != value)
                        {
                            m_Seed = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetSeed(value);
                            }
                        }
                        break;
                     }

                     // Example: with m_Level at 3, a byte of 5 stores 5 and calls SetLevel(5). A
                     // later byte of 5 finds no difference and calls nothing, leaving isChanged
                     // untouched.
                     case 1529602839:
                     {
                        var value = reader.ReadByte();
                        if (m_Level != value)
                        {
                            m_Level = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetLevel(value);
                            }
                        }
                        break;
                     }

                     // Exact float comparison. A NaN payload never equals the stored value, so it
                     // is stored and forwarded on every occurrence.
                     case 3379963429:
                     {
                        var value = reader.ReadSingle();
                        if (m_Health != value)
                        {
                            m_Health = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetHealth(value);
                            }
                        }
                        break;
                     }

                     case 3422575819:
                     {
                        var value = reader.ReadInt64();
                        if (m_IncomingAttackId != value)
                        {
                            m_IncomingAttackId = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetIncomingAttackId(value);
                            }
                        }
                        break;
                     }

                     case 2957039552:
                     {
                        var value = reader.ReadInt64();
                        if (m_OutgoingAttackId != value)
                        {
                            m_OutgoingAttackId = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetOutgoingAttackId(value);
                            }
                        }
                        break;
                     }

                     case 753727511:
                     {
                        var value = reader.ReadByte();
                        if (m_Type != value)
                        {
                            m_Type = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetType(value);
                            }
                        }
                        break;
                     }

                     case 2776529925:
                     {
                        var value = reader.ReadBoolean();
                        if (m_HasBeenAttackedRecently != value)
                        {
                            m_HasBeenAttackedRecently = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetHasBeenAttackedRecently(value);
                            }
                        }
                        break;
                     }

                     case 3625476139:
                     {
                        var value = reader.ReadInt64();
                        if (m_LastCombatStep != value)
                        {
                            m_LastCombatStep = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetLastCombatStep(value);
                            }
                        }
                        break;
                     }

                     case 956202632:
                     {
                        var value = reader.ReadBoolean();
                        if (m_IsDamaged != value)
                        {
                            m_IsDamaged = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetIsDamaged(value);
                            }
                        }
                        break;
                     }

                     case 1223717802:
                     {
                        var value = reader.ReadInt64();
                        if (m_AmountLootedGrind != value)
                        {
                            m_AmountLootedGrind = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetAmountLootedGrind(value);
                            }
                        }
                        break;
                     }

                     case 316187059:
                     {
                        var value = reader.ReadInt64();
                        if (m_AmountLootedSpeedup != value)
                        {
                            m_AmountLootedSpeedup = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetAmountLootedSpeedup(value);
                            }
                        }
                        break;
                     }

                     case 3993164177:
                     {
                        // Read as a signed 16-bit value, so the payload is two bytes; any other
                        // width on the wire would shift every following tag.
                        var value = reader.ReadInt16();
                        if (m_IdMDItemLoot != value)
                        {
                            m_IdMDItemLoot = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetIdMDItemLoot(value);
                            }
                        }
                        break;
                     }

                     case 107302768:
                     {
                        var value = reader.ReadInt64();
                        if (m_ClaimTerritoryPriority != value)
                        {
                            m_ClaimTerritoryPriority = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetClaimTerritoryPriority(value);
                            }
                        }
                        break;
                     }

                     case 819040810:
                     {
                        var value = reader.ReadInt64();
                        if (m_OwnerPlayerId != value)
                        {
                            m_OwnerPlayerId = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetOwnerPlayerId(value);
                            }
                        }
                        break;
                     }

                     case 1349718061:
                     {
                        var value = reader.ReadInt64();
                        if (m_OwnerPlayerBaseId != value)
                        {
                            m_OwnerPlayerBaseId = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetOwnerPlayerBaseId(value);
                            }
                        }
                        break;
                     }

                     case 2682811980:
                     {
                        var value = reader.ReadInt64();
                        if (m_OwnerNPCBaseId != value)
                        {
                            m_OwnerNPCBaseId = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetOwnerNPCBaseId(value);
                            }
                        }
                        break;
                     }

                     case 2678862674:
                     {
                        var value = reader.ReadInt64();
                        if (m_OwnerAllianceId != value)
                        {
                            m_OwnerAllianceId = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetOwnerAllianceId(value);
                            }
                        }
                        break;
                     }

                     case 3735930263:
                     {
                        var value = reader.ReadInt64();
                        if (m_SpawnStep != value)
                        {
                            m_SpawnStep = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetSpawnStep(value);
                            }
                        }
                        break;
                     }

                     case 2310937416:
                     {
                        var value = reader.ReadInt64();
                        if (m_SuperWeaponLastIncomingLaunchedStep != value)
                        {
                            m_SuperWeaponLastIncomingLaunchedStep = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetSuperWeaponLastIncomingLaunchedStep(value);
                            }
                        }
                        break;
                     }

                     case 3886071772:
                     {
                        var value = reader.ReadByte();
                        if (m_NPCCampUnitVariation != value)
                        {
                            m_NPCCampUnitVariation = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetNPCCampUnitVariation(value);
                            }
                        }
                        break;
                     }

                     // Doubles are compared exactly. 0.0 and -0.0 compare equal, so a sign change
                     // alone is neither stored nor forwarded.
                     case 3583308283:
                     {
                        var value = reader.ReadDouble();
                        if (m_DefenseBoostBase != value)
                        {
                            m_DefenseBoostBase = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetDefenseBoostBase(value);
                            }
                        }
                        break;
                     }

                     case 1452929446:
                     {
                        var value = reader.ReadInt64();
                        if (m_DefenseBoostStep != value)
                        {
                            m_DefenseBoostStep = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetDefenseBoostStep(value);
                            }
                        }
                        break;
                     }

                     case 1532612237:
                     {
                        var value = reader.ReadDouble();
                        if (m_DefenseBoostMin != value)
                        {
                            m_DefenseBoostMin = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetDefenseBoostMin(value);
                            }
                        }
                        break;
                     }

                     case 2257364108:
                     {
                        var value = reader.ReadDouble();
                        if (m_DefenseBoostDelta != value)
                        {
                            m_DefenseBoostDelta = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetDefenseBoostDelta(value);
                            }
                        }
                        break;
                     }

                     case 1853314193:
                     {
                        var value = reader.ReadInt16();
                        if (m_SupportStrength != value)
                        {
                            m_SupportStrength = value;
                            if (m_ClientObject != null && m_ClientObject.CanSync)
                            {
                                isChanged |= m_ClientObject.SetSupportStrength(value);
                            }
                        }
                        break;
                     }

                     // Insert-or-update for a stationary defense unit: an int key followed by that
                     // unit's own nested update. An existing entry is only re-parsed. For a new
                     // key the shadow takes the Shadow of the unit the client already holds for
                     // that key, keeping both sides on one pair; otherwise it creates a fresh
                     // NPCUnit.
                     case 464548029:
                     {
                        var key = reader.ReadInt32();
                        NPCUnit local_value;
                        if (!m_StationaryDefenseUnits.TryGetValue(key, out local_value))
                        {
                            // With no client object the lookup is skipped and a fresh unit is
                            // always created.
                            var client_value = m_ClientObject == null ? null : m_ClientObject.GetStationaryDefenseUnits(key);
                            if (client_value != null)
                            {
                                local_value = client_value.Shadow;
                            }
                            else
                            {
                                local_value = new NPCUnit();
                            }

                            // Added before the nested payload is parsed, so the entry exists even
                            // if the unit's own data brings no changes.
                            m_StationaryDefenseUnits.Add(key, local_value);
                            // With CanSync set, the new unit goes straight into the client.
                            // Otherwise ForceStationaryDefenseUnitsSync is called in place of the
                            // insert.
                            if (m_ClientObject != null)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    m_ClientObject.InsertStationaryDefenseUnits(key, local_value.ClientObject);
                                }
                                else
                                {
                                    m_ClientObject.ForceStationaryDefenseUnitsSync();
                                }
                            }

                            // Set even when CanSync is false, so a structural change is always
                            // reported when the record ends.
                            isChanged = true;
                        }
                        // Runs for new and existing entries alike. The child reads from the same
                        // reader, so this record's next tag is read only after the child returns,
                        // and the child gets the same changedObjects set.
                        local_value.ParseUpdateData(reader, changedObjects);
                        break;
                     }

                     // Removal carries only the key, with no payload. An absent key makes Remove
                     // return false, so nothing is forwarded and isChanged keeps its value.
                     case 731938962:
                     {
                        var key = reader.ReadInt32();

                        if (m_StationaryDefenseUnits.Remove(key))
                        {
                            if (m_ClientObject != null)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    m_ClientObject.RemoveStationaryDefenseUnits(key);
                                }
                                else
                                {
                                    m_ClientObject.ForceStationaryDefenseUnitsSync();
                                }
                            }

                            isChanged = true;
                        }
                        break;
                     }

                     // Same insert-or-update scheme as the stationary units, here for incoming
                     // support units keyed by int.
                     case 2070745155:
                     {
                        var key = reader.ReadInt32();
                        SupportUnit local_value;
                        if (!m_IncomingSupportUnits.TryGetValue(key, out local_value))
                        {
                            var client_value = m_ClientObject == null ? null : m_ClientObject.GetIncomingSupportUnits(key);
                            if (client_value != null)
                            {
                                local_value = client_value.Shadow;
                            }
                            else
                            {
                                local_value = new SupportUnit();
                            }

                            m_IncomingSupportUnits.Add(key, local_value);
                            if (m_ClientObject != null)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    m_ClientObject.InsertIncomingSupportUnits(key, local_value.ClientObject);
                                }
                                else
                                {
                                    m_ClientObject.ForceIncomingSupportUnitsSync();
                                }
                            }

                            isChanged = true;
                        }
                        local_value.ParseUpdateData(reader, changedObjects);
                        break;
                     }

                     // Same removal scheme as the stationary units. A key that is not present is
                     // ignored without error.
                     case 1908769513:
                     {
                        var key = reader.ReadInt32();

                        if (m_IncomingSupportUnits.Remove(key))
                        {
                            if (m_ClientObject != null)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    m_ClientObject.RemoveIncomingSupportUnits(key);
                                }
                                else
                                {
                                    m_ClientObject.ForceIncomingSupportUnitsSync();
                                }
                            }

                            isChanged = true;
                        }
                        break;
                     }

                     // Terrain data is a signed int32 length followed by that many bytes. Example:
                     // length 3 then three bytes yields a new 3-byte array; length 0 yields an
                     // empty array; -1 yields null. A new array is allocated each time, and the
                     // value is forwarded without comparison with the old one, so the setter's
                     // result alone decides isChanged.
                     case 2314129810:
                     {
                        var arrayLength = reader.ReadInt32();
                        if (arrayLength >= 0)
                        {
                            m_TerrainRawData = new byte[arrayLength];
                            // If the length exceeds the bytes left in the stream, ReadByte throws
                            // EndOfStreamException partway. The field already refers to the partly
                            // filled array at that point.
                            for(int i=0;i<arrayLength;i++)
                            {
                                
                                m_TerrainRawData[i]= reader.ReadByte();
                            }
                        }
                        else
                        {
                            m_TerrainRawData = null;
                        }

                        if (m_ClientObject != null && m_ClientObject.CanSync)
                        {
                            isChanged |= m_ClientObject.SetTerrainRawData(m_TerrainRawData);
                        }
                        break;
                     }


                     // Ends the record. The client object is added only if something changed and a
                     // set was supplied. Because HashSet ignores repeats, an object touched by
                     // several records is listed once.
                     case 0:
                     {
                        if (isChanged && changedObjects != null)
                             changedObjects.Add(m_ClientObject);
                        return;
                     }

                 }

                 // Every case other than the zero tag falls through to here to fetch the next tag.
                 id = reader.ReadUInt32();
            }
        }

        /// <summary>
        /// These explicit interface members are reachable only through an INPCBase reference. They
        /// return the last parsed values whether or not those values reached the client.
        /// </summary>
        long INPCBase.Id
        {
            get { return m_Id; }
        }

        bool INPCBase.IsVisibleOnRegion
        {
            get { return m_IsVisibleOnRegion; }
        }

        uint INPCBase.Position
        {
            get { return m_Position; }
        }

        uint INPCBase.PositionImpact
        {
            get { return m_PositionImpact; }
        }

        int INPCBase.Seed
        {
            get { return m_Seed; }
        }

        byte INPCBase.Level
        {
            get { return m_Level; }
        }

        float INPCBase.Health
        {
            get { return m_Health; }
        }

        long INPCBase.IncomingAttackId
        {
            get { return m_IncomingAttackId; }
        }

        long INPCBase.OutgoingAttackId
        {
            get { return m_OutgoingAttackId; }
        }

        byte INPCBase.Type
        {
            get { return m_Type; }
        }

        bool INPCBase.HasBeenAttackedRecently
        {
            get { return m_HasBeenAttackedRecently; }
        }

        long INPCBase.LastCombatStep
        {
            get { return m_LastCombatStep; }
        }

        bool INPCBase.IsDamaged
        {
            get { return m_IsDamaged; }
        }

        long INPCBase.AmountLootedGrind
        {
            get { return m_AmountLootedGrind; }
        }

        long INPCBase.AmountLootedSpeedup
        {
            get { return m_AmountLootedSpeedup; }
        }

        short INPCBase.IdMDItemLoot
        {
            get { return m_IdMDItemLoot; }
        }

        long INPCBase.ClaimTerritoryPriority
        {
            get { return m_ClaimTerritoryPriority; }
        }

        long INPCBase.OwnerPlayerId
        {
            get { return m_OwnerPlayerId; }
        }

        long INPCBase.OwnerPlayerBaseId
        {
            get { return m_OwnerPlayerBaseId; }
        }

        long INPCBase.OwnerNPCBaseId
        {
            get { return m_OwnerNPCBaseId; }
        }

        long INPCBase.OwnerAllianceId
        {
            get { return m_OwnerAllianceId; }
        }

        long INPCBase.SpawnStep
        {
            get { return m_SpawnStep; }
        }

        long INPCBase.SuperWeaponLastIncomingLaunchedStep
        {
            get { return m_SuperWeaponLastIncomingLaunchedStep; }
        }

        byte INPCBase.NPCCampUnitVariation
        {
            get { return m_NPCCampUnitVariation; }
        }

        double INPCBase.DefenseBoostBase
        {
            get { return m_DefenseBoostBase; }
        }

        long INPCBase.DefenseBoostStep
        {
            get { return m_DefenseBoostStep; }
        }

        double INPCBase.DefenseBoostMin
        {
            get { return m_DefenseBoostMin; }
        }

        double INPCBase.DefenseBoostDelta
        {
            get { return m_DefenseBoostDelta; }
        }

        /// <summary>
        /// Returns the live Values view, not a copy. Later inserts and removals show through it,
        /// and enumerating it while ParseUpdateData changes the dictionary throws
        /// InvalidOperationException.
        /// </summary>
        IEnumerable<INPCUnit> INPCBase.AllStationaryDefenseUnits
        {
            get { return m_StationaryDefenseUnits.Values; }
        }

        /// <summary>
        /// Makes the client dictionary hold exactly the shadow's keys and reports whether anything
        /// had to change. Missing keys are added with each shadow unit's ClientObject, and client
        /// entries already present are kept, not replaced. Example: shadow keys {1, 2} and client
        /// keys {2, 3} add 1, remove 3 and return true; matching key sets return false.
        /// </summary>
        internal bool SyncStationaryDefenseUnits(Dictionary <int, GameState.NPCUnit> clientContainer)
        {
            var hasChanged = false;
            foreach (var it in m_StationaryDefenseUnits)
            {
                if (!clientContainer.ContainsKey(it.Key))
                {
                    hasChanged = true;
                    clientContainer.Add(it.Key, it.Value.ClientObject);
                }
            }

            // Keys to drop are gathered first, because removing from a Dictionary while
            // enumerating its Keys throws InvalidOperationException.
            var cache = new List<int>();
            foreach (var it in clientContainer.Keys)
            {
                if (!m_StationaryDefenseUnits.ContainsKey(it))
                {
                    hasChanged = true;
                    cache.Add(it);
                }
            }
            foreach (var it in cache)
            {
                clientContainer.Remove(it);
            }
            return hasChanged;
        }

        /// <summary>
        /// Live view of the support-unit values, with the same enumeration rule as
        /// AllStationaryDefenseUnits.
        /// </summary>
        IEnumerable<ISupportUnit> INPCBase.AllIncomingSupportUnits
        {
            get { return m_IncomingSupportUnits.Values; }
        }

        /// <summary>
        /// Same two-pass reconciliation as SyncStationaryDefenseUnits, for incoming support units.
        /// Entries the client already has are left in place, and the return value is true only if a
        /// key was added or removed.
        /// </summary>
        internal bool SyncIncomingSupportUnits(Dictionary <int, GameState.SupportUnit> clientContainer)
        {
            var hasChanged = false;
            foreach (var it in m_IncomingSupportUnits)
            {
                if (!clientContainer.ContainsKey(it.Key))
                {
                    hasChanged = true;
                    clientContainer.Add(it.Key, it.Value.ClientObject);
                }
            }

            var cache = new List<int>();
            foreach (var it in clientContainer.Keys)
            {
                if (!m_IncomingSupportUnits.ContainsKey(it))
                {
                    hasChanged = true;
                    cache.Add(it);
                }
            }
            foreach (var it in cache)
            {
                clientContainer.Remove(it);
            }
            return hasChanged;
        }

        short INPCBase.SupportStrength
        {
            get { return m_SupportStrength; }
        }


        /// <summary>
        /// Public, unlike the INPCBase members, and returns the stored array itself rather than a
        /// copy. Writing into it changes the shadow's data; new terrain data from the stream
        /// replaces the reference rather than the contents.
        /// </summary>
        public byte[] TerrainRawData
        {
            get { return m_TerrainRawData; }
        }

        public event SyraLin.Network.Change OnChange;

    }

}
