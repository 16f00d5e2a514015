/*
 * Holds the last server values for one special camp and pushes each changed value into a paired
 * GameState.SpecialCamp built in the constructor. PlayerFTUE creates or adopts instances when a
 * camp is put into its map, then hands this class the rest of that record. ParseUpdateData reads
 * tagged fields until tag 0 and adds the client object to changedObjects once if any setter
 * reported a change. The values are read back only through ISpecialCamp.
 */
using GameState;
using SyraLin.Network;
using System;
using System.Collections.Generic;
using System.IO;

namespace GameState.Shadow
{
	public class SpecialCamp : ISpecialCamp
	{
		public event Change OnChange;

		/// <summary>
		/// Fields start at their type defaults, so an incoming 0 for any of them is treated as
		/// unchanged and is not forwarded.
		/// </summary>
		private long m_Id;
		private uint m_Position;
		private byte m_Level;
		private byte m_Type;
		private byte m_UnitVariation;
		private short m_IdMDItem;
		private long m_SpawnStep;
		private GameState.SpecialCamp m_ClientObject;

		public SpecialCamp()
		{
			this.m_ClientObject = new GameState.SpecialCamp(this);
		}

		public GameState.SpecialCamp ClientObject
		{
			get { return this.m_ClientObject; }
		}

		/// <summary>
		/// Value widths per tag are: Id and SpawnStep 8 bytes, Position 4 bytes unsigned, Level,
		/// Type and UnitVariation 1 byte each, and IdMDItem 2 bytes. The end tag is 4 zero bytes. A
		/// record holding only Level 3 is therefore 4 tag bytes, 1 value byte and 4 end bytes.
		/// </summary>
		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changed = false;
			while (true)
			{
				uint propertyEnum = reader.ReadUInt32();
				switch (propertyEnum)
				{
					case 0: // end of data
						if (changed && changedObjects != null)
							changedObjects.Add(m_ClientObject);
						return;
					// This tag number matches Building's Id tag. Tags are resolved by whichever
					// class's parser is reading them, so the same number can name a field in each.
					case 717046770: // Id
						{
							long val = reader.ReadInt64();
							if (m_Id != val)
							{
								m_Id = val;
								if (m_ClientObject != null)
								{
									// When CanSync is false, the field is updated here but the
									// client keeps its old value and no change is counted.
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetId(val);
								}
							}
						}
						break;

					case 3210380963: // Position
						{
							uint val = reader.ReadUInt32();
							if (m_Position != val)
							{
								m_Position = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetPosition(val);
								}
							}
						}
						break;

					case 1529602839: // Level
						{
							byte val = reader.ReadByte();
							if (m_Level != val)
							{
								m_Level = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetLevel(val);
								}
							}
						}
						break;

					case 753727511: // Type
						{
							byte val = reader.ReadByte();
							if (m_Type != val)
							{
								m_Type = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetType(val);
								}
							}
						}
						break;

					case 149574990: // UnitVariation
						{
							byte val = reader.ReadByte();
							if (m_UnitVariation != val)
							{
								m_UnitVariation = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetUnitVariation(val);
								}
							}
						}
						break;

					case 2899434590: // IdMDItem
						{
							short val = reader.ReadInt16();
							if (m_IdMDItem != val)
							{
								m_IdMDItem = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetIdMDItem(val);
								}
							}
						}
						break;

					case 3735930263: // SpawnStep
						{
							long val = reader.ReadInt64();
							if (m_SpawnStep != val)
							{
								m_SpawnStep = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetSpawnStep(val);
								}
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// These are explicit implementations, readable only through an ISpecialCamp reference.
		/// </summary>
		long ISpecialCamp.Id { get { return m_Id; } }
		uint ISpecialCamp.Position { get { return m_Position; } }
		byte ISpecialCamp.Level { get { return m_Level; } }
		byte ISpecialCamp.Type { get { return m_Type; } }
		byte ISpecialCamp.UnitVariation { get { return m_UnitVariation; } }
		short ISpecialCamp.IdMDItem { get { return m_IdMDItem; } }
		long ISpecialCamp.SpawnStep { get { return m_SpawnStep; } }
	}
}
