/*
 * Defines the attacker's user interactions (unit playout, tactical weapon playout, double attack
 * charge use and item use) and packs lists of them into a byte array and back. Serialize writes an
 * Int32 count and then lets each interaction write itself. Each record starts with the type byte
 * written by the base WriteBinaryStream, followed by the base fields and then any subclass fields.
 * Deserialize reads that type byte itself, picks the matching subclass and hands the rest of the
 * record to that subclass's ReadBinaryStream, which is why the base reader never reads Type.
 * Equality and whether a position must be validated are decided per subclass through virtual
 * overrides.
 */
namespace SimulationShared.Combat
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Represents an interaction of the attacker's user with the simulation.
    /// </summary>
    /// <remarks>
    /// Every interaction is executed at a specific simulation step and position on the map.
    /// </remarks>
    public abstract class CombatUserInteraction : IBinarySerializable, IEquatable<CombatUserInteraction>
    {
        #region Serialization

        /// <summary>
        /// Writes multiple interaction objects into a single binary stream.
        /// </summary>
        public static byte[] Serialize(List<CombatUserInteraction> _interactions)
        {
            // Null and empty lists both give null rather than a buffer holding a zero count.
            // Deserialize turns null or empty data back into null, so an empty list comes back as
            // null, not as an empty array.
            if (_interactions == null || _interactions.Count == 0)
            {
                return null;
            }

            var memStream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(memStream, Encoding.UTF8))
            {
                writer.Write(_interactions.Count);
                foreach (var interaction in _interactions)
                {
                    interaction.WriteBinaryStream(writer);
                }
                // ToArray copies every byte written so far, whatever the stream's Position is. For
                // a single CombatUnitPlayout the result is 4 count bytes plus a 29-byte record, 33
                // bytes in all.
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Reads multiple interaction objects from a single binary stream.
        /// </summary>
        public static CombatUserInteraction[] Deserialize(byte[] _data)
        {
            if (_data == null || _data.Length == 0)
            {
                return null;
            }

            using (BinaryReader reader = new BinaryReader(new MemoryStream(_data), Encoding.UTF8))
            {
                var numInteractions = reader.ReadInt32();
                // Every record is at least one byte long (its type byte), so a count above the
                // bytes left cannot be satisfied. With 10 bytes after the count, a count of 11
                // throws here before an array of that size is allocated.
                long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
                if (numInteractions < 0 || numInteractions > remainingBytes)
                {
                    throw new InvalidDataException(string.Format("Invalid interaction count {0}.", numInteractions));
                }
                var interactions = new CombatUserInteraction[numInteractions];
                for (int i = 0; i < numInteractions; i++)
                {
                    CombatUserInteraction interaction;

                    // The type byte is consumed here, so each ReadBinaryStream starts at PlayerId.
                    // Type itself comes from the constructor of the class chosen below.
                    var type = (EUserInteractionType)reader.ReadByte();
                    switch (type)
                    {
                        case EUserInteractionType.UnitPlayout:
                            interaction = new CombatUnitPlayout();
                            break;
                        case EUserInteractionType.TacticalWeaponPlayout:
                            interaction = new CombatTacticalWeaponPlayout();
                            break;
                        case EUserInteractionType.DoubleAttackChargeUse:
                            interaction = new DoubleAttackChargeUse();
                            break;
                        case EUserInteractionType.ItemUse:
                            interaction = new CombatItemUse();
                            break;
                        default:
                            // One unknown type byte throws and ends the whole batch, because the
                            // reader cannot tell how long that record is.
                            throw new NotImplementedException(string.Format("Interaction type {0} is not supported by serialization.", type));
                    }

                    // A truncated record makes BinaryReader throw EndOfStreamException partway
                    // through this call.
                    interaction.ReadBinaryStream(reader);

                    interactions[i] = interaction;
                }

                return interactions;
            }
        }
        #endregion Serialization

        private CombatEntity m_Entity;

        /// <summary>
        /// Each subclass constructor fixes this value, and the serialized type byte is derived from
        /// it.
        /// </summary>
        public EUserInteractionType Type { get; private set; }
        public long PlayerId { get; set; }
        public long Step { get; set; }  // Simulation step at which the interaction is executed.
        /// <summary>
        /// CombatUtil divides PositionX by the grid resolution to get the lane index, and uses
        /// PositionY as the top of the range that a unit playout blocks.
        /// </summary>
        public int PositionX { get; set; }  // Unit grid position.
        public int PositionY { get; set; }

        internal CombatEntity Entity { get { return m_Entity; } }
        internal bool IsValidated { get; set; }

        protected CombatUserInteraction(EUserInteractionType _type)
        {
            Type = _type;
        }

        #region IBinarySerializable
        /// <summary>
        /// Record layout is the type byte, then PlayerId (8 bytes), Step (8), PositionX (4) and
        /// PositionY (4), 25 bytes in all. Overrides call this first and append their own fields,
        /// and ReadBinaryStream must read the same order without the type byte.
        /// </summary>
        public virtual void WriteBinaryStream(BinaryWriter _writer)
        {
            _writer.Write((byte)Type);
            _writer.Write(PlayerId);
            _writer.Write(Step);
            _writer.Write(PositionX);
            _writer.Write(PositionY);
        }

        public virtual void ReadBinaryStream(BinaryReader _reader)
        {
            // Reads in exactly the order WriteBinaryStream writes, starting after the type byte
            // that Deserialize has already consumed.
            PlayerId = _reader.ReadInt64();
            Step = _reader.ReadInt64();
            PositionX = _reader.ReadInt32();
            PositionY = _reader.ReadInt32();
        }
        #endregion IBinarySerializable

        #region IEquatable<CombatUserInteraction>
        /// <summary>
        /// Compares the type and all base fields. Subclass overrides cast _other to their own class
        /// only after this returns true, that is, after Type has matched.
        /// </summary>
        public virtual bool Equals(CombatUserInteraction _other)
        {
            if (_other == null)
            {
                return false;
            }
            return _other.Type == Type &&
                _other.Step == Step &&
                _other.PositionX == PositionX &&
                _other.PositionY == PositionY &&
                _other.PlayerId == PlayerId;
        }

        /// <summary>
        /// The base answer is true. DoubleAttackChargeUse returns false, and CombatItemUse takes
        /// its answer from the item's static data.
        /// </summary>
        public virtual bool NeedsCoordinateValidation()
        {
            return true;
        }
        #endregion IEquatable<CombatUserInteraction>
    }

    [Serializable]
    public class CombatUnitPlayout : CombatUserInteraction
    {
        public int SlotId { get; set; } // Attacker slot index of the unit the player plays out.

        public CombatUnitPlayout()
            : base(EUserInteractionType.UnitPlayout)
        {
        }

        #region IBinarySerializable
        public override void WriteBinaryStream(BinaryWriter _writer)
        {
            base.WriteBinaryStream(_writer);
            // Adds 4 bytes, so a unit playout record is 29 bytes long.
            _writer.Write(SlotId);
        }

        public override void ReadBinaryStream(BinaryReader _reader)
        {
            base.ReadBinaryStream(_reader);
            SlotId = _reader.ReadInt32();
        }
        #endregion IBinarySerializable

        #region IEquatable<CombatUserInteraction>
        public override bool Equals(CombatUserInteraction _other)
        {
            // The cast is evaluated only when base.Equals is true, so at that point _other has
            // Type UnitPlayout.
            return base.Equals(_other) && ((CombatUnitPlayout)_other).SlotId == SlotId;
        }
        #endregion IEquatable<CombatUserInteraction>
    }

    [Serializable]
    public class CombatTacticalWeaponPlayout : CombatUserInteraction
    {
        public int WeaponId { get; set; } // Weapon identifier.
        public int WeaponLevel { get; set; } // .. and its level.

        public CombatTacticalWeaponPlayout()
            : base(EUserInteractionType.TacticalWeaponPlayout)
        {
        }

        #region IBinarySerializable
        public override void WriteBinaryStream(BinaryWriter _writer)
        {
            base.WriteBinaryStream(_writer);
            // Adds WeaponId and then WeaponLevel, 8 more bytes and 33 in all. ReadBinaryStream
            // must read them in the same order.
            _writer.Write(WeaponId);
            _writer.Write(WeaponLevel);
        }

        public override void ReadBinaryStream(BinaryReader _reader)
        {
            base.ReadBinaryStream(_reader);
            WeaponId = _reader.ReadInt32();
            WeaponLevel = _reader.ReadInt32();
        }
        #endregion IBinarySerializable

        #region IEquatable<CombatUserInteraction>
        public override bool Equals(CombatUserInteraction _other)
        {
            // Both casts run only after base.Equals has matched Type TacticalWeaponPlayout.
            return base.Equals(_other) &&
                ((CombatTacticalWeaponPlayout)_other).WeaponId == WeaponId &&
                ((CombatTacticalWeaponPlayout)_other).WeaponLevel == WeaponLevel;
        }
        #endregion IEquatable<CombatUserInteraction>
    }

    [Serializable]
    public class DoubleAttackChargeUse : CombatUserInteraction
    {
        public DoubleAttackChargeUse()
            : base(EUserInteractionType.DoubleAttackChargeUse)
        {
        }

        #region IEquatable<CombatUserInteraction>
        /// <summary>
        /// Returns false, so the position check is skipped for this interaction. The class adds no
        /// fields, so its record is the bare 25-byte base record.
        /// </summary>
        public override bool NeedsCoordinateValidation()
        {
            return false;
        }
        #endregion IEquatable<CombatUserInteraction>
    }

    [Serializable]
    public class CombatItemUse : CombatUserInteraction
    {
        private Int16 m_iIdMDItem;

        public CombatItemUse() : base(EUserInteractionType.ItemUse)
        {
            
        }

        #region IBinarySerializable
        public override void WriteBinaryStream(BinaryWriter _writer)
        {
            base.WriteBinaryStream(_writer);
            // A constant byte sits between the base fields and the item id. ReadBinaryStream
            // consumes it before reading the id, so both sides keep the same 28-byte layout.
            _writer.Write((byte)1); // Combat Action type CombatAction.
            // IdMDItem is an Int16 and is written as 2 bytes.
            _writer.Write(IdMDItem);
        }

        public override void ReadBinaryStream(BinaryReader _reader)
        {
            base.ReadBinaryStream(_reader);
            var iItemType = _reader.ReadByte(); // Combat Action type CombatAction.
            IdMDItem = _reader.ReadInt16();
        }
        #endregion

        #region IEquatable<CombatUserInteraction>
        public override bool Equals(CombatUserInteraction _other)
        {
            // The cast runs only after base.Equals has matched Type ItemUse.
            return base.Equals(_other) && ((CombatItemUse)_other).IdMDItem == IdMDItem;
        }

        /// <summary>
        /// Returns true if validation needs to check whether Item usage
        /// was performed on a valid target position.
        /// </summary>
        /// <returns>True if validation need to check ground target</returns>
        public override bool NeedsCoordinateValidation()
        {
            // The answer depends on static item data looked up by IdMDItem, so it can differ
            // between instances of this class. Only items whose IsTargetBaseGround is set get
            // their coordinates checked.
            return GameStaticData.MDMain.Instance.Items.GetById(IdMDItem).IsTargetBaseGround;
        }
        #endregion

        public Int16 IdMDItem
        {
            get { return m_iIdMDItem; }
            set { m_iIdMDItem = value; }
        }
    }
}
