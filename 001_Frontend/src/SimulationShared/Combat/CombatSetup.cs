/*
 * Holds the setup for one combat: the attacker, defender, supporter and tactical-weapon lists,
 * plus ids, tech levels, grid size and options. Deserialize wraps a byte array in a reader and
 * calls ReadBinaryStream. That method either hands off to ReadBinaryStreamOldVersion when a global
 * flag is set, or reads the current layout itself. Both readers take fields strictly in stream
 * order and skip any field newer than the stream's leading version byte. ReserveCapacity sizes
 * each list before it is filled. GetBaseArea builds the defender's base rectangle from static game
 * data, scaled by the combat grid resolution, and caches it.
 */
namespace SimulationShared.Combat
{
	public class CombatSetup : SimulationShared.IBinarySerializable
	{
		public enum ETargetType : byte
		{
			None = 0,
			PlayerBase = 1,
			NPCBase = 2,
			OwnFort = 3,
			POI = 4
		}

		public long CombatIdDb
		{
			get;
			private set;
		}

		public System.Collections.Generic.List<SimulationShared.Combat.CombatUnitSlot> AttackerSlots
		{
			get;
			private set;
		}

		public System.Collections.Generic.List<SimulationShared.Combat.CombatDefender> DefenderEntities
		{
			get;
			private set;
		}

		public System.Collections.Generic.List<SimulationShared.Combat.CombatUnitSlot> Supporters
		{
			get;
			private set;
		}

		public System.Collections.Generic.List<SimulationShared.Combat.CombatTacticalWeaponSlot> TacticalWeapons
		{
			get;
			private set;
		}

		[System.Runtime.Serialization.DataMember]
		public int GridWidth
		{
			get;
			private set;
		}

		/// <summary>
		/// This is the max Y, where all non processing happens
		/// </summary>
		public int GridHeight
		{
			get;
			private set;
		}

		/// <summary>
		/// Max duration of combat in combat steps
		/// </summary>
		public long CombatMaxDurationSteps
		{
			get;
			set;
		}

		public long AttackerPlayerId
		{
			get;
			set;
		}

		public short AttackerTechLevel
		{
			get;
			set;
		}

		public long AttackerBaseId
		{
			get;
			set;
		}

		public long DefenderPlayerId
		{
			get;
			set;
		}

		public long DefenderOwnerPlayerId
		{
			get;
			set;
		}

		public short DefenderTechLevel
		{
			get;
			set;
		}

		public long DefenderBaseId
		{
			get;
			set;
		}

		public int DefenderBaseAreaId
		{
			get;
			set;
		}

		public short DefenderBoostPercent
		{
			get;
			set;
		}

		public byte NpcBaseType
		{
			get;
			set;
		}

		public SimulationShared.ECheatFlag CheatFlags
		{
			get;
			set;
		}

		public int ActiveStoryId
		{
			get;
			set;
		}

		public bool HasDoubleAttackCharge
		{
			get;
			set;
		}

		public long DefenderAllianceId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the base area valid for the combat
		/// </summary>
		private SimulationShared.Combat.Math.Rectangle BaseArea
		{
			get;
			set;
		}

		private long m_iAttackerAllianceId;

		public long AttackerAllianceId
		{
			get
			{
				return m_iAttackerAllianceId;
			}
			set
			{
				m_iAttackerAllianceId = value;
			}
		}

		private short m_iCommandPoints;

		public short CommandPoints
		{
			get
			{
				return m_iCommandPoints;
			}
			set
			{
				m_iCommandPoints = value;
			}
		}

		private short m_iCommandPointsMax;

		public short CommandPointsMax
		{
			get
			{
				return m_iCommandPointsMax;
			}
			set
			{
				m_iCommandPointsMax = value;
			}
		}

		private uint m_uiCombatLocation;

		public uint CombatLocation
		{
			get
			{
				return m_uiCombatLocation;
			}
			set
			{
				m_uiCombatLocation = value;
			}
		}

		private System.Collections.Generic.Dictionary<short, short> m_dItems;

		public System.Collections.Generic.Dictionary<short, short> Items
		{
			get
			{
				return m_dItems;
			}
			set
			{
				m_dItems = value;
			}
		}

		private byte m_iOffenseHQLevel;

		public byte OffenseHQLevel
		{
			get
			{
				return m_iOffenseHQLevel;
			}
			set
			{
				m_iOffenseHQLevel = value;
			}
		}

