/*
 * Mirrors one alliance relation, another alliance's id and a relation byte, from network updates
 * into a paired GameState.AllianceRelation. It reads tag-and-value pairs until a zero tag and
 * reports the client object once per message when a setter returns true.
 */
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class AllianceRelation : IAllianceRelation
    {
		private long m_OtherAllianceId;
		private byte m_Relation;
		
		public event Change OnChange;

		private GameState.AllianceRelation m_ClientObject;
		public AllianceRelation()
		{
			m_ClientObject = new GameState.AllianceRelation(this);
		}
		public GameState.AllianceRelation ClientObject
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
					case 0x4328C954:
					{
						var newOtherAllianceId = reader.ReadInt64();
						if(m_OtherAllianceId != newOtherAllianceId)
						{
							m_OtherAllianceId = newOtherAllianceId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetOtherAllianceId(newOtherAllianceId);
						}
						continue;
					}
					case 0x9BFF251F:
					{
						// An unchanged byte, such as 2 arriving when m_Relation is already 2,
						// skips the setter and leaves changed as it was.
						var newRelation = reader.ReadByte();
						if(m_Relation != newRelation)
						{
							m_Relation = newRelation;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetRelation(newRelation);
						}
						continue;
					}
				}
		}
		
		long IAllianceRelation.OtherAllianceId { get { return m_OtherAllianceId; } }
		byte IAllianceRelation.Relation { get { return m_Relation; } }
	}
}
