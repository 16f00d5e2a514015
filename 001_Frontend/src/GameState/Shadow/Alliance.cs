/*
 * Keeps a shadow copy of an alliance's state read from a binary update stream and mirrors each
 * change onto a paired GameState.Alliance client object. ParseUpdateData reads tagged fields until
 * a zero tag. It stores each value here and, when the client's CanSync allows, passes it to the
 * matching setter. Member and relation records are nested inside the stream and handed to their
 * own shadow objects' ParseUpdateData. When CanSync is false, collection edits call a force-sync
 * method on the client instead, and SyncMembers and SyncRelations can reconcile a client
 * dictionary with this shadow's keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SyraLin.Network;

namespace GameState.Shadow
{
	public class Alliance : IAlliance
	{
		private long m_Id;
		private string m_Name;
		private int m_Rank;
		private string m_Description;
		private short m_JoinMinLevel;
		/// <summary>
		/// Each of these three arrays is null when the stream sent a negative count and an empty
		/// array when it sent zero.
		/// </summary>
		private byte[] m_SuperWeaponTypes;
		private byte[] m_SuperWeaponLevels;
		private long[] m_SuperWeaponProductionEndSteps;
		/// <summary>
		/// Keyed by the id read just before each nested member record; each value is a shadow whose
		/// ClientObject is what goes into the client's own container.
		/// </summary>
		private Dictionary<long, AllianceMember> m_Members = new Dictionary<long, AllianceMember>();
		private Dictionary<long, AllianceRelation> m_Relations = new Dictionary<long, AllianceRelation>();

        /// <summary>
        /// Creates the client object at once, passing this shadow to it, so every later parse can
        /// mirror into it.
        /// </summary>
        public Alliance()
        {
            m_ClientObject = new GameState.Alliance(this);
        }

	    /// <summary>
	    /// Builds a standalone shadow from one serialized record. No client object is created, so
	    /// m_ClientObject stays null and every mirroring step in ParseUpdateData is skipped; with
	    /// changedObjects null, nothing is reported. The data must end with a zero field id, or
	    /// ReadUInt32 runs past the end and throws EndOfStreamException.
	    /// </summary>
	    public Alliance(byte[] data)
	    {
	        var stream = new MemoryStream(data);
	        var reader = new BinaryReader(stream);
	        ParseUpdateData(reader, null);
	    }       

        private GameState.Alliance m_ClientObject;
        public GameState.Alliance ClientObject
        {
            get { return m_ClientObject; }
        }

		/// <summary>
		/// Reads pairs of a UInt32 field id and a value until it reads id 0. An id not listed here
		/// consumes no value bytes, so the stream must carry only these ids. Scalar values are
		/// compared first, so an unchanged value causes no setter call. The shadow field is updated
		/// even when CanSync is false, which leaves the client behind until something else syncs
		/// it.
		/// </summary>
		internal void ParseUpdateData(BinaryReader reader, HashSet<ISync> changedObjects)
		{
			// ORs together the setters' boolean results; the client object is reported only if at
			// least one setter returned true or the member or relation set changed.
			bool changes = false;
			while (true)
			{
				uint fieldId = reader.ReadUInt32();
				switch (fieldId)
				{
					// End of this record; nested member and relation records end with their own
					// zero, which their own ParseUpdateData consumes, so reaching this case ends
					// the alliance record itself.
					case 0:
						if (changes && changedObjects != null)
						{
							changedObjects.Add(m_ClientObject);
						}
						return;

					case 717046770:
					{
						long value = reader.ReadInt64();
						if (m_Id != value)
						{
							m_Id = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetId(value);
							}
						}
						break;
					}

					case 4262580536:
					{
						// A presence byte comes first: 0 yields null with no string bytes after
						// it, and any other value is followed by a BinaryReader length-prefixed
						// string. The != test compares string contents, so resending the same text
						// changes nothing.
						string value = reader.ReadByte() == 0 ? null : reader.ReadString();
						if (m_Name != value)
						{
							m_Name = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetName(value);
							}
						}
						break;
					}

					case 676022235:
					{
						int value = reader.ReadInt32();
						if (m_Rank != value)
						{
							m_Rank = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetRank(value);
							}
						}
						break;
					}

					case 3950563313:
					{
						string value = reader.ReadByte() == 0 ? null : reader.ReadString();
						if (m_Description != value)
						{
							m_Description = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetDescription(value);
							}
						}
						break;
					}

					case 3636406950:
					{
						short value = reader.ReadInt16();
						if (m_JoinMinLevel != value)
						{
							m_JoinMinLevel = value;
							if (m_ClientObject != null && m_ClientObject.CanSync)
							{
								changes |= m_ClientObject.SetJoinMinLevel(value);
							}
						}
						break;
					}

					case 2317216611:
					{
						// Upsert of one member: the member id, then that member's own field list,
						// which ends in its own zero id.
						long memberId = reader.ReadInt64();
						AllianceMember member;
						if (!m_Members.TryGetValue(memberId, out member))
						{
							// For an unknown id, an existing client member is looked up first so
							// its own Shadow is reused rather than a second pair being created;
							// only if none exists is a fresh AllianceMember made.
							GameState.AllianceMember clientMember = m_ClientObject == null ? null : m_ClientObject.GetMembers(memberId);
							member = clientMember != null ? clientMember.Shadow : new AllianceMember();
							m_Members.Add(memberId, member);
							if (m_ClientObject != null)
							{
								// When CanSync is false the client container is not edited;
								// ForceMembersSync is called instead.
								if (m_ClientObject.CanSync)
								{
									m_ClientObject.InsertMembers(memberId, member.ClientObject);
								}
								else
								{
									m_ClientObject.ForceMembersSync();
								}
							}
							// Adding a member counts as a change of the alliance even when the
							// client was not edited directly.
							changes = true;
						}
						// Runs for new and existing members alike; the member adds its own client
						// object to changedObjects, separately from the alliance.
						member.ParseUpdateData(reader, changedObjects);
						break;
					}

					case 1247466202:
					{
						long memberId = reader.ReadInt64();
						// Remove returns false for an id that is not present, so a repeated
						// removal has no effect and does not count as a change.
						if (m_Members.Remove(memberId))
						{
							if (m_ClientObject != null)
							{
								if (m_ClientObject.CanSync)
								{
									m_ClientObject.RemoveMembers(memberId);
								}
								else
								{
									m_ClientObject.ForceMembersSync();
								}
							}
							changes = true;
						}
						break;
					}

					case 2526887387:
					{
						long relationId = reader.ReadInt64();
						AllianceRelation relation;
						// Same upsert scheme as for members, keyed by relation id and using the
						// client's relations container.
						if (!m_Relations.TryGetValue(relationId, out relation))
						{
							GameState.AllianceRelation clientRelation = m_ClientObject == null ? null : m_ClientObject.GetRelations(relationId);
							relation = clientRelation != null ? clientRelation.Shadow : new AllianceRelation();
							m_Relations.Add(relationId, relation);
							if (m_ClientObject != null)
							{
								if (m_ClientObject.CanSync)
								{
									m_ClientObject.InsertRelations(relationId, relation.ClientObject);
								}
								else
								{
									m_ClientObject.ForceRelationsSync();
								}
							}
							changes = true;
						}
						relation.ParseUpdateData(reader, changedObjects);
						break;
					}

					case 2415684018:
					{
						long relationId = reader.ReadInt64();
						// Same removal rules as for members.
						if (m_Relations.Remove(relationId))
						{
							if (m_ClientObject != null)
							{
								if (m_ClientObject.CanSync)
								{
									m_ClientObject.RemoveRelations(relationId);
								}
								else
								{
									m_ClientObject.ForceRelationsSync();
								}
							}
							changes = true;
						}
						break;
					}

					case 2581829228:
					{
						// An Int32 count followed by one byte per element. Unlike the scalar
						// cases, the new array is not compared with the old one, so the setter
						// runs every time this id arrives and its result decides whether it counts
						// as a change. Example: count 2, then bytes 3 and 5, gives the array {3,
						// 5}.
						int count = reader.ReadInt32();
						if (count >= 0)
						{
							m_SuperWeaponTypes = new byte[count];
							for (int i = 0; i < count; i++)
							{
								m_SuperWeaponTypes[i] = reader.ReadByte();
							}
						}
						else
						{
							m_SuperWeaponTypes = null;
						}
						if (m_ClientObject != null && m_ClientObject.CanSync)
						{
							changes |= m_ClientObject.SetSuperWeaponTypes(m_SuperWeaponTypes);
						}
						break;
					}

					case 4248283865:
					{
						int count = reader.ReadInt32();
						if (count >= 0)
						{
							m_SuperWeaponLevels = new byte[count];
							for (int i = 0; i < count; i++)
							{
								m_SuperWeaponLevels[i] = reader.ReadByte();
							}
						}
						else
						{
							m_SuperWeaponLevels = null;
						}
						if (m_ClientObject != null && m_ClientObject.CanSync)
						{
							changes |= m_ClientObject.SetSuperWeaponLevels(m_SuperWeaponLevels);
						}
						break;
					}

					case 496085955:
					{
						// Same count rule, but each element is an Int64, so a count of 3 consumes
						// 4 + 3 × 8 = 28 bytes.
						int count = reader.ReadInt32();
						if (count >= 0)
						{
							m_SuperWeaponProductionEndSteps = new long[count];
							for (int i = 0; i < count; i++)
							{
								m_SuperWeaponProductionEndSteps[i] = reader.ReadInt64();
							}
						}
						else
						{
							m_SuperWeaponProductionEndSteps = null;
						}
						if (m_ClientObject != null && m_ClientObject.CanSync)
						{
							changes |= m_ClientObject.SetSuperWeaponProductionEndSteps(m_SuperWeaponProductionEndSteps);
						}
						break;
					}
				}
			}
		}

	  #region Implementation of IAlliance

	  long IAlliance.Id
	  {
	    get { return m_Id; }
	  }

	  string IAlliance.Name
	  {
	    get { return m_Name; }
	  }

	  int IAlliance.Rank
	  {
	    get { return m_Rank; }
	  }

	  string IAlliance.Description
	  {
	    get { return m_Description; }
	  }

	  short IAlliance.JoinMinLevel
	  {
	    get { return m_JoinMinLevel; }
	  }

	  IEnumerable<IAllianceMember> IAlliance.AllMembers
	  {
	    // Returns the dictionary's live value view, so it reflects later parses; enumerating it
	    // while ParseUpdateData adds or removes members throws InvalidOperationException.
	    get { return m_Members.Values; }
	  }

	  /// <returns>True if changes</returns>
	  internal bool SyncMembers(Dictionary<long, GameState.AllianceMember> clientContainer)
	  {
	    // Makes clientContainer hold exactly the keys of m_Members. Missing keys get the shadow's
	    // ClientObject, and extra keys are removed; a key present in both is left alone even if it
	    // holds a different object. Example: shadow {1, 2} and client {2, 3} add 1, remove 3 and
	    // return true.
	    bool changes = false;
	    foreach (var shadowObject in m_Members)
	    {
	      if (!clientContainer.ContainsKey(shadowObject.Key))
	      {
	        changes = true;
	        clientContainer.Add(shadowObject.Key, shadowObject.Value.ClientObject);
	      }
	    }

	    // Keys are collected first because removing from a Dictionary while enumerating its Keys
	    // throws InvalidOperationException.
	    var toRemove = new List<long>();
	    foreach (var clientKey in clientContainer.Keys)
	    {
	      if (!m_Members.ContainsKey(clientKey))
	      {
	        changes = true;
	        toRemove.Add(clientKey);
	      }
	    }

	    foreach (var key in toRemove)
	    {
	      clientContainer.Remove(key);
	    }

	    return changes;
	  }

	  IEnumerable<IAllianceRelation> IAlliance.AllRelations
	  {
	    get { return m_Relations.Values; }
	  }

	  /// <returns>True if changes</returns>
	  internal bool SyncRelations(Dictionary<long, GameState.AllianceRelation> clientContainer)
	  {
	    // Same reconciliation as SyncMembers, against m_Relations.
	    bool changes = false;
	    foreach (var shadowObject in m_Relations)
	    {
	      if (!clientContainer.ContainsKey(shadowObject.Key))
	      {
	        changes = true;
	        clientContainer.Add(shadowObject.Key, shadowObject.Value.ClientObject);
	      }
	    }

	    var toRemove = new List<long>();
	    foreach (var clientKey in clientContainer.Keys)
	    {
	      if (!m_Relations.ContainsKey(clientKey))
	      {
	        changes = true;
	        toRemove.Add(clientKey);
	      }
	    }

	    foreach (var key in toRemove)
	    {
	      clientContainer.Remove(key);
	    }

	    return changes;
	  }

	  /// <summary>
	  /// These return the stored arrays themselves, not copies.
	  /// </summary>
	  public byte[] SuperWeaponTypes
	  {
	    get { return m_SuperWeaponTypes; }
	  }

	  public byte[] SuperWeaponLevels
	  {
	    get { return m_SuperWeaponLevels; }
	  }

	  public long[] SuperWeaponProductionEndSteps
	  {
	    get { return m_SuperWeaponProductionEndSteps; }
	  }
	  #endregion

	  #region Implementation of IChangeable<out IAllianceChangeable>

	  public IAllianceChangeable Changeable
	  {
	    get { throw new NotSupportedException();
	    }
	  }

	  #endregion

	  #region Implementation of IChangeable

	  public event Change OnChange;

	  #endregion
	}
}
