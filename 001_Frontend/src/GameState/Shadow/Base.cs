/*
 * Mirrors one base's state from a tagged binary update stream and passes each changed value on to
 * a paired GameState.Base client object. ParseUpdateData reads tag and value pairs until a zero
 * tag. It updates the private scalar fields, the nested Building and SupportUnit entries, and a
 * terrain byte array. It calls the client object's setters only while that object reports CanSync.
 * The setters' boolean results and any collection inserts or removals are combined into one
 * changed flag, and at the terminating tag the client object is added to the caller's changed set.
 * SyncBuildings and SyncSupportUnits make the keys of a client-side dictionary match the mirrored
 * ones.
 */
namespace GameState.Shadow
{
    /// <summary>
    /// Each value is exposed only through an explicit IBase property with a getter and no setter,
    /// so outside code can read the mirror only when it is viewed as IBase. Within this class,
    /// ParseUpdateData is the only code that writes the fields after construction.
    /// </summary>
    public class Base : IBase
    {
        private long m_Id;
        long IBase.Id { get { return m_Id; } }

        private long m_PlayerId;
        long IBase.PlayerId { get { return m_PlayerId; } }

        private byte m_PlayerHqLevel;
        byte IBase.PlayerHqLevel { get { return m_PlayerHqLevel; } }

        private uint m_Position;
        uint IBase.Position { get { return m_Position; } }

        private int m_Seed;
        int IBase.Seed { get { return m_Seed; } }

        private float m_Health;
        float IBase.Health { get { return m_Health; } }

        private long m_IncomingAttackId;
        long IBase.IncomingAttackId { get { return m_IncomingAttackId; } }

        private bool m_IncomingAttackIsNPC;
        bool IBase.IncomingAttackIsNPC { get { return m_IncomingAttackIsNPC; } }

        /// <summary>
        /// Can hold null, because the wire format carries a presence byte for this value and a zero
        /// byte decodes to null rather than to an empty string.
        /// </summary>
        private string m_IncomingAttackPlayerName;
        string IBase.IncomingAttackPlayerName { get { return m_IncomingAttackPlayerName; } }

        private long m_OutgoingAttackId;
        long IBase.OutgoingAttackId { get { return m_OutgoingAttackId; } }

        private long m_ProtectionEndStep;
        long IBase.ProtectionEndStep { get { return m_ProtectionEndStep; } }

        private long m_LastCombatStep;
        long IBase.LastCombatStep { get { return m_LastCombatStep; } }

        private long m_LastCombatAcknowledgedStep;
        long IBase.LastCombatAcknowledgedStep { get { return m_LastCombatAcknowledgedStep; } }

        private long m_ClaimTerritoryPriority;
        long IBase.ClaimTerritoryPriority { get { return m_ClaimTerritoryPriority; } }

        private byte m_TerrainLevel;
        byte IBase.TerrainLevel { get { return m_TerrainLevel; } }

        private long m_MoveCoolDownEndStep;
        long IBase.MoveCoolDownEndStep { get { return m_MoveCoolDownEndStep; } }

        private double m_DefenseBoostBase;
        double IBase.DefenseBoostBase { get { return m_DefenseBoostBase; } }

        private long m_DefenseBoostStep;
        long IBase.DefenseBoostStep { get { return m_DefenseBoostStep; } }

        private double m_DefenseBoostMin;
        double IBase.DefenseBoostMin { get { return m_DefenseBoostMin; } }

        private double m_DefenseBoostDelta;
        double IBase.DefenseBoostDelta { get { return m_DefenseBoostDelta; } }

        private bool m_HasBeenAttackedRecently;
        bool IBase.HasBeenAttackedRecently { get { return m_HasBeenAttackedRecently; } }

        private bool m_IsDamaged;
        bool IBase.IsDamaged { get { return m_IsDamaged; } }

        private bool m_IsGhost;
        bool IBase.IsGhost { get { return m_IsGhost; } }

