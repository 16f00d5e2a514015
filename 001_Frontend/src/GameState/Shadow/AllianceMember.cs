/*
 * Keeps a shadow copy of one alliance member's fields as they arrive from the network, and passes
 * changed values on to a paired GameState.AllianceMember that the constructor creates around this
 * object. ParseUpdateData reads a uint32 tag, then that field's value, and repeats until it reads
 * a zero tag. It stores every value that differs and forwards it to the client object only while
 * CanSync is true. At the end of the message it adds the client object to the caller's set once,
 * if any setter returned true. The explicit interface getters expose the stored values through
 * IAllianceMember.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameState;
using SyraLin.Network;

namespace GameState.Shadow
{
    public class AllianceMember : IAllianceMember
    {
		/// <summary>
		/// These fields start at their type defaults, so on a new object a first update carrying 0,
		/// false, null or DateTime.MinValue is treated as no change and calls no setter.
		/// </summary>
		private long m_PlayerId;
		private short m_PlayerLevel;
		private byte m_Role;
		private int m_Rank;
		private long m_JoinStep;
		private bool m_Online;
		private DateTime m_LastSeen;
		private int m_SupportScore;
		private int m_SupportStatisticsPeriod;
		private string m_PlayerName;
		
		public event Change OnChange;

		private GameState.AllianceMember m_ClientObject;
		public AllianceMember()
		{
			m_ClientObject = new GameState.AllianceMember(this);
		}
		public GameState.AllianceMember ClientObject
		{
			get { return m_ClientObject; }
		}

		/// <summary>
		/// changedObjects may be null, and then changes are applied without being reported. The
		/// reader must be positioned at a tag. On return it sits just after the terminating zero
		/// tag.
		/// </summary>
		internal void ParseUpdateData(BinaryReader reader, HashSet<SyraLin.Network.ISync> changedObjects)
		{
			bool changed = false;
			
			// The loop exits only through the zero tag, so a stream that ends before it makes
			// ReadUInt32 throw EndOfStreamException.
			while(true)
				switch(reader.ReadUInt32())
				{
					// This is the terminator: the client object is reported at most once per
					// message, however many fields changed.
					case 0:
						if(changed && changedObjects != null)
							changedObjects.Add(m_ClientObject);
						return;
					case 0x7B91BE7D:
					{
						// Example: if m_PlayerId is 7 and the message carries 9, the shadow stores
						// 9 and SetPlayerId's result is ORed into changed; if it carries 7,
						// nothing is called. When a tag repeats within one message, the last value
						// wins.
						var newPlayerId = reader.ReadInt64();
						if(m_PlayerId != newPlayerId)
						{
							m_PlayerId = newPlayerId;
							// The shadow field is updated before this check, so while syncing is
							// off the shadow moves ahead of the client object, and a later message
							// with the same value will not call the setter.
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetPlayerId(newPlayerId);
						}
						continue;
					}
					case 0x22884CE8:
					{
						var newPlayerLevel = reader.ReadInt16();
						if(m_PlayerLevel != newPlayerLevel)
						{
							m_PlayerLevel = newPlayerLevel;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetPlayerLevel(newPlayerLevel);
						}
						continue;
					}
					case 0xF75B2554:
					{
						var newRole = reader.ReadByte();
						if(m_Role != newRole)
						{
							m_Role = newRole;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetRole(newRole);
						}
						continue;
					}
					case 0x284B47DB:
					{
						var newRank = reader.ReadInt32();
						if(m_Rank != newRank)
						{
							m_Rank = newRank;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetRank(newRank);
						}
						continue;
					}
					case 0x6BB724E0:
					{
						var newJoinStep = reader.ReadInt64();
						if(m_JoinStep != newJoinStep)
						{
							m_JoinStep = newJoinStep;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetJoinStep(newJoinStep);
						}
						continue;
					}
					case 0x999EBBDC:
					{
						var newOnline = reader.ReadBoolean();
						if(m_Online != newOnline)
						{
							m_Online = newOnline;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetOnline(newOnline);
						}
						continue;
					}
					case 0x92110CC0:
					{
						var newLastSeen = DateTime.FromBinary(reader.ReadInt64());
						if(m_LastSeen != newLastSeen)
						{
							m_LastSeen = newLastSeen;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetLastSeen(newLastSeen);
						}
						continue;
					}
					case 0x6E5A25E5:
					{
						var newSupportScore = reader.ReadInt32();
						if(m_SupportScore != newSupportScore)
						{
							m_SupportScore = newSupportScore;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetSupportScore(newSupportScore);
						}
						continue;
					}
					case 0x9F0BA92F:
					{
						var newSupportStatisticsPeriod = reader.ReadInt32();
						if(m_SupportStatisticsPeriod != newSupportStatisticsPeriod)
						{
							m_SupportStatisticsPeriod = newSupportStatisticsPeriod;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetSupportStatisticsPeriod(newSupportStatisticsPeriod);
						}
						continue;
					}
					case 0x81068A31:
					{
						// A presence byte of zero means null, with no further bytes. Any other
						// byte is followed by a length-prefixed string read by
						// BinaryReader.ReadString. Identical text compares equal here, so it is
						// not a change.
						var newPlayerName = reader.ReadByte() == 0 ? null : reader.ReadString();
						if(m_PlayerName != newPlayerName)
						{
							m_PlayerName = newPlayerName;
							if(m_ClientObject != null && m_ClientObject.CanSync)
								changed |= m_ClientObject.SetPlayerName(newPlayerName);
						}
						continue;
					}
				}
		}
		
		long IAllianceMember.PlayerId { get { return m_PlayerId; } }
		short IAllianceMember.PlayerLevel { get { return m_PlayerLevel; } }
		byte IAllianceMember.Role { get { return m_Role; } }
		int IAllianceMember.Rank { get { return m_Rank; } }
		long IAllianceMember.JoinStep { get { return m_JoinStep; } }
		bool IAllianceMember.Online { get { return m_Online; } }
		DateTime IAllianceMember.LastSeen { get { return m_LastSeen; } }
		int IAllianceMember.SupportScore { get { return m_SupportScore; } }
		int IAllianceMember.SupportStatisticsPeriod { get { return m_SupportStatisticsPeriod; } }
		string IAllianceMember.PlayerName { get { return m_PlayerName; } }
		public IAllianceMemberChangeable Changeable { get { throw new System.NotSupportedException(); } }
	}
}
