/*
 * Holds the last server values for one PlayerFTUE and mirrors them into a paired
 * GameState.PlayerFTUE created in the constructor. ParseUpdateData decodes three kinds of tagged
 * record: scalar fields handled as in the other shadow classes, put and remove records that
 * maintain a map of SpecialCamp shadows keyed by 64-bit id, and a length-prefixed int array. Each
 * put hands the rest of its record to the camp's own ParseUpdateData, so camp records are nested
 * inside this stream. SyncPersonalCamps brings a client dictionary into line with that map by key.
 */
using GameState;
using SyraLin.Network;
using System.Collections.Generic;
using System.IO;

namespace GameState.Shadow
{
	public class PlayerFTUE : IPlayerFTUE
	{
		public event Change OnChange;

		private sbyte m_CurrentBubble;
		private long m_Player;
		private long m_Alliance;
		private Dictionary<long, SpecialCamp> m_PersonalCamps = new Dictionary<long, SpecialCamp>();
		private int[] m_BlockCoord;
		private GameState.PlayerFTUE m_ClientObject;

		public PlayerFTUE()
		{
			this.m_ClientObject = new GameState.PlayerFTUE(this);
		}

		public GameState.PlayerFTUE ClientObject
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
					case 1909728428: // CurrentBubble
						{
							 sbyte val = reader.ReadSByte();
							if (m_CurrentBubble != val)
							{
								m_CurrentBubble = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetCurrentBubble(val);
								}
							}
						}
						break;

					case 2679471955: // Player
						{
							long val = reader.ReadInt64();
							if (m_Player != val)
							{
								m_Player = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetPlayer(val);
								}
							}
						}
						break;

					case 2513189481: // Alliance
						{
							long val = reader.ReadInt64();
							if (m_Alliance != val)
							{
								m_Alliance = val;
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										changed |= m_ClientObject.SetAlliance(val);
								}
							}
						}
						break;
					// A put carries the key followed by a full camp record that ends in its own 0
					// tag. The camp parses that record even when the key already exists, so a put
					// also updates existing camps.
					case 596015154: // PersonalCamps, put
						{
							long key = reader.ReadInt64();
							SpecialCamp val;
							if (!m_PersonalCamps.TryGetValue(key, out val))
							{
								// Reusing the shadow behind an existing client camp keeps client
								// and shadow paired, instead of creating a second client object
								// for the same key.
								GameState.SpecialCamp cval = m_ClientObject == null ? null : m_ClientObject.GetPersonalCamps(key);
								if (cval != null)
									val = cval.Shadow;
								else
									val = new SpecialCamp();
								m_PersonalCamps.Add(key, val);
								if (m_ClientObject != null)
								{
									if (m_ClientObject.CanSync)
										m_ClientObject.InsertPersonalCamps(key, val.ClientObject);
									else
										m_ClientObject.ForcePersonalCampsSync();
								}
								// Only a new key marks this object as changed. Field changes
								// inside the camp are reported by the camp itself into the same
								// changedObjects set.
								changed = true;
							}
							val.ParseUpdateData(reader, changedObjects);
						}
						break;
					// A remove for an absent key reads only the 8-byte key and changes nothing.
					case 1453271083: // PersonalCamps, remove
						{
							long key = reader.ReadInt64();
							if (m_PersonalCamps.Remove(key))
							{
								if (m_ClientObject.CanSync)
									m_ClientObject.RemovePersonalCamps(key);
								else
									m_ClientObject.ForcePersonalCampsSync();
								changed = true;
							}
						}
						break;
					case 2055151945: // BlockCoord
						{
							// The length prefix works as follows: any negative value gives null
							// and no elements follow; 0 gives an empty array; 3 is followed by
							// three 4-byte ints.
							int arrayLen = reader.ReadInt32();
							if (arrayLen >= 0)
							{
								m_BlockCoord = new int[arrayLen];
								for (int i = 0; i < arrayLen; i++)
									m_BlockCoord[i] = reader.ReadInt32();
							}
							else
								m_BlockCoord = null;
							// There is no equality check here, unlike the scalar cases. Every
							// BlockCoord record replaces the array and calls the setter, and the
							// setter's return value alone decides whether the record counts as a
							// change.
							if (m_ClientObject != null)
							{
								if (m_ClientObject.CanSync)
									changed |= m_ClientObject.SetBlockCoord(m_BlockCoord);
							}
						}
						break;
				}
			}
		}

		sbyte IPlayerFTUE.CurrentBubble { get { return m_CurrentBubble; } }
		long IPlayerFTUE.Player { get { return m_Player; } }
		long IPlayerFTUE.Alliance { get { return m_Alliance; } }
		IEnumerable<ISpecialCamp> IPlayerFTUE.AllPersonalCamps { get { return m_PersonalCamps.Values; } }
		/// <summary>
		/// Makes the client dictionary match the shadow map's key set. Keys found only in the
		/// shadow are added with their client objects, keys found only in the client are removed,
		/// and values under shared keys are left alone. For shadow {1,2} and client {2,3}, it adds
		/// 1, removes 3 and returns true.
		/// </summary>
		internal bool SyncPersonalCamps(Dictionary<long, GameState.SpecialCamp> clientContainer)
		{
			bool changed = false;
			foreach (var pair in m_PersonalCamps)
			{
				if (!clientContainer.ContainsKey(pair.Key))
				{
					changed = true;
					clientContainer.Add(pair.Key, pair.Value.ClientObject);
				}
			}
			// Keys to remove are collected first because a Dictionary cannot be changed while its
			// Keys are being enumerated.
			List<long> keysToRemove = new List<long>();
			foreach (var key in clientContainer.Keys)
			{
				if (!m_PersonalCamps.ContainsKey(key))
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
		/// <summary>
		/// Returns the stored array itself, so a caller that writes into it also changes the
		/// shadow's data.
		/// </summary>
		public int[] BlockCoord { get { return m_BlockCoord; } }
	}
}