        private bool m_IsProtected;
        bool IBase.IsProtected { get { return m_IsProtected; } }

        private bool m_IsRespawned;
        bool IBase.IsRespawned { get { return m_IsRespawned; } }

        private bool m_IsSuspended;
        bool IBase.IsSuspended { get { return m_IsSuspended; } }

        private bool m_IsOnNewbieField;
        bool IBase.IsOnNewbieField { get { return m_IsOnNewbieField; } }

        private bool m_IsRuinMarkerVisible;
        bool IBase.IsRuinMarkerVisible { get { return m_IsRuinMarkerVisible; } }

        private uint m_RuinCoord;
        uint IBase.RuinCoord { get { return m_RuinCoord; } }

        /// <summary>
        /// The four slots are separate scalar fields, each with its own tag in ParseUpdateData, so
        /// an update can change one slot without resending the others.
        /// </summary>
        private int m_FuelRodSlot0;
        int IBase.FuelRodSlot0 { get { return m_FuelRodSlot0; } }

        private int m_FuelRodSlot1;
        int IBase.FuelRodSlot1 { get { return m_FuelRodSlot1; } }

        private int m_FuelRodSlot2;
        int IBase.FuelRodSlot2 { get { return m_FuelRodSlot2; } }

        private int m_FuelRodSlot3;
        int IBase.FuelRodSlot3 { get { return m_FuelRodSlot3; } }

        private short m_FuelRodActiveSlot;
        short IBase.FuelRodActiveSlot { get { return m_FuelRodActiveSlot; } }

        private bool m_FuelRodUseDoubleCharge;
        bool IBase.FuelRodUseDoubleCharge { get { return m_FuelRodUseDoubleCharge; } }

        private long m_FuelRodActiveSlotStartStep;
        long IBase.FuelRodActiveSlotStartStep { get { return m_FuelRodActiveSlotStartStep; } }

        private byte m_FuelRodDoubleChargeLeftCount;
        byte IBase.FuelRodDoubleChargeLeftCount { get { return m_FuelRodDoubleChargeLeftCount; } }

        private long m_SuperWeaponLaunchedStep;
        long IBase.SuperWeaponLaunchedStep { get { return m_SuperWeaponLaunchedStep; } }

        private long m_SuperWeaponLastIncomingLaunchedStep;
        long IBase.SuperWeaponLastIncomingLaunchedStep { get { return m_SuperWeaponLastIncomingLaunchedStep; } }

        private short m_SupportStrength;
        short IBase.SupportStrength { get { return m_SupportStrength; } }

        /// <summary>
        /// Keyed by the int read from the stream in the building insert and remove cases.
        /// AllBuildings and AllBuildingsKeys return the dictionary's live Values and Keys views,
        /// not snapshots. Enumerating either while ParseUpdateData adds or removes an entry makes
        /// the enumerator throw InvalidOperationException.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Building> m_Buildings = new System.Collections.Generic.Dictionary<int, Building>();
        System.Collections.Generic.IEnumerable<IBuilding> IBase.AllBuildings { get { return m_Buildings.Values; } }
        System.Collections.Generic.IEnumerable<int> IBase.AllBuildingsKeys { get { return m_Buildings.Keys; } }
        /// <summary>
        /// Makes the key set of the client container equal to the key set of m_Buildings, adding
        /// each missing building's ClientObject and dropping client keys this mirror no longer has.
        /// It returns true if anything was added or removed. For example, mirror keys {1, 2} and
        /// client keys {2, 3} add key 1, remove key 3 and return true. Identical key sets return
        /// false and leave the container untouched.
        /// </summary>
        internal bool SyncBuildings(System.Collections.Generic.Dictionary<int, GameState.Building> clientContainer)
        {
            var hasChanged = false;

            // Only keys are compared. A client entry under a key the mirror also has is neither
            // checked nor replaced, even if it is a different object from this mirror's
            // ClientObject.
            foreach (var entry in m_Buildings)
            {
                if(!clientContainer.ContainsKey(entry.Key))
                {
                    hasChanged = true;
                    clientContainer.Add(entry.Key, entry.Value.ClientObject);
                }
            }

            {
                // Stale keys are collected first and removed afterwards, because removing from
                // clientContainer while its Keys collection is being enumerated would throw
                // InvalidOperationException.
                var keysToBeRemoved = new System.Collections.Generic.List<int>();

                foreach (var key in clientContainer.Keys)
                {
                    if(!m_Buildings.ContainsKey(key))
                    {
                        hasChanged = true;
                        keysToBeRemoved.Add(key);
                    }
                }

                foreach (var key in keysToBeRemoved)
                {
                    clientContainer.Remove(key);
                }

                // The flag covers both the add pass above and the removal pass, so a call that
                // only removes entries still reports a change.
                return hasChanged;
            }
        }