		/// <summary>
		/// Only the constructor assigns the four lists. The read methods clear and refill them in
		/// place, so references held by callers stay valid after a reread.
		/// </summary>
		public CombatSetup()
		{
			AttackerSlots = new System.Collections.Generic.List<SimulationShared.Combat.CombatUnitSlot>(8);
			DefenderEntities = new System.Collections.Generic.List<SimulationShared.Combat.CombatDefender>(8);
			Supporters = new System.Collections.Generic.List<SimulationShared.Combat.CombatUnitSlot>(8);
			TacticalWeapons = new System.Collections.Generic.List<SimulationShared.Combat.CombatTacticalWeaponSlot>(4);
		}

		public SimulationShared.Combat.Math.Rectangle GetBaseArea()
		{
			// The first call decides between two ways of computing the rectangle, and every later
			// call returns the cached result.
			if (BaseArea == null)
			{
				// A defender player id of zero or below is treated as an NPC base, whose size
				// comes from the NPC base-type tables rather than a player base area.
				if (DefenderPlayerId <= 0L)
				{
					GameStaticData.MDNPCBaseTypeData typeData = GameStaticData.MDMain.Instance.NPCBaseData.TypeData.GetByKey((GameStaticData.ENPCBaseType)NpcBaseType);
					// In this branch DefenderBaseAreaId is used as the level id within the NPC
					// type. When no level matches, the last level listed is used instead.
					GameStaticData.MDNPCLevelData levelData = typeData.Levels.GetById(DefenderBaseAreaId);
					if (levelData == null)
					{
						levelData = System.Linq.Enumerable.Last(typeData.Levels);
					}
					// Sizes here are in base cells and are converted by GridResolution, with the
					// rectangle anchored at the origin. For example, area 10x8 with PreBaseSizeY
					// 2, ReserveSizeY 3 and resolution 4 gives height (8+2+3)*4 = 52 and width 40.
					int height = levelData.BaseAreaHeight + GameStaticData.MDMain.Instance.Base.PreBaseSizeY + GameStaticData.MDMain.Instance.Base.ReserveSizeY;
					int width = levelData.BaseAreaWidth;
					BaseArea = new SimulationShared.Combat.Math.Rectangle(0, 0, width * GameStaticData.MDMain.Instance.Combat.GridResolution, height * GameStaticData.MDMain.Instance.Combat.GridResolution);
				}
				else
				{
					GameStaticData.MDBaseArea area = GameStaticData.MDMain.Instance.Base.Areas.GetById(DefenderBaseAreaId);
					int x = area.X1 * GameStaticData.MDMain.Instance.Combat.GridResolution;
					int y = area.Y1 * GameStaticData.MDMain.Instance.Combat.GridResolution;
					int width = area.Width * GameStaticData.MDMain.Instance.Combat.GridResolution;
					// Only x, y and width come from the area table. The height runs from the
					// area's top edge to GridHeight, so GridHeight must already be read before the
					// first call. For example, Y1 5, resolution 4 and GridHeight 100 give y 20 and
					// height 80.
					int height = GridHeight - y;
					BaseArea = new SimulationShared.Combat.Math.Rectangle(x, y, width, height);
				}
			}
			return BaseArea;
		}

		/// <summary>
		/// Pre-sizes a list from an untrusted count, capping the capacity at the bytes left in the
		/// stream. For example, a count of 1,000,000 with 200 bytes remaining reserves 200 slots. A
		/// zero or negative count, or a stream that cannot seek, leaves the capacity as it is.
		/// </summary>
		private static void ReserveCapacity<T>(System.Collections.Generic.List<T> _list, int _count, System.IO.BinaryReader _reader)
		{
			if (_count <= 0)
			{
				return;
			}
			System.IO.Stream stream = _reader.BaseStream;
			if (stream == null || !stream.CanSeek)
			{
				return;
			}
			long remaining = stream.Length - stream.Position;
			// Callers clear the list first, so the new capacity is never below Count. The loop
			// that follows still adds the full count and grows the list as needed.
			_list.Capacity = (int)System.Math.Max(0L, System.Math.Min((long)_count, remaining));
		}

		public static SimulationShared.Combat.CombatSetup Deserialize(byte[] _data)
		{
			// Null or empty input returns null. A version byte outside the accepted range still
			// returns a setup object, just with default values.
			if (_data != null && _data.Length > 0)
			{
				using (System.IO.BinaryReader _reader = new System.IO.BinaryReader(new System.IO.MemoryStream(_data), System.Text.Encoding.UTF8))
				{
					CombatSetup combatSetup = new CombatSetup();
					combatSetup.ReadBinaryStream(_reader);
					return combatSetup;
				}
			}
			return null;
		}

