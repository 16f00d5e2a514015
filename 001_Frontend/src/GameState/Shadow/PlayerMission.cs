/*
 * Mirrors one player mission, its ids, state, starting HQ level byte, three timestamps and
 * progress, from network update messages into a paired GameState.PlayerMission. ParseUpdateData
 * reads a uint32 tag, then a value whose width that tag fixes for this type, and repeats until it
 * reads a zero tag. A differing value always updates the shadow field, but reaches the client
 * object only while CanSync is true. At the terminator the client object is added to the changed
 * set once, if any setter returned true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class PlayerMission : IPlayerMission
    {
		/// <summary>
		/// Stored values start at type defaults, so a first message carrying 0 or DateTime.MinValue
		/// changes nothing and calls no setter.
		/// </summary>
		private long m_Id;
		private int m_IdMDMission;
		private byte m_State;
		private byte m_HQLevelStart;
		private DateTime m_DateCreated;
		private DateTime m_DateStarted;
		private DateTime m_DateCompleted;
		private int m_Progress;
		
		public event Change OnChange;

		private GameState.PlayerMission m_ClientObject;
		public PlayerMission()
		{
			m_ClientObject = new GameState.PlayerMission(this);
		}
		public GameState.PlayerMission ClientObject
		{
			get { return m_ClientObject; }
		}

		internal void ParseUpdateData(BinaryReader reader, HashSet<SyraLin.Network.ISync> changedObjects)
		{
			// changed only grows through |=, so one setter returning true is enough to report the
			// object, even if later setters in the same message return false.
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
						// The Id and State tags have the same values as in NPCUnit and
						// PlayerAchievement, and are read with the same widths, int64 and byte.
						var newId = reader.ReadInt64();
						if(m_Id != newId)
						{
							m_Id = newId;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetId(newId);
						}
						continue;
					}
					case 0x5E320E15:
					{
						var newIdMDMission = reader.ReadInt32();
						if(m_IdMDMission != newIdMDMission)
						{
							m_IdMDMission = newIdMDMission;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetIdMDMission(newIdMDMission);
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
					case 0x32E59FA2:
					{
						var newHQLevelStart = reader.ReadByte();
						if(m_HQLevelStart != newHQLevelStart)
						{
							m_HQLevelStart = newHQLevelStart;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetHQLevelStart(newHQLevelStart);
						}
						continue;
					}
					case 0xE69BD993:
					{
						// A created date whose ticks equal the stored one is ignored even if its
						// Kind differs, because DateTime inequality compares ticks only.
						var newDateCreated = DateTime.FromBinary(reader.ReadInt64());
						if(m_DateCreated != newDateCreated)
						{
							m_DateCreated = newDateCreated;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetDateCreated(newDateCreated);
						}
						continue;
					}
					case 0xE030F8F1:
					{
						var newDateStarted = DateTime.FromBinary(reader.ReadInt64());
						if(m_DateStarted != newDateStarted)
						{
							m_DateStarted = newDateStarted;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetDateStarted(newDateStarted);
						}
						continue;
					}
					case 0xE682B9FE:
					{
						var newDateCompleted = DateTime.FromBinary(reader.ReadInt64());
						if(m_DateCompleted != newDateCompleted)
						{
							m_DateCompleted = newDateCompleted;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetDateCompleted(newDateCompleted);
						}
						continue;
					}
					case 0xDB779010:
					{
						// Progress is read as a four-byte int for missions, unlike the eight-byte
						// read for the same tag in PlayerAchievement. The sender must use this
						// width for the following tags to line up.
						var newProgress = reader.ReadInt32();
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
		
		long IPlayerMission.Id { get { return m_Id; } }
		int IPlayerMission.IdMDMission { get { return m_IdMDMission; } }
		byte IPlayerMission.State { get { return m_State; } }
		byte IPlayerMission.HQLevelStart { get { return m_HQLevelStart; } }
		DateTime IPlayerMission.DateCreated { get { return m_DateCreated; } }
		DateTime IPlayerMission.DateStarted { get { return m_DateStarted; } }
		DateTime IPlayerMission.DateCompleted { get { return m_DateCompleted; } }
		int IPlayerMission.Progress { get { return m_Progress; } }
	}
}