        /// <summary>
        /// Filled and emptied only by the support unit insert and remove cases in ParseUpdateData.
        /// AllSupportUnits returns the live Values view, with the same enumeration caveat as the
        /// buildings dictionary.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, SupportUnit> m_SupportUnits = new System.Collections.Generic.Dictionary<int, SupportUnit>();
        System.Collections.Generic.IEnumerable<ISupportUnit> IBase.AllSupportUnits { get { return m_SupportUnits.Values; } }
        /// <summary>
        /// Same reconciliation as SyncBuildings, applied to support units. Missing keys get the
        /// mirror's SupportUnit.ClientObject, extra client keys are removed, and the result is true
        /// only if at least one key was added or removed.
        /// </summary>
        internal bool SyncSupportUnits(System.Collections.Generic.Dictionary<int, GameState.SupportUnit> clientContainer)
        {
            var hasChanged = false;

            foreach (var entry in m_SupportUnits)
            {
                if(!clientContainer.ContainsKey(entry.Key))
                {
                    hasChanged = true;
                    clientContainer.Add(entry.Key, entry.Value.ClientObject);
                }
            }

            {
                // Collected before removal for the same reason as in SyncBuildings: the
                // container's Keys cannot be changed while they are being enumerated.
                var keysToBeRemoved = new System.Collections.Generic.List<int>();

                foreach (var key in clientContainer.Keys)
                {
                    if(!m_SupportUnits.ContainsKey(key))
                    {
                        hasChanged = true;
                        keysToBeRemoved.Add(key);
                    }
                }

                foreach (var key in keysToBeRemoved)
                {
                    clientContainer.Remove(key);
                }

                // Returns false when both key sets already match, whatever the entries' contents
                // are.
                return hasChanged;
            }
        }

        /// <summary>
        /// Null until a terrain entry arrives, and null again whenever an entry carries a negative
        /// length. Each non-negative entry stores a newly built array. The public getter returns
        /// this stored array itself, so writes to the returned array change the mirror's data.
        /// </summary>
        private byte[] m_TerrainRawData;
        public byte[] TerrainRawData { get { return m_TerrainRawData; } }

        /// <summary>
        /// Set only by the parameterless constructor. When it is null, the scalar and insert cases
        /// of ParseUpdateData update this mirror alone and call no client setters.
        /// </summary>
        GameState.Base m_ClientObject;
        public GameState.Base ClientObject { get { return m_ClientObject; } }

        /// <summary>
        /// Creates the paired client object and hands it this mirror. Building inserts later use
        /// that client object's GetBuildings and Shadow to pair nested objects.
        /// </summary>
        public Base()
        {
            m_ClientObject = new GameState.Base(this);
        }
        /// <summary>
        /// Decodes one update from a byte array with no client object and no changed-object set.
        /// Parsing stops at the first zero tag, so bytes after it are ignored. If the array ends
        /// before a zero tag, BinaryReader throws EndOfStreamException. The reader and stream are
        /// local and are not disposed here.
        /// </summary>
        public Base(byte[] data)
        {
            var stream = new System.IO.MemoryStream(data);
            var reader = new System.IO.BinaryReader(stream);
            ParseUpdateData(reader, null);
        }