		public void ReadBinaryStream(System.IO.BinaryReader _reader)
		{
			// A process-wide flag picks the layout, so every stream read in one process is parsed
			// the same way.
			if (Frontend.Version.UseOldVersion)
			{
				ReadBinaryStreamOldVersion(_reader);
				return;
			}
			byte version = _reader.ReadByte();
			// Out-of-range versions stop after the version byte, leaving lists and fields at their
			// current values. Versions 1 to 14 are accepted, and version 14 reads the same fields
			// as 13 here.
			if (version < 1 || version > 14)
			{
				return;
			}
			CombatIdDb = _reader.ReadInt64();
			int attackerCount = _reader.ReadInt32();
			AttackerSlots.Clear();
			ReserveCapacity(AttackerSlots, attackerCount, _reader);
			for (int i = 0; i < attackerCount; i++)
			{
				// In this layout each unit slot is built from the reader and the stream version.
				// The old layout reads slots without the version.
				CombatUnitSlot item = new CombatUnitSlot(_reader, version);
				AttackerSlots.Add(item);
			}
			int defenderCount = _reader.ReadInt32();
			DefenderEntities.Clear();
			ReserveCapacity(DefenderEntities, defenderCount, _reader);
			for (int j = 0; j < defenderCount; j++)
			{
				CombatDefender combatDefender = new CombatDefender();
				combatDefender.ReadBinaryStream(_reader);
				DefenderEntities.Add(combatDefender);
			}
			int supporterCount = _reader.ReadInt32();
			Supporters.Clear();
			ReserveCapacity(Supporters, supporterCount, _reader);
			for (int k = 0; k < supporterCount; k++)
			{
				CombatUnitSlot supporter = new CombatUnitSlot(_reader, version);
				Supporters.Add(supporter);
			}
			int tacticalWeaponCount = _reader.ReadInt32();
			TacticalWeapons.Clear();
			ReserveCapacity(TacticalWeapons, tacticalWeaponCount, _reader);
			for (int l = 0; l < tacticalWeaponCount; l++)
			{
				CombatTacticalWeaponSlot combatTacticalWeaponSlot = new CombatTacticalWeaponSlot();
				combatTacticalWeaponSlot.ReadBinaryStream(_reader);
				TacticalWeapons.Add(combatTacticalWeaponSlot);
			}
			if (version >= 12)
			{
				// Items exist only from version 12 on and use a 16-bit count. A count of zero or
				// below leaves Items untouched, which is null on a fresh instance.
				short itemCount = _reader.ReadInt16();
				if (itemCount > 0)
				{
					Items = new System.Collections.Generic.Dictionary<short, short>(itemCount);
					for (short i = 0; i < itemCount; i++)
					{
						// C# evaluates arguments left to right, so the key is read before the
						// value. A repeated key makes Dictionary.Add throw and aborts the read.
						Items.Add(_reader.ReadInt16(), _reader.ReadInt16());
					}
				}
			}
			// From here on, scalar fields follow in a fixed order. Each version check must sit
			// exactly where that field appears in the stream, or every later value is read from
			// the wrong bytes.
			GridWidth = _reader.ReadInt32();
			GridHeight = _reader.ReadInt32();
			CombatMaxDurationSteps = _reader.ReadInt64();
			AttackerPlayerId = _reader.ReadInt64();
			AttackerTechLevel = _reader.ReadInt16();
			AttackerBaseId = _reader.ReadInt64();
			DefenderPlayerId = _reader.ReadInt64();
			if (version >= 5)
			{
				DefenderOwnerPlayerId = _reader.ReadInt64();
			}
			DefenderTechLevel = _reader.ReadInt16();
			DefenderBaseId = _reader.ReadInt64();
			DefenderBaseAreaId = _reader.ReadInt32();
			if (version >= 4)
			{
				DefenderBoostPercent = _reader.ReadInt16();
			}
			NpcBaseType = _reader.ReadByte();
			if (version >= 3)
			{
				CheatFlags = (ECheatFlag)_reader.ReadInt32();
			}
			if (version >= 6)
			{
				ActiveStoryId = _reader.ReadInt32();
			}
			if (version >= 7)
			{
				HasDoubleAttackCharge = _reader.ReadBoolean();
			}
			if (version >= 8)
			{
				AttackerAllianceId = _reader.ReadInt64();
				DefenderAllianceId = _reader.ReadInt64();
				// Versions 8 and 9 carry two extra bytes after the alliance ids. They are read and
				// discarded so the command-point fields stay aligned, and from version 10 they are
				// absent.
				if (version < 10)
				{
					_reader.ReadByte();
					_reader.ReadByte();
				}
			}
			if (version >= 9)
			{
				CommandPoints = _reader.ReadInt16();
			}
			if (version >= 10)
			{
				CommandPointsMax = _reader.ReadInt16();
			}
			if (version >= 11)
			{
				CombatLocation = _reader.ReadUInt32();
			}
			if (version >= 13)
			{
				OffenseHQLevel = _reader.ReadByte();
			}
		}

