/*
 * Root shadow of the synced world state. It owns shadows for server info, time, world config and
 * story events, keyed collections of shop catalogs, players, bases, NPC bases, alliances and POIs,
 * and a client-side World built around it. ParseUpdateData walks one tagged stream, where a tag
 * either sets the Complete flag, hands the reader to a child shadow that consumes its own block,
 * or adds, updates or removes one keyed entry. Entry changes reach the client at once when it can
 * sync; otherwise a forced collection sync is requested. The Sync methods reconcile client
 * dictionaries against the shadow ones by key.
 */
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class World: IWorld
	{
		private bool m_Complete;
		private GameState.World m_ClientObject;
		private ServerInfo m_ServerInfo;
		private Time m_Time;
		private WorldConfig m_WorldConfig;
		private StoryEventHelper m_StoryEventHelper;
		/// <summary>
		/// Keyed shadow collections; the keys are those read from the update stream, and the client
		/// dictionaries use the same keys.
		/// </summary>
		private Dictionary<int, ShopCatalog> m_ShopCatalogs;
		private Dictionary<long, Player> m_Players;
		private Dictionary<long, Base> m_Bases;
		private Dictionary<long, NPCBase> m_NPCBases;
		private Dictionary<long, Alliance> m_Alliances;
		private Dictionary<long, POI> m_POIs;
		public World()
		{
			// Child shadows and collections are created before the client World, so they exist
			// when the client object is built around this shadow.
			m_ServerInfo = new ServerInfo();
			m_Time = new Time();
			m_WorldConfig = new WorldConfig();
			m_StoryEventHelper = new StoryEventHelper();
			m_ShopCatalogs = new Dictionary<int, ShopCatalog>();
			m_Players = new Dictionary<long, Player>();
			m_Bases = new Dictionary<long, Base>();
			m_NPCBases = new Dictionary<long, NPCBase>();
			m_Alliances = new Dictionary<long, Alliance>();
			m_POIs = new Dictionary<long, POI>();
			m_ClientObject = new GameState.World(this);
		}

		public GameState.World ClientObject
		{
			get{ return m_ClientObject; }
		}

		/// <summary>
		/// Reads tags until a zero tag. Every nested child or entry block is parsed by that
		/// object's own parser with the same reader and change set, so each block must be consumed
		/// up to its own zero tag before the next tag here is read.
		/// </summary>
		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			bool changed = false;
			while (true)
			{
				uint pm_hash = reader.ReadUInt32();
				switch (pm_hash)
				{
					// The world's client object is reported only for its own changes, Complete or
					// entries added or removed; children report themselves.
					case 0:
					if(changed && changedObjects!=null)
					{
						changedObjects.Add(m_ClientObject);
					}
					return;
					
					#region Properties
					case 0xBB11B275:
					{
						bool value = reader.ReadBoolean();
						// Complete is a plain flag, compared and pushed like the ServerInfo
						// properties.
						if(m_Complete!=value)
						{
							m_Complete = value;
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									changed |= m_ClientObject.SetComplete(value);
								}
							}
						}
					}
					continue;

					#endregion

					#region Child Objects

					// Child objects always exist, so these tags only update them, and the child
					// decides whether its client joins the change set.
					case 0x57448E19:
					{
						m_ServerInfo.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0xCFA6377B:
					{
						m_Time.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x5EE29B0E:
					{
						m_WorldConfig.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x9EABDC74:
					{
						m_StoryEventHelper.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x65912FF3:
					{
						// Add-or-update: the key comes first, then the entry's own tagged block,
						// which is parsed whether or not the entry was new.
						int key = reader.ReadInt32();
						ShopCatalog shadow;
						if(!m_ShopCatalogs.TryGetValue(key, out shadow))
						{
							// If the client already holds an object for this key, the shadow
							// paired with it is reused rather than creating a fresh one.
							GameState.ShopCatalog gameState = m_ClientObject==null?null:m_ClientObject.GetShopCatalogs(key);
							if(gameState!=null)
							{
								shadow = gameState.Shadow;
							}
							else
							{
								shadow = new ShopCatalog();
							}
							// Add cannot hit a duplicate here because TryGetValue just failed for
							// this key.
							m_ShopCatalogs.Add(key, shadow);
							if(m_ClientObject!=null)
							{
								// When the client can sync, the entry is inserted at once;
								// otherwise ForceShopCatalogsSync is called instead of an insert.
								// SyncShopCatalogs is the method that rebuilds a client dictionary
								// from the shadow one.
								if(m_ClientObject.CanSync)
								{
									m_ClientObject.InsertShopCatalogs(key, shadow.ClientObject);
								}
								else
								{
									m_ClientObject.ForceShopCatalogsSync();
								}
							}
							// A new entry counts as a world change even if the client could not
							// take it yet; changes inside the entry are reported by the entry
							// itself.
							changed = true;
						}
						// Parsing after the insert means the client entry is already in place when
						// the entry's own changes are recorded.
						shadow.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0xBABACD5A:
					{
						int key = reader.ReadInt32();
						// Removal: an unknown key is read and ignored, leaving changed untouched.
						if(m_ShopCatalogs.Remove(key))
						{
							// The client mirrors a removal the same way as an insert: directly
							// when it can sync, otherwise through a forced collection sync.
							if(m_ClientObject.CanSync)
							{
								m_ClientObject.RemoveShopCatalogs(key);
							}
							else
							{
								m_ClientObject.ForceShopCatalogsSync();
							}
							changed = true;
						}
					}
					continue;
					// Players, bases, NPC bases, alliances and POIs follow the same add-or-update
					// and remove pattern, with 64-bit keys instead of the int keys of shop
					// catalogs.
					case 0xE9F37A3A:
					{
						long key = reader.ReadInt64();
						Player shadow;
						if(!m_Players.TryGetValue(key, out shadow))
						{
							GameState.Player gameState = m_ClientObject==null?null:m_ClientObject.GetPlayers(key);
							if(gameState!=null)
							{
								shadow = gameState.Shadow;
							}
							else
							{
								shadow = new Player();
							}
							m_Players.Add(key, shadow);
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									m_ClientObject.InsertPlayers(key, shadow.ClientObject);
								}
								else
								{
									m_ClientObject.ForcePlayersSync();
								}
							}
							changed = true;
						}
						shadow.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x588ED51B:
					{
						long key = reader.ReadInt64();
						if(m_Players.Remove(key))
						{
							if(m_ClientObject.CanSync)
							{
								m_ClientObject.RemovePlayers(key);
							}
							else
							{
								m_ClientObject.ForcePlayersSync();
							}
							changed = true;
						}
					}
					continue;
					case 0xE0BA053F:
					{
						long key = reader.ReadInt64();
						Base shadow;
						if(!m_Bases.TryGetValue(key, out shadow))
						{
							GameState.Base gameState = m_ClientObject==null?null:m_ClientObject.GetBases(key);
							if(gameState!=null)
							{
								shadow = gameState.Shadow;
							}
							else
							{
								shadow = new Base();
							}
							m_Bases.Add(key, shadow);
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									m_ClientObject.InsertBases(key, shadow.ClientObject);
								}
								else
								{
									m_ClientObject.ForceBasesSync();
								}
							}
							changed = true;
						}
						shadow.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x28ED68EB:
					{
						long key = reader.ReadInt64();
						if(m_Bases.Remove(key))
						{
							if(m_ClientObject.CanSync)
							{
								m_ClientObject.RemoveBases(key);
							}
							else
							{
								m_ClientObject.ForceBasesSync();
							}
							changed = true;
						}
					}
					continue;
					case 0xD5B46CE1:
					{
						long key = reader.ReadInt64();
						NPCBase shadow;
						if(!m_NPCBases.TryGetValue(key, out shadow))
						{
							GameState.NPCBase gameState = m_ClientObject==null?null:m_ClientObject.GetNPCBases(key);
							if(gameState!=null)
							{
								shadow = gameState.Shadow;
							}
							else
							{
								shadow = new NPCBase();
							}
							m_NPCBases.Add(key, shadow);
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									m_ClientObject.InsertNPCBases(key, shadow.ClientObject);
								}
								else
								{
									m_ClientObject.ForceNPCBasesSync();
								}
							}
							changed = true;
						}
						shadow.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x49B39951:
					{
						long key = reader.ReadInt64();
						if(m_NPCBases.Remove(key))
						{
							if(m_ClientObject.CanSync)
							{
								m_ClientObject.RemoveNPCBases(key);
							}
							else
							{
								m_ClientObject.ForceNPCBasesSync();
							}
							changed = true;
						}
					}
					continue;
					case 0x2FF5DACD:
					{
						long key = reader.ReadInt64();
						Alliance shadow;
						if(!m_Alliances.TryGetValue(key, out shadow))
						{
							GameState.Alliance gameState = m_ClientObject==null?null:m_ClientObject.GetAlliances(key);
							if(gameState!=null)
							{
								shadow = gameState.Shadow;
							}
							else
							{
								shadow = new Alliance();
							}
							m_Alliances.Add(key, shadow);
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									m_ClientObject.InsertAlliances(key, shadow.ClientObject);
								}
								else
								{
									m_ClientObject.ForceAlliancesSync();
								}
							}
							changed = true;
						}
						shadow.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x7B91B404:
					{
						long key = reader.ReadInt64();
						if(m_Alliances.Remove(key))
						{
							if(m_ClientObject.CanSync)
							{
								m_ClientObject.RemoveAlliances(key);
							}
							else
							{
								m_ClientObject.ForceAlliancesSync();
							}
							changed = true;
						}
					}
					continue;
					case 0x7938CE89:
					{
						long key = reader.ReadInt64();
						POI shadow;
						if(!m_POIs.TryGetValue(key, out shadow))
						{
							GameState.POI gameState = m_ClientObject==null?null:m_ClientObject.GetPOIs(key);
							if(gameState!=null)
							{
								shadow = gameState.Shadow;
							}
							else
							{
								shadow = new POI();
							}
							m_POIs.Add(key, shadow);
							if(m_ClientObject!=null)
							{
								if(m_ClientObject.CanSync)
								{
									m_ClientObject.InsertPOIs(key, shadow.ClientObject);
								}
								else
								{
									m_ClientObject.ForcePOIsSync();
								}
							}
							changed = true;
						}
						shadow.ParseUpdateData(reader, changedObjects);
					}
					continue;
					case 0x0A76FC99:
					{
						long key = reader.ReadInt64();
						if(m_POIs.Remove(key))
						{
							if(m_ClientObject.CanSync)
							{
								m_ClientObject.RemovePOIs(key);
							}
							else
							{
								m_ClientObject.ForcePOIsSync();
							}
							changed = true;
						}
					}
					continue;

					#endregion
				}
			}
		}

		bool IWorld.Complete { get{ return m_Complete; } }
		/// <summary>
		/// Internal accessors hand out the child shadow itself, while the IWorld properties expose
		/// it only through its read interface.
		/// </summary>
		internal ServerInfo GetServerInfoNode()
		{
			return m_ServerInfo;
		}

		IServerInfo IWorld.ServerInfo
		{
			get{ return m_ServerInfo; }
		}
		internal Time GetTimeNode()
		{
			return m_Time;
		}

		ITime IWorld.Time
		{
			get{ return m_Time; }
		}
		internal WorldConfig GetWorldConfigNode()
		{
			return m_WorldConfig;
		}

		IWorldConfig IWorld.WorldConfig
		{
			get{ return m_WorldConfig; }
		}
		internal StoryEventHelper GetStoryEventHelperNode()
		{
			return m_StoryEventHelper;
		}

		IStoryEventHelper IWorld.StoryEventHelper
		{
			get{ return m_StoryEventHelper; }
		}
		/// <summary>
		/// Returns null for an unknown key rather than throwing.
		/// </summary>
		IShopCatalog IWorld.GetShopCatalogs(int index)
		{
			ShopCatalog value;
			if(m_ShopCatalogs.TryGetValue(index, out value))
			{
				return value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Makes the client dictionary hold exactly the shadow's keys. Keys missing on the client
		/// get the shadow entry's ClientObject, and client keys unknown to the shadow are removed.
		/// Entries with matching keys are not compared. Example: shadow keys {1,2} and client keys
		/// {2,3} add 1, remove 3 and return true; equal key sets return false.
		/// </summary>
		internal bool SyncShopCatalogs(Dictionary<int, GameState.ShopCatalog> clientContainer)
		{
			bool result = false;
			foreach(KeyValuePair<int, ShopCatalog> pair in m_ShopCatalogs)
			{
				if(!clientContainer.ContainsKey(pair.Key))
				{
					result = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			// Removals are collected first because removing from a Dictionary while enumerating
			// its Keys throws InvalidOperationException.
			List<int> removeObjects = new List<int>();
			foreach(int key in clientContainer.Keys)
			{
				if(!m_ShopCatalogs.ContainsKey(key))
				{
					result = true;
					removeObjects.Add(key);
				}
			}
			foreach(int key in removeObjects)
			{
				clientContainer.Remove(key);
			}
			return result;
		}

		/// <summary>
		/// Returns the dictionary's live Values view, so it reflects later adds and removes, and it
		/// must not be enumerated while an update modifies m_Players.
		/// </summary>
		IEnumerable<IPlayer> IWorld.AllPlayers
		{
			get{ return m_Players.Values; }
		}

		/// <summary>
		/// Same key reconciliation as SyncShopCatalogs, applied to players.
		/// </summary>
		internal bool SyncPlayers(Dictionary<long, GameState.Player> clientContainer)
		{
			bool result = false;
			foreach(KeyValuePair<long, Player> pair in m_Players)
			{
				if(!clientContainer.ContainsKey(pair.Key))
				{
					result = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<long> removeObjects = new List<long>();
			foreach(long key in clientContainer.Keys)
			{
				if(!m_Players.ContainsKey(key))
				{
					result = true;
					removeObjects.Add(key);
				}
			}
			foreach(long key in removeObjects)
			{
				clientContainer.Remove(key);
			}
			return result;
		}
		/// <summary>
		/// Returns null when no base shadow exists for the key.
		/// </summary>
		IBase IWorld.GetBases(long index)
		{
			Base value;
			if(m_Bases.TryGetValue(index, out value))
			{
				return value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same key reconciliation, applied to bases.
		/// </summary>
		internal bool SyncBases(Dictionary<long, GameState.Base> clientContainer)
		{
			bool result = false;
			foreach(KeyValuePair<long, Base> pair in m_Bases)
			{
				if(!clientContainer.ContainsKey(pair.Key))
				{
					result = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<long> removeObjects = new List<long>();
			foreach(long key in clientContainer.Keys)
			{
				if(!m_Bases.ContainsKey(key))
				{
					result = true;
					removeObjects.Add(key);
				}
			}
			foreach(long key in removeObjects)
			{
				clientContainer.Remove(key);
			}
			return result;
		}
		INPCBase IWorld.GetNPCBases(long index)
		{
			NPCBase value;
			if(m_NPCBases.TryGetValue(index, out value))
			{
				return value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same key reconciliation, applied to NPC bases.
		/// </summary>
		internal bool SyncNPCBases(Dictionary<long, GameState.NPCBase> clientContainer)
		{
			bool result = false;
			foreach(KeyValuePair<long, NPCBase> pair in m_NPCBases)
			{
				if(!clientContainer.ContainsKey(pair.Key))
				{
					result = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<long> removeObjects = new List<long>();
			foreach(long key in clientContainer.Keys)
			{
				if(!m_NPCBases.ContainsKey(key))
				{
					result = true;
					removeObjects.Add(key);
				}
			}
			foreach(long key in removeObjects)
			{
				clientContainer.Remove(key);
			}
			return result;
		}
		IAlliance IWorld.GetAlliances(long index)
		{
			Alliance value;
			if(m_Alliances.TryGetValue(index, out value))
			{
				return value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same key reconciliation, applied to alliances.
		/// </summary>
		internal bool SyncAlliances(Dictionary<long, GameState.Alliance> clientContainer)
		{
			bool result = false;
			foreach(KeyValuePair<long, Alliance> pair in m_Alliances)
			{
				if(!clientContainer.ContainsKey(pair.Key))
				{
					result = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<long> removeObjects = new List<long>();
			foreach(long key in clientContainer.Keys)
			{
				if(!m_Alliances.ContainsKey(key))
				{
					result = true;
					removeObjects.Add(key);
				}
			}
			foreach(long key in removeObjects)
			{
				clientContainer.Remove(key);
			}
			return result;
		}

		/// <summary>
		/// Same key reconciliation, applied to POIs; the result is true if any key was added or
		/// removed.
		/// </summary>
		internal bool SyncPOIs(Dictionary<long, GameState.POI> clientContainer)
		{
			bool result = false;
			foreach(KeyValuePair<long, POI> pair in m_POIs)
			{
				if(!clientContainer.ContainsKey(pair.Key))
				{
					result = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			List<long> removeObjects = new List<long>();
			foreach(long key in clientContainer.Keys)
			{
				if(!m_POIs.ContainsKey(key))
				{
					result = true;
					removeObjects.Add(key);
				}
			}
			foreach(long key in removeObjects)
			{
				clientContainer.Remove(key);
			}
			return result;
		}
	}
}
