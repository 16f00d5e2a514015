/*
 * Keeps the server's set of PlayerStoryEvent shadows, keyed by 32-bit id, and mirrors its
 * membership into a paired GameState.PlayerStoryEventListHelper created in the constructor.
 * ParseUpdateData reads put and remove records until tag 0; a put passes the rest of its record to
 * the event's own parser. SyncStoryEvents brings a client dictionary into line with the shadow map
 * by key.
 */
using GameState;
using SyraLin.Network;
using System.Collections.Generic;
using System.IO;

namespace GameState.Shadow
{
	public class PlayerStoryEventListHelper : IPlayerStoryEventListHelper
	{
		public event Change OnChange;

		private Dictionary<int, PlayerStoryEvent> m_StoryEvents = new Dictionary<int, PlayerStoryEvent>();
		private GameState.PlayerStoryEventListHelper m_ClientObject;

		public PlayerStoryEventListHelper()
		{
			this.m_ClientObject = new GameState.PlayerStoryEventListHelper(this);
		}

		public GameState.PlayerStoryEventListHelper ClientObject
		{
			get { return this.m_ClientObject; }
		}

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
					case 2228195732: // StoryEvents, put
						{
							// Story event keys are 32-bit on the wire, unlike the 64-bit keys of
							// the other list helpers. A put is 4 key bytes followed by the event's
							// own tagged record.
							int key = reader.ReadInt32();
							PlayerStoryEvent val;
							if (!m_StoryEvents.TryGetValue(key, out val))
							{
								// Adopting the shadow of a client event that already exists keeps
								// one pair per key.
								GameState.PlayerStoryEvent cval = m_ClientObject == null ? null : m_ClientObject.GetStoryEvents(key);
								if (cval != null)
									val = cval.Shadow;
								else
									val = new PlayerStoryEvent();
								m_StoryEvents.Add(key, val);
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										m_ClientObject.InsertStoryEvents(key, val.ClientObject);
									else
										m_ClientObject.ForceStoryEventsSync();
								}
								changed = true;
							}
							val.ParseUpdateData(reader, changedObjects);
						}
						break;
					case 1770874655: // StoryEvents, remove
						{
							int key = reader.ReadInt32();
							// Only a key that was present triggers the client update and the
							// change flag. A remove for an unknown key just consumes its 4 bytes.
							if (m_StoryEvents.Remove(key))
							{
								if (m_ClientObject.CanSync)
									m_ClientObject.RemoveStoryEvents(key);
								else
									m_ClientObject.ForceStoryEventsSync();
								changed = true;
							}
						}
						break;
				}
			}
		}

		IEnumerable<IPlayerStoryEvent> IPlayerStoryEventListHelper.AllStoryEvents { get { return m_StoryEvents.Values; } }

		/// <summary>
		/// Compares keys only: for shadow {7} and client {7,9}, it removes 9 and returns true. If
		/// the key sets already match, it returns false, even when the values differ.
		/// </summary>
		internal bool SyncStoryEvents(Dictionary<int, GameState.PlayerStoryEvent> clientContainer)
		{
			bool changed = false;
			foreach (var pair in m_StoryEvents)
			{
				if (!clientContainer.ContainsKey(pair.Key))
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<int> keysToRemove = new List<int>();
			foreach (var key in clientContainer.Keys)
			{
				if (!m_StoryEvents.ContainsKey(key))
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