		/// <summary>
		/// Same field order and version gates as ReadBinaryStream, but it accepts only versions 1
		/// to 13. Unit slots here use their parameterless constructor plus ReadBinaryStream.
		/// </summary>
		public void ReadBinaryStreamOldVersion(System.IO.BinaryReader _reader)
		{
			byte version = _reader.ReadByte();
			if (version < 1 || version > 13)
			{
				return;
			}
			CombatIdDb = _reader.ReadInt64();
			int attackerCount = _reader.ReadInt32();
			AttackerSlots.Clear();
			ReserveCapacity(AttackerSlots, attackerCount, _reader);
			for (int i = 0; i < attackerCount; i++)
			{
				CombatUnitSlot item = new CombatUnitSlot();
				item.ReadBinaryStream(_reader);
				AttackerSlots.Add(item);
			}
			int defenderCount = _reader.ReadInt32();
			DefenderEntities.Clear();
			ReserveCapacity(DefenderEntities, defenderCount, _reader);
			for (int j = 0; j < defenderCount; j++)
			{
				CombatDefender combatDefender = new CombatDefender();
				combatDefender.ReadBinaryStream(_reader);
				DefenderEntities.Add(combatDefender);
			}
			int supporterCount = _reader.ReadInt32();
			Supporters.Clear();
			ReserveCapacity(Supporters, supporterCount, _reader);
			for (int k = 0; k < supporterCount; k++)
			{
				CombatUnitSlot supporter = new CombatUnitSlot();
				supporter.ReadBinaryStream(_reader);
				Supporters.Add(supporter);
			}
			int tacticalWeaponCount = _reader.ReadInt32();
			TacticalWeapons.Clear();
			ReserveCapacity(TacticalWeapons, tacticalWeaponCount, _reader);
			for (int l = 0; l < tacticalWeaponCount; l++)
			{
				CombatTacticalWeaponSlot combatTacticalWeaponSlot = new CombatTacticalWeaponSlot();
				combatTacticalWeaponSlot.ReadBinaryStream(_reader);
				TacticalWeapons.Add(combatTacticalWeaponSlot);
			}
			// Items handling matches the current layout: from version 12, a 16-bit count of key
			// and value pairs, skipped when the count is not positive.
			if (version >= 12)
			{
				short itemCount = _reader.ReadInt16();
				if (itemCount > 0)
				{
					Items = new System.Collections.Generic.Dictionary<short, short>(itemCount);
					for (short i = 0; i < itemCount; i++)
					{
						Items.Add(_reader.ReadInt16(), _reader.ReadInt16());
					}
				}
			}
			GridWidth = _reader.ReadInt32();
			GridHeight = _reader.ReadInt32();
			CombatMaxDurationSteps = _reader.ReadInt64();
			AttackerPlayerId = _reader.ReadInt64();
			AttackerTechLevel = _reader.ReadInt16();
			AttackerBaseId = _reader.ReadInt64();
			DefenderPlayerId = _reader.ReadInt64();
			if (version >= 5)
			{
				DefenderOwnerPlayerId = _reader.ReadInt64();
			}
			DefenderTechLevel = _reader.ReadInt16();
			DefenderBaseId = _reader.ReadInt64();
			DefenderBaseAreaId = _reader.ReadInt32();
			if (version >= 4)
			{
				DefenderBoostPercent = _reader.ReadInt16();
			}
			NpcBaseType = _reader.ReadByte();
			if (version >= 3)
			{
				CheatFlags = (ECheatFlag)_reader.ReadInt32();
			}
			if (version >= 6)
			{
				ActiveStoryId = _reader.ReadInt32();
			}
			if (version >= 7)
			{
				HasDoubleAttackCharge = _reader.ReadBoolean();
			}
			if (version >= 8)
			{
				AttackerAllianceId = _reader.ReadInt64();
				DefenderAllianceId = _reader.ReadInt64();
				// As in the current layout, versions 8 and 9 carry two unused bytes here that must
				// be consumed.
				if (version < 10)
				{
					_reader.ReadByte();
					_reader.ReadByte();
				}
			}
			if (version >= 9)
			{
				CommandPoints = _reader.ReadInt16();
			}
			if (version >= 10)
			{
				CommandPointsMax = _reader.ReadInt16();
			}
			if (version >= 11)
			{
				CombatLocation = _reader.ReadUInt32();
			}
			// OffenseHQLevel is the last field. Anything after it in the stream is left unread.
			if (version >= 13)
			{
				OffenseHQLevel = _reader.ReadByte();
			}
		}
	}
}
