/*
 * Mirrors an NPC unit's id, MDUnitId, position, upgrade level and hitpoint ratio from network
 * update messages into a paired GameState.NPCUnit. ParseUpdateData reads uint32 tags, each
 * followed by a fixed-width value, until it reads a zero tag. It stores values that differ and
 * forwards them while the client object's CanSync is true. At the end it adds the client object to
 * the changed set if any setter returned true.
 */
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class NPCUnit : INPCUnit
    {
		private long m_Id;
		private int m_MDUnitId;
		private int m_Position;
		private short m_UpgradeLevel;
		private double m_HitpointRatio;
		
		public event Change OnChange;

		private GameState.NPCUnit m_ClientObject;
		public NPCUnit()
		{
			m_ClientObject = new GameState.NPCUnit(this);
		}
		public GameState.NPCUnit ClientObject
		{
			get { return m_ClientObject; }
		}

		internal void ParseUpdateData(BinaryReader reader, HashSet<SyraLin.Network.ISync> changedObjects)
		{
			bool changed = false;
			
			while(true)
				switch(reader.ReadUInt32())
				{
					case 0:
						if(changed && changedObjects != null)
							changedObjects.Add(m_ClientObject);
						return;
					case 0x2ABD43F2:
					{
						var newId = reader.ReadInt64();
						if(m_Id != newId)
						{
							m_Id = newId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetId(newId);
						}
						continue;
					}
					case 0x630D205F:
					{
						// This tag and the upgrade-level tag have the same values as in
						// SupportUnit, and both types read these fields with matching widths,
						// int32 and int16.
						var newMDUnitId = reader.ReadInt32();
						if(m_MDUnitId != newMDUnitId)
						{
							m_MDUnitId = newMDUnitId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetMDUnitId(newMDUnitId);
						}
						continue;
					}
					case 0xBF5A86A3:
					{
						var newPosition = reader.ReadInt32();
						if(m_Position != newPosition)
						{
							m_Position = newPosition;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetPosition(newPosition);
						}
						continue;
					}
					case 0x6AC90FEA:
					{
						var newUpgradeLevel = reader.ReadInt16();
						if(m_UpgradeLevel != newUpgradeLevel)
						{
							m_UpgradeLevel = newUpgradeLevel;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetUpgradeLevel(newUpgradeLevel);
						}
						continue;
					}
					case 0x19741BD8:
					{
						// The ratio arrives as an eight-byte double and is compared exactly. NaN
						// never equals itself, so a NaN value is stored and forwarded again on
						// every message that carries it.
						var newHitpointRatio = reader.ReadDouble();
						if(m_HitpointRatio != newHitpointRatio)
						{
							m_HitpointRatio = newHitpointRatio;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetHitpointRatio(newHitpointRatio);
						}
						continue;
					}
				}
		}
		
		long INPCUnit.Id { get { return m_Id; } }
		int INPCUnit.MDUnitId { get { return m_MDUnitId; } }
		int INPCUnit.Position { get { return m_Position; } }
		short INPCUnit.UpgradeLevel { get { return m_UpgradeLevel; } }
		double INPCUnit.HitpointRatio { get { return m_HitpointRatio; } }
	}
}