        /// <summary>
        /// Reads exactly length bytes from the reader into a new array. It fails with
        /// EndOfStreamException instead of returning a short array.
        /// </summary>
        private static byte[] ReadRawData(System.IO.BinaryReader reader, int length)
        {
            var stream = reader.BaseStream;
            // On a seekable stream, a declared length larger than the bytes left is rejected
            // before any buffer grows. For example, a length of 500 with 120 bytes remaining
            // throws at once.
            if (stream.CanSeek && length > stream.Length - stream.Position)
            {
                throw new System.IO.EndOfStreamException();
            }

            // Reading in chunks of at most 81920 bytes means a large declared length on a
            // non-seekable stream is only buffered as bytes actually arrive. For example, 200000
            // bytes come in chunks of 81920, 81920 and 36160.
            var result = new System.IO.MemoryStream();
            var remaining = length;
            while (remaining > 0)
            {
                var chunk = reader.ReadBytes(System.Math.Min(remaining, 81920));
                // ReadBytes returns an empty array only at end of stream. Without this check a
                // truncated stream would leave remaining above zero and the loop would never end.
                if (chunk.Length == 0)
                {
                    throw new System.IO.EndOfStreamException();
                }
                result.Write(chunk, 0, chunk.Length);
                remaining -= chunk.Length;
            }
            // A length of 0 skips the loop and yields an empty array, which is not the same as the
            // null stored for a negative length.
            return result.ToArray();
        }

        /// <summary>
        /// Always throws NotSupportedException, so this mirror offers no editable view through
        /// IBaseChangeable.
        /// </summary>
        public IBaseChangeable Changeable { get { throw new System.NotSupportedException(); } }
        public event SyraLin.Network.Change OnChange;

