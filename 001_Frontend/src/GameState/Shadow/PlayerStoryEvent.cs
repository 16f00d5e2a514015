/*
 * Mirrors a player story event, two ids, a start step and an optional alliance name, from network
 * update messages into a paired GameState.PlayerStoryEvent. ParseUpdateData uses the same
 * tag-value loop as the other shadow types: differing values update the shadow fields and are
 * forwarded while CanSync is true. The client object is reported once at the zero tag if any
 * setter returned true. Unlike the other shadow types here, this one declares no OnChange event.
 */
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class PlayerStoryEvent : IPlayerStoryEvent
    {
		private int m_StoryEventMDId;
		private long m_StartStep;
		/// <summary>
		/// This is null until a message sends a non-zero presence byte for it. The sender can also
		/// set it back to null explicitly.
		/// </summary>
		private string m_AllianceNamePlayer;
		private int m_POIMDId;
		
		private GameState.PlayerStoryEvent m_ClientObject;
		public PlayerStoryEvent()
		{
			m_ClientObject = new GameState.PlayerStoryEvent(this);
		}
		public GameState.PlayerStoryEvent ClientObject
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
					case 0x6AD95643:
					{
						var newStoryEventMDId = reader.ReadInt32();
						if(m_StoryEventMDId != newStoryEventMDId)
						{
							m_StoryEventMDId = newStoryEventMDId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetStoryEventMDId(newStoryEventMDId);
						}
						continue;
					}
					case 0x207AD5FD:
					{
						var newStartStep = reader.ReadInt64();
						if(m_StartStep != newStartStep)
						{
							m_StartStep = newStartStep;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetStartStep(newStartStep);
						}
						continue;
					}
					case 0x92E2AC4F:
					{
						// A zero presence byte yields null; any other byte is followed by a
						// length-prefixed string. Switching between null and an empty string
						// counts as a change, since != treats them as different.
						var newAllianceNamePlayer = reader.ReadByte() == 0 ? null : reader.ReadString();
						if(m_AllianceNamePlayer != newAllianceNamePlayer)
						{
							m_AllianceNamePlayer = newAllianceNamePlayer;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetAllianceNamePlayer(newAllianceNamePlayer);
						}
						continue;
					}
					case 0x60DD40B9:
					{
						var newPOIMDId = reader.ReadInt32();
						if(m_POIMDId != newPOIMDId)
						{
							m_POIMDId = newPOIMDId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetPOIMDId(newPOIMDId);
						}
						continue;
					}
				}
		}
		
		int IPlayerStoryEvent.StoryEventMDId { get { return m_StoryEventMDId; } }
		long IPlayerStoryEvent.StartStep { get { return m_StartStep; } }
		string IPlayerStoryEvent.AllianceNamePlayer { get { return m_AllianceNamePlayer; } }
		int IPlayerStoryEvent.POIMDId { get { return m_POIMDId; } }
	}
}
