/*
 * Keeps the server's set of PlayerMission shadows, keyed by 64-bit id, and mirrors its membership
 * into a paired GameState.PlayerMissionListHelper created in the constructor. ParseUpdateData
 * handles only put and remove records. Each put passes the rest of its record to the mission's own
 * parser, which reports the mission's field changes itself. SyncPlayerMissions makes a given
 * client dictionary match the shadow map's keys.
 */
using GameState;
using SyraLin.Network;
using System.Collections.Generic;
using System.IO;

namespace GameState.Shadow
{
	public class PlayerMissionListHelper : IPlayerMissionListHelper
	{
		public event Change OnChange;

		private Dictionary<long, PlayerMission> m_PlayerMissions = new Dictionary<long, PlayerMission>();
		private GameState.PlayerMissionListHelper m_ClientObject;

		public PlayerMissionListHelper()
		{
			this.m_ClientObject = new GameState.PlayerMissionListHelper(this);
		}

		public GameState.PlayerMissionListHelper ClientObject
		{
			get { return this.m_ClientObject; }
		}

		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			// Set only when a key is added or removed. This helper enters changedObjects for
			// membership changes, not for changes inside a mission.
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
					case 358600904: // PlayerMissions, put
						{
							long key = reader.ReadInt64();
							PlayerMission val;
							// When the client already holds a mission for the key, its shadow is
							// adopted, so each key keeps a single client–shadow pair.
							if (!m_PlayerMissions.TryGetValue(key, out val))
							{
								GameState.PlayerMission cval = m_ClientObject == null ? null : m_ClientObject.GetPlayerMissions(key);
								if (cval != null)
									val = cval.Shadow;
								else
									val = new PlayerMission();
								m_PlayerMissions.Add(key, val);
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										m_ClientObject.InsertPlayerMissions(key, val.ClientObject);
									else
										m_ClientObject.ForcePlayerMissionsSync();
								}
								changed = true;
							}
							val.ParseUpdateData(reader, changedObjects);
						}
						break;
					case 197257857: // PlayerMissions, remove
						{
							long key = reader.ReadInt64();
							if (m_PlayerMissions.Remove(key))
							{
								if (m_ClientObject.CanSync)
									m_ClientObject.RemovePlayerMissions(key);
								else
									m_ClientObject.ForcePlayerMissionsSync();
								changed = true;
							}
						}
						break;
				}
			}
		}

		IEnumerable<IPlayerMission> IPlayerMissionListHelper.AllPlayerMissions { get { return m_PlayerMissions.Values; } }
		/// <summary>
		/// Keys and values are live views of the dictionary. They reflect later parses and cannot
		/// be enumerated while ParseUpdateData changes the map.
		/// </summary>
		IEnumerable<long> IPlayerMissionListHelper.AllPlayerMissionsKeys { get { return m_PlayerMissions.Keys; } }

		/// <summary>
		/// Adds missing keys, then removes extra ones, which are first collected in a list so the
		/// dictionary is not changed during enumeration. Returns true if either step changed
		/// anything.
		/// </summary>
		internal bool SyncPlayerMissions(Dictionary<long, GameState.PlayerMission> clientContainer)
		{
			bool changed = false;
			foreach (var pair in m_PlayerMissions)
			{
				if (!clientContainer.ContainsKey(pair.Key))
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<long> keysToRemove = new List<long>();
			foreach (var key in clientContainer.Keys)
			{
				if (!m_PlayerMissions.ContainsKey(key))
				{
					changed = true;
					keysToRemove.Add(key);
				}
			}
			foreach (var key in keysToRemove)
			{
				clientContainer.Remove(key);
			}
			return changed;
		}
	}
}