        /// <summary>
        /// The stream is a sequence of entries, each a four-byte tag followed by a payload whose
        /// type the tag fixes, and a zero tag ends it. Only fields whose tags appear are touched.
        /// All others keep their previous values, so one update can carry any subset of fields in
        /// any order. Nested buildings and support units are parsed from the same reader and share
        /// the same changedObjects set.
        /// </summary>
        internal void ParseUpdateData(System.IO.BinaryReader reader, System.Collections.Generic.HashSet<SyraLin.Network.ISync> changedObjects)
        {
            // Becomes true when a client setter reports a change or when a building or support
            // unit is inserted or removed. A scalar stored while the client cannot sync does not
            // set it.
            bool hasChanged = false;
            while (true)
            {
                // BinaryReader reads the tag as a little-endian uint. A tag that matches no case
                // consumes no payload, and the loop reads the next four bytes as another tag.
                var hash = reader.ReadUInt32();
                switch (hash)
                {
                    // Zero ends this object's entries and returns control to the caller. For a
                    // nested object that caller is the parent's ParseUpdateData, which then
                    // continues with its own next tag.
                    case 0:
                        {
                            // changedObjects is null when parsing from the byte-array constructor,
                            // and then nothing is recorded. The client object is added once per
                            // call, no matter how many of its fields changed.
                            if (hasChanged && changedObjects != null)
                            {
                                changedObjects.Add(m_ClientObject);
                            }
                            return;
                        }
                    // Same pattern as every scalar case below. Read a fixed-width value, store it
                    // only if it differs, then push it to the client object if it exists and can
                    // sync. An unchanged value makes no client call. A changed value received
                    // while CanSync is false is still stored here but never passed to the client
                    // by this case.
                    case 717046770:
                        {
                            long value = reader.ReadInt64();
                            if (m_Id != value)
                            {
                                m_Id = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    // The setter's boolean result is OR-ed in, so one true result
                                    // anywhere in the update keeps hasChanged true until the
                                    // terminator.
                                    hasChanged |= m_ClientObject.SetId(value);
                                }
                            };
                            break;
                        }
                    case 2073149053:
                        {
                            long value = reader.ReadInt64();
                            if (m_PlayerId != value)
                            {
                                m_PlayerId = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetPlayerId(value);
                                }
                            };
                            break;
                        }
                    case 1655837862:
                        {
                            // Reads a single byte, so the stored level ranges from 0 to 255.
                            byte value = reader.ReadByte();
                            if (m_PlayerHqLevel != value)
                            {
                                m_PlayerHqLevel = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetPlayerHqLevel(value);
                                }
                            };
                            break;
                        }
                    case 3210380963:
                        {
                            uint value = reader.ReadUInt32();
                            if (m_Position != value)
                            {
                                m_Position = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetPosition(value);
                                }
                            };
                            break;
                        }
                    case 3837086776:
                        {
                            int value = reader.ReadInt32();
                            if (m_Seed != value)
                            {
                                m_Seed = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetSeed(value);
                                }
                            };
                            break;
                        }
                    case 3379963429:
                        {
                            // Floats are compared with !=, so a NaN payload never equals the
                            // stored NaN and is stored and pushed again each time it arrives.
                            float value = reader.ReadSingle();
                            if (m_Health != value)
                            {
                                m_Health = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetHealth(value);
                                }
                            };
                            break;
                        }
                    case 3422575819:
                        {
                            long value = reader.ReadInt64();
                            if (m_IncomingAttackId != value)
                            {
                                m_IncomingAttackId = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIncomingAttackId(value);
                                }
                            };
                            break;
                        }
                    case 2517708981:
                        {
                            // ReadBoolean consumes one byte and treats any non-zero byte as true.
                            bool value = reader.ReadBoolean();
                            if (m_IncomingAttackIsNPC != value)
                            {
                                m_IncomingAttackIsNPC = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIncomingAttackIsNPC(value);
                                }
                            };
                            break;
                        }
                    case 2345802900:
                        {
                            // A presence byte comes first: 0 gives null with nothing more read,
                            // and any other value is followed by BinaryReader's length-prefixed
                            // string. The comparison below uses string value equality, so
                            // resending the same text makes no client call.
                            string value = reader.ReadByte() == 0 ? null : reader.ReadString();
                            if (m_IncomingAttackPlayerName != value)
                            {
                                m_IncomingAttackPlayerName = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIncomingAttackPlayerName(value);
                                }
                            };
                            break;
                        }
                    case 2957039552:
                        {
                            long value = reader.ReadInt64();
                            if (m_OutgoingAttackId != value)
                            {
                                m_OutgoingAttackId = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetOutgoingAttackId(value);
                                }
                            };
                            break;
                        }
                    case 3713625995:
                        {
                            long value = reader.ReadInt64();
                            if (m_ProtectionEndStep != value)
                            {
                                m_ProtectionEndStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetProtectionEndStep(value);
                                }
                            };
                            break;
                        }
                    case 3625476139:
                        {
                            long value = reader.ReadInt64();
                            if (m_LastCombatStep != value)
                            {
                                m_LastCombatStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetLastCombatStep(value);
                                }
                            };
                            break;
                        }
                    case 1587474578:
                        {
                            long value = reader.ReadInt64();
                            if (m_LastCombatAcknowledgedStep != value)
                            {
                                m_LastCombatAcknowledgedStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetLastCombatAcknowledgedStep(value);
                                }
                            };
                            break;
                        }
                    case 107302768:
                        {
                            long value = reader.ReadInt64();
                            if (m_ClaimTerritoryPriority != value)
                            {
                                m_ClaimTerritoryPriority = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetClaimTerritoryPriority(value);
                                }
                            };
                            break;
                        }
                    case 3831165091:
                        {
                            byte value = reader.ReadByte();
                            if (m_TerrainLevel != value)
                            {
                                m_TerrainLevel = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetTerrainLevel(value);
                                }
                            };
                            break;
                        }
                    case 2843588337:
                        {
                            long value = reader.ReadInt64();
                            if (m_MoveCoolDownEndStep != value)
                            {
                                m_MoveCoolDownEndStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetMoveCoolDownEndStep(value);
                                }
                            };
                            break;
                        }
                    case 3583308283:
                        {
                            // Doubles are compared exactly with !=, so any bit-level difference
                            // other than NaN compared with itself counts as a change and reaches
                            // the client setter.
                            double value = reader.ReadDouble();
                            if (m_DefenseBoostBase != value)
                            {
                                m_DefenseBoostBase = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetDefenseBoostBase(value);
                                }
                            };
                            break;
                        }
                    case 1452929446:
                        {
                            long value = reader.ReadInt64();
                            if (m_DefenseBoostStep != value)
                            {
                                m_DefenseBoostStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetDefenseBoostStep(value);
                                }
                            };
                            break;
                        }
                    case 1532612237:
                        {
                            double value = reader.ReadDouble();
                            if (m_DefenseBoostMin != value)
                            {
                                m_DefenseBoostMin = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetDefenseBoostMin(value);
                                }
                            };
                            break;
                        }
                    case 2257364108:
                        {
                            double value = reader.ReadDouble();
                            if (m_DefenseBoostDelta != value)
                            {
                                m_DefenseBoostDelta = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetDefenseBoostDelta(value);
                                }
                            };
                            break;
                        }
                    case 2776529925:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_HasBeenAttackedRecently != value)
                            {
                                m_HasBeenAttackedRecently = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetHasBeenAttackedRecently(value);
                                }
                            };
                            break;
                        }
                    case 956202632:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsDamaged != value)
                            {
                                m_IsDamaged = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsDamaged(value);
                                }
                            };
                            break;
                        }
                    case 3321485315:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsGhost != value)
                            {
                                m_IsGhost = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsGhost(value);
                                }
                            };
                            break;
                        }
                    case 3548010146:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsProtected != value)
                            {
                                m_IsProtected = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsProtected(value);
                                }
                            };
                            break;
                        }
                    case 2337780244:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsRespawned != value)
                            {
                                m_IsRespawned = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsRespawned(value);
                                }
                            };
                            break;
                        }
                    case 898739327:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsSuspended != value)
                            {
                                m_IsSuspended = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsSuspended(value);
                                }
                            };
                            break;
                        }
                    case 154664058:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsOnNewbieField != value)
                            {
                                m_IsOnNewbieField = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsOnNewbieField(value);
                                }
                            };
                            break;
                        }
                    case 877453934:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_IsRuinMarkerVisible != value)
                            {
                                m_IsRuinMarkerVisible = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetIsRuinMarkerVisible(value);
                                }
                            };
                            break;
                        }
                    case 445018706:
                        {
                            uint value = reader.ReadUInt32();
                            if (m_RuinCoord != value)
                            {
                                m_RuinCoord = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetRuinCoord(value);
                                }
                            };
                            break;
                        }
                    case 2143154002:
                        {
                            int value = reader.ReadInt32();
                            if (m_FuelRodSlot0 != value)
                            {
                                m_FuelRodSlot0 = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodSlot0(value);
                                }
                            };
                            break;
                        }
                    case 146464708:
                        {
                            int value = reader.ReadInt32();
                            if (m_FuelRodSlot1 != value)
                            {
                                m_FuelRodSlot1 = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodSlot1(value);
                                }
                            };
                            break;
                        }
                    case 2444463742:
                        {
                            int value = reader.ReadInt32();
                            if (m_FuelRodSlot2 != value)
                            {
                                m_FuelRodSlot2 = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodSlot2(value);
                                }
                            };
                            break;
                        }
                    case 3870605032:
                        {
                            int value = reader.ReadInt32();
                            if (m_FuelRodSlot3 != value)
                            {
                                m_FuelRodSlot3 = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodSlot3(value);
                                }
                            };
                            break;
                        }
                    case 291323356:
                        {
                            // Read as a signed 16-bit value, so the stored slot index ranges from
                            // -32768 to 32767.
                            short value = reader.ReadInt16();
                            if (m_FuelRodActiveSlot != value)
                            {
                                m_FuelRodActiveSlot = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodActiveSlot(value);
                                }
                            };
                            break;
                        }
                    case 3839952844:
                        {
                            bool value = reader.ReadBoolean();
                            if (m_FuelRodUseDoubleCharge != value)
                            {
                                m_FuelRodUseDoubleCharge = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodUseDoubleCharge(value);
                                }
                            };
                            break;
                        }
                    case 1175025717:
                        {
                            long value = reader.ReadInt64();
                            if (m_FuelRodActiveSlotStartStep != value)
                            {
                                m_FuelRodActiveSlotStartStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodActiveSlotStartStep(value);
                                }
                            };
                            break;
                        }
                    case 3454557028:
                        {
                            // A single unsigned byte, giving 0 to 255.
                            byte value = reader.ReadByte();
                            if (m_FuelRodDoubleChargeLeftCount != value)
                            {
                                m_FuelRodDoubleChargeLeftCount = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetFuelRodDoubleChargeLeftCount(value);
                                }
                            };
                            break;
                        }
                    case 4253156950:
                        {
                            long value = reader.ReadInt64();
                            if (m_SuperWeaponLaunchedStep != value)
                            {
                                m_SuperWeaponLaunchedStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetSuperWeaponLaunchedStep(value);
                                }
                            };
                            break;
                        }
                    case 2310937416:
                        {
                            long value = reader.ReadInt64();
                            if (m_SuperWeaponLastIncomingLaunchedStep != value)
                            {
                                m_SuperWeaponLastIncomingLaunchedStep = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetSuperWeaponLastIncomingLaunchedStep(value);
                                }
                            };
                            break;
                        }
                    case 1853314193:
                        {
                            short value = reader.ReadInt16();
                            if (m_SupportStrength != value)
                            {
                                m_SupportStrength = value;
                                if (m_ClientObject != null && m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetSupportStrength(value);
                                }
                            };
                            break;
                        }
                    // Insert-or-update for a building. The key is read first, and the building's
                    // own entries follow inline in the same stream.
                    case 413152260:
                        {
                            {
                                var key = reader.ReadInt32();
                                Building value;

                                // When the key is already mirrored, nothing is created and control
                                // goes straight to parsing the building's update, so this tag also
                                // carries changes to existing buildings.
                                if (!m_Buildings.TryGetValue(key, out value))
                                {
                                    // When the client object already holds a building under this
                                    // key, its Shadow is reused, so the client object and the
                                    // nested mirror stay paired. Otherwise a new Building is
                                    // created.
                                    var clientObject = m_ClientObject == null ? null : m_ClientObject.GetBuildings(key);
                                    if (clientObject != null)
                                    {
                                        value = clientObject.Shadow;
                                    }
                                    else
                                    {
                                        value = new Building();
                                    }

                                    // The key is known to be absent here because TryGetValue just
                                    // failed, so Add cannot throw for a duplicate key.
                                    m_Buildings.Add(key, value);

                                    if (m_ClientObject != null)
                                    {
                                        // If the client can sync, the new building's client object
                                        // is inserted directly. Otherwise ForceBuildingsSync is
                                        // called instead of inserting.
                                        if (m_ClientObject.CanSync)
                                        {
                                            m_ClientObject.InsertBuildings(key, value.ClientObject);
                                        }
                                        else
                                        {
                                            m_ClientObject.ForceBuildingsSync();
                                        }
                                    }

                                    // Set even when there is no client object, so a new building
                                    // alone marks this base as changed.
                                    hasChanged = true;
                                }

                                // Called on every occurrence of this tag, new or existing. It
                                // reads the building's entries from the shared reader and adds the
                                // building's own client object to changedObjects if that building
                                // reports changes.
                                value.ParseUpdateData(reader, changedObjects);
                            };

                            break;
                        }
                    // Removal carries only the key. A key that is not mirrored is a no-op that
                    // leaves hasChanged unchanged and calls nothing on the client object.
                    case 2568920062:
                        {
                            {
                                var key = reader.ReadInt32();
                                if (m_Buildings.Remove(key))
                                {
                                    // If the client can sync, the entry is removed from it
                                    // directly. Otherwise a full buildings sync is requested, as
                                    // in the insert case.
                                    if (m_ClientObject.CanSync)
                                        m_ClientObject.RemoveBuildings(key);
                                    else
                                        m_ClientObject.ForceBuildingsSync();
                                    hasChanged = true;
                                }
                            };

                            break;
                        }
                    // Insert-or-update for a support unit, following the same steps as the
                    // building case: read the key, reuse or create the mirror, insert or force a
                    // sync, then parse the unit's inline entries.
                    case 3044239101:
                        {
                            {
                                var key = reader.ReadInt32();
                                SupportUnit value;

                                if (!m_SupportUnits.TryGetValue(key, out value))
                                {
                                    // Reuses the Shadow of a support unit the client object
                                    // already holds under this key. Otherwise a new SupportUnit is
                                    // created.
                                    var clientObject = m_ClientObject == null ? null : m_ClientObject.GetSupportUnits(key);
                                    if (clientObject != null)
                                    {
                                        value = clientObject.Shadow;
                                    }
                                    else
                                    {
                                        value = new SupportUnit();
                                    }

                                    m_SupportUnits.Add(key, value);

                                    if (m_ClientObject != null)
                                    {
                                        // Inserts the new unit's client object when the client can
                                        // sync, and otherwise calls ForceSupportUnitsSync.
                                        if (m_ClientObject.CanSync)
                                        {
                                            m_ClientObject.InsertSupportUnits(key, value.ClientObject);
                                        }
                                        else
                                        {
                                            m_ClientObject.ForceSupportUnitsSync();
                                        }
                                    }

                                    // Marks the base as changed for a newly added unit, whether or
                                    // not a client object exists.
                                    hasChanged = true;
                                }

                                // Runs for both new and existing units. It reads the unit's
                                // entries from the same reader before this loop reads its next
                                // tag.
                                value.ParseUpdateData(reader, changedObjects);
                            };

                            break;
                        }
                    // Removes a support unit by key. A missing key changes nothing and makes no
                    // client call.
                    case 1574044180:
                        {
                            {
                                var key = reader.ReadInt32();
                                if (m_SupportUnits.Remove(key))
                                {
                                    // Direct removal when the client can sync, and otherwise a
                                    // forced support-unit sync.
                                    if (m_ClientObject.CanSync)
                                        m_ClientObject.RemoveSupportUnits(key);
                                    else
                                        m_ClientObject.ForceSupportUnitsSync();
                                    hasChanged = true;
                                }
                            };

                            break;
                        }
                    // Terrain bytes are sent as an int length followed by that many raw bytes.
                    case 2314129810:
                        {
                            var length = reader.ReadInt32();
                            // A negative length stores null and reads no further bytes. Zero
                            // stores an empty array. A positive length must be fully present, or
                            // ReadRawData throws.
                            if(length >= 0)
                            {
                                m_TerrainRawData = ReadRawData(reader, length);
                            }
                            else
                            {
                                m_TerrainRawData = null;
                            }

                            // There is no equality check against the old array, so the terrain is
                            // handed to the client setter every time this tag arrives while the
                            // client can sync. hasChanged then depends on what the setter returns.
                            if (m_ClientObject != null)
                            {
                                if (m_ClientObject.CanSync)
                                {
                                    hasChanged |= m_ClientObject.SetTerrainRawData(m_TerrainRawData);
                                }
                            }
                            break;

                        }
                }
            }
        }
    }
}
