/*
 * Keeps a shadow copy of a point of interest's id, MDId, position, level, type and alliance id,
 * read from a binary update stream. ParseUpdateData reads a UInt32 field id and its value until id
 * 0. Each differing value is stored here and, while CanSync allows, passed to the matching setter
 * on the GameState.POI created in the constructor. The client is added to changedObjects at the
 * end only if a setter returned true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class POI : IPOI
	{
		private long m_Id;
		private short m_MDId;
		private uint m_Position;
		private byte m_Level;
		private byte m_Type;
		private long m_AllianceId;

        public POI()
        {
            m_ClientObject = new GameState.POI(this);
        }

        private GameState.POI m_ClientObject;
        public GameState.POI ClientObject
        {
            get { return m_ClientObject; }
        }

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changes = false;
			while (true)
			{
				// The field ids that can appear are fixed by the cases below; any other id reads
				// no value, so the following bytes would be taken as the next id.
				uint fieldId = reader.ReadUInt32();
				switch (fieldId)
				{
					case 0:
						if (changes && changedObjects != null)
						{
							changedObjects.Add(m_ClientObject);
						}
						return;

					case 717046770:
					{
						long value = reader.ReadInt64();
						if (m_Id != value)
						{
							m_Id = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetId(value);
							}
						}
						break;
					}

					case 1422732269:
					{
						short value = reader.ReadInt16();
						if (m_MDId != value)
						{
							m_MDId = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetMDId(value);
							}
						}
						break;
					}

					case 3210380963:
					{
						// Read as an unsigned 32-bit value and stored unchanged.
						uint value = reader.ReadUInt32();
						if (m_Position != value)
						{
							m_Position = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetPosition(value);
							}
						}
						break;
					}

					case 1529602839:
					{
						// Level and Type are single bytes, 0 to 255.
						byte value = reader.ReadByte();
						if (m_Level != value)
						{
							m_Level = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetLevel(value);
							}
						}
						break;
					}

					case 753727511:
					{
						byte value = reader.ReadByte();
						if (m_Type != value)
						{
							m_Type = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetType(value);
							}
						}
						break;
					}

					case 1485758306:
					{
						// Stored and forwarded as a plain Int64; no lookup of the alliance is made
						// here.
						long value = reader.ReadInt64();
						if (m_AllianceId != value)
						{
							m_AllianceId = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetAllianceId(value);
							}
						}
						break;
					}
				}
			}
		}

	  #region Implementation of IPOI

	  long IPOI.Id
	  {
	    get { return m_Id; }
	  }

	  short IPOI.MDId
	  {
	    get { return m_MDId; }
	  }

	  uint IPOI.Position
	  {
	    get { return m_Position; }
	  }

	  byte IPOI.Level
	  {
	    get { return m_Level; }
	  }

	  byte IPOI.Type
	  {
	    get { return m_Type; }
	  }

	  long IPOI.AllianceId
	  {
	    get { return m_AllianceId; }
	  }
	  #endregion
	}
}
