/*
 * Mirrors a support unit's MDUnitId, upgrade level, slot byte and last merge result byte from
 * network update messages into a paired GameState.SupportUnit. ParseUpdateData reads tag-value
 * pairs until a zero tag and updates each differing shadow field. It forwards that value to the
 * client object when CanSync is true. At the end it adds the client object to the changed set
 * once, if any setter returned true.
 */
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class SupportUnit : ISupportUnit
    {
		private int m_MDUnitId;
		private short m_UpgradeLevel;
		private byte m_Slot;
		private byte m_LastMergeResult;
		
		public event Change OnChange;

		private GameState.SupportUnit m_ClientObject;
		public SupportUnit()
		{
			m_ClientObject = new GameState.SupportUnit(this);
		}
		public GameState.SupportUnit ClientObject
		{
			get { return m_ClientObject; }
		}

		/// <summary>
		/// changedObjects may be null, and then updates are applied without being reported.
		/// </summary>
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
					case 0x630D205F:
					{
						var newMDUnitId = reader.ReadInt32();
						if(m_MDUnitId != newMDUnitId)
						{
							m_MDUnitId = newMDUnitId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetMDUnitId(newMDUnitId);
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
					case 0x0C3C8F59:
					{
						// Slot and merge result are single bytes holding 0 to 255. A byte equal to
						// the stored one skips the setter, including 0 on a new object.
						var newSlot = reader.ReadByte();
						if(m_Slot != newSlot)
						{
							m_Slot = newSlot;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetSlot(newSlot);
						}
						continue;
					}
					case 0x3B9ECA09:
					{
						var newLastMergeResult = reader.ReadByte();
						if(m_LastMergeResult != newLastMergeResult)
						{
							m_LastMergeResult = newLastMergeResult;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetLastMergeResult(newLastMergeResult);
						}
						continue;
					}
				}
		}
		
		int ISupportUnit.MDUnitId { get { return m_MDUnitId; } }
		short ISupportUnit.UpgradeLevel { get { return m_UpgradeLevel; } }
		byte ISupportUnit.Slot { get { return m_Slot; } }
		byte ISupportUnit.LastMergeResult { get { return m_LastMergeResult; } }
	}
}
