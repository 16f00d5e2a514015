/*
 * Mirrors a player's achievement record, its id, state byte, two timestamps and progress counter,
 * from network updates into a paired GameState.PlayerAchievement. ParseUpdateData walks tag-value
 * pairs until a zero tag and keeps each differing value in the shadow fields. It forwards that
 * value to the client object when CanSync is true. If any setter returned true, it reports the
 * client object in the changed set once. Reading Changeable always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class PlayerAchievement : IPlayerAchievement
    {
		private int m_AchievementId;
		private byte m_State;
		private DateTime m_VisibleTime;
		private DateTime m_CompletedTime;
		private long m_Progress;
		
		public event Change OnChange;

		private GameState.PlayerAchievement m_ClientObject;
		public PlayerAchievement()
		{
			m_ClientObject = new GameState.PlayerAchievement(this);
		}
		public GameState.PlayerAchievement ClientObject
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
					case 0x54DE2225:
					{
						var newAchievementId = reader.ReadInt32();
						if(m_AchievementId != newAchievementId)
						{
							m_AchievementId = newAchievementId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetAchievementId(newAchievementId);
						}
						continue;
					}
					case 0x6252FDFF:
					{
						var newState = reader.ReadByte();
						if(m_State != newState)
						{
							m_State = newState;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetState(newState);
						}
						continue;
					}
					case 0x0CDB4F06:
					{
						// Both timestamps are eight-byte values decoded with DateTime.FromBinary.
						// A zero value decodes to DateTime.MinValue, which equals the field's
						// default, so on a fresh object it is not reported as a change.
						var newVisibleTime = DateTime.FromBinary(reader.ReadInt64());
						if(m_VisibleTime != newVisibleTime)
						{
							m_VisibleTime = newVisibleTime;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetVisibleTime(newVisibleTime);
						}
						continue;
					}
					case 0xD8EE996D:
					{
						var newCompletedTime = DateTime.FromBinary(reader.ReadInt64());
						if(m_CompletedTime != newCompletedTime)
						{
							m_CompletedTime = newCompletedTime;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetCompletedTime(newCompletedTime);
						}
						continue;
					}
					case 0xDB779010:
					{
						// Progress is read as int64 here, while PlayerMission reads the same tag
						// as int32, so the width depends on the receiving type and not on the tag.
						var newProgress = reader.ReadInt64();
						if(m_Progress != newProgress)
						{
							m_Progress = newProgress;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetProgress(newProgress);
						}
						continue;
					}
				}
		}
		
		int IPlayerAchievement.AchievementId { get { return m_AchievementId; } }
		byte IPlayerAchievement.State { get { return m_State; } }
		DateTime IPlayerAchievement.VisibleTime { get { return m_VisibleTime; } }
		DateTime IPlayerAchievement.CompletedTime { get { return m_CompletedTime; } }
		long IPlayerAchievement.Progress { get { return m_Progress; } }
		public IPlayerAchievementChangeable Changeable { get { throw new System.NotSupportedException(); } }
	}
}
