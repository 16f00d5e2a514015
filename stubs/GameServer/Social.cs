// Stand-in for the game's servers: rankings of the players and alliances it holds, and the alliance calls
// between players (suggest, join or invitation as the alliance's join setting says, invite, kick,
// promote/demote, diplomacy), with the pushes to the members.
using System;
using System.Collections.Generic;
using System.Linq;
using GameStaticData;

namespace GameServer
{
	public partial class Game
	{
		const int c_InsufficientRights = 5, c_AllianceMemberLimitExceeded = 7, c_AllianceWithoutAdmin = 8, c_DuplicateInvitation = 9,
			c_AllianceJoinConditionNotMet = 19, c_InvalidPlayerId = 40, c_InvalidAllianceId = 41, c_AllianceLeaderMayNotDemoteSelf = 70,
			c_AllianceMemberInKickList = 71;
		const uint c_RemoveMembers = 1247466202, c_RemoveRelations = 2415684018;
		const byte c_InvitationChannel = 4, c_AllianceInviteLink = 3;   // EChannelType, EMessageLinkType

		/// <summary>What an alliance holds besides its members: relations to other alliances, open invitations, kicked players.</summary>
		class AllianceSocial
		{
			public readonly Dictionary<long, byte> Relations = new Dictionary<long, byte>();
			public readonly HashSet<long> Invited = new HashSet<long>(), Kicked = new HashSet<long>();
		}

		readonly Dictionary<long, AllianceSocial> m_AllianceSocial = new Dictionary<long, AllianceSocial>();

		AllianceSocial Social(Alliance a)
		{
			if (!m_AllianceSocial.TryGetValue(a.Id, out AllianceSocial social))
				social = m_AllianceSocial[a.Id] = new AllianceSocial();
			return social;
		}

		#region Records
		/// <summary>The alliance's relations, in its record.</summary>
		void AllianceRelationFields(W w, Alliance a)
		{
			foreach (KeyValuePair<long, byte> relation in Social(a).Relations)
				RelationRecord(w, relation.Key, relation.Value);
		}

		static void RelationRecord(W w, long other, byte relation)
		{
			if (relation == 0)
			{
				w.Write(c_RemoveRelations); w.Write(other);
				return;
			}
			w.T("Relations"); w.Write(other);
			w.F("OtherAllianceId", other);
			w.F("Relation", relation);
			w.End();
		}

		/// <summary>Pushes records to every member of the alliance.</summary>
		void PushMembers(Alliance a, params Action<W>[] records)
		{
			foreach (long member in a.Members.Keys.ToList())
				Push(m_Players[member], records);
		}

		Alliance OwnAlliance(Player me)
		{
			return m_Alliances.TryGetValue(me.AllianceId, out Alliance a) ? a : null;
		}

		MDAllianceRole Role(Alliance a, Player me)
		{
			return MD.AllianceRoles.GetByKey((EAllianceRole)a.Members[me.Id]);
		}
		#endregion

		#region Rankings
		/// <summary>Tech power of a player (held, set by the settechpower cheat), the power the rankings show.</summary>
		long Power(Player p)
		{
			return p.TechPower;
		}

		float DistanceToWashington(Player p)
		{
			MDPointOfInterest washington = MD.Washington;
			uint position = m_Bases[p.MainBase].Position;
			return washington == null ? 0 : (float)Math.Sqrt(Math.Pow((int)(position >> 16) - washington.X, 2) + Math.Pow((int)(position & 0xFFFF) - washington.Y, 2));
		}

		string AllianceName(Player p)
		{
			return p.AllianceId != 0 && m_Alliances.TryGetValue(p.AllianceId, out Alliance a) ? a.Name : null;
		}

		/// <summary>Rank list result: the focused entry's index (focus id), or the page from the first index.</summary>
		static bool RankingResult<T>(W w, List<T> ranked, Func<T, long> id, long focus, int first, int count, Action<W, T, int> entry)
		{
			if (focus > 0)
			{
				first = ranked.FindIndex(e => id(e) == focus);
				count = 1;
				if (first < 0)
				{
					w.Write((byte)1); w.Write(c_InvalidArguments); w.Write(ranked.Count); w.Write(0); w.Write((byte)0);
					return true;
				}
			}
			var page = ranked.Skip(Math.Max(first, 0)).Take(Math.Max(count, 0)).ToList();
			w.Write((byte)1); w.Write(c_Success); w.Write(ranked.Count); w.Write(Math.Max(first, 0));
			w.ArrayHead(page.Count);
			for (int i = 0; i < page.Count; i++)
			{
				w.Write((byte)1);
				entry(w, page[i], Math.Max(first, 0) + i + 1);
			}
			return true;
		}

		[Handles(3801523310)] // GetPlayerRankings
		bool GetPlayerRankings(Session s, R r, W w)
		{
			var type = (SimulationShared.EPlayerRankingType)r.Int();
			long focus = r.Long();
			int first = r.Int(), count = r.Int();
			IEnumerable<Player> players = m_Players.Values.OrderBy(p => p.Id);
			switch (type)
			{
				case SimulationShared.EPlayerRankingType.PlayerName: players = players.OrderBy(p => p.Name); break;
				case SimulationShared.EPlayerRankingType.TechLevel: players = players.OrderByDescending(p => HqLevel(m_Bases[p.MainBase])); break;
				case SimulationShared.EPlayerRankingType.AllianceName: players = players.OrderBy(p => AllianceName(p) ?? "\uffff"); break;
				case SimulationShared.EPlayerRankingType.DistanceToWashington: players = players.OrderBy(DistanceToWashington); break;
				default: players = players.OrderByDescending(Power); break;
			}
			return RankingResult(w, players.ToList(), p => p.Id, focus, first, count, (x, p, rank) =>
			{
				x.Write(p.Id); x.Write(rank); x.Str(p.Name); x.Write(Power(p)); x.Write(HqLevel(m_Bases[p.MainBase]));
				x.Write(p.AllianceId); x.Str(AllianceName(p)); x.Write(DistanceToWashington(p));
			});
		}

		[Handles(1224972200)] // GetAllianceRankings
		bool GetAllianceRankings(Session s, R r, W w)
		{
			var type = (SimulationShared.EAllianceRankingType)r.Int();
			long focus = r.Long();
			int first = r.Int(), count = r.Int();
			Func<Alliance, long> power = a => a.Members.Keys.Sum(m => Power(m_Players[m]));
			IEnumerable<Alliance> alliances = m_Alliances.Values.OrderBy(a => a.Id);
			switch (type)
			{
				case SimulationShared.EAllianceRankingType.AveragePower: alliances = alliances.OrderByDescending(a => power(a) / Math.Max(1, a.Members.Count)); break;
				case SimulationShared.EAllianceRankingType.AllianceName: alliances = alliances.OrderBy(a => a.Name); break;
				case SimulationShared.EAllianceRankingType.MemberCount: alliances = alliances.OrderByDescending(a => a.Members.Count); break;
				default: alliances = alliances.OrderByDescending(power); break;
			}
			return RankingResult(w, alliances.ToList(), a => a.Id, focus, first, count, (x, a, rank) =>
			{
				x.Write(a.Id); x.Write(rank); x.Write(power(a)); x.Str(a.Name); x.Write(0); x.Write((short)a.Members.Count);
			});
		}
		#endregion

		#region Alliance
		/// <summary>The alliances the player is not in, nearest first: member count, average HQ level, distance to the nearest member's base.</summary>
		[Handles(521205346)] // AllianceSuggest
		bool AllianceSuggest(Session s, R r, W w)
		{
			Player me = s.Player;
			uint here = m_Bases[me.MainBase].Position;
			Func<Player, int> distance = p =>
			{
				uint there = m_Bases[p.MainBase].Position;
				return (int)Math.Round(Math.Sqrt(Math.Pow((int)(here >> 16) - (int)(there >> 16), 2) + Math.Pow((int)(here & 0xFFFF) - (int)(there & 0xFFFF), 2)));
			};
			var suggested = m_Alliances.Values.Where(a => a.Id != me.AllianceId && a.Members.Count > 0)
				.Select(a => new { Alliance = a, Distance = a.Members.Keys.Min(m => distance(m_Players[m])) })
				.OrderBy(e => e.Distance).Take(Math.Max(r.Int(), 0)).ToList();
			w.Write((byte)1); w.Write(c_Success);
			w.ArrayHead(suggested.Count);
			foreach (var e in suggested)
			{
				w.Write((byte)1);
				w.Write(e.Alliance.Id); w.Str(e.Alliance.Name); w.Write((short)e.Alliance.Members.Count);
				w.Write((short)Math.Round(e.Alliance.Members.Keys.Average(m => (double)HqLevel(m_Bases[m_Players[m].MainBase]))));
				w.Write(e.Distance);
			}
			return true;
		}

		/// <summary>
		/// Joins as the alliance's join setting says (JoinMinLevel 0: by invitation only, 1: open, more: from that
		/// HQ level), leaving the player's alliance first.
		/// </summary>
		[Handles(2265216957)] // AllianceJoin
		bool AllianceJoin(Session s, R r, W w)
		{
			Player me = s.Player;
			if (!m_Alliances.TryGetValue(r.Long(), out Alliance a))
				return Result(w, c_InvalidAllianceId);
			if (a.Id == me.AllianceId)
				return Result(w, c_PlayerAlreadyInAlliance);
			AllianceSocial social = Social(a);
			bool invited = social.Invited.Contains(me.Id);
			if (!invited && social.Kicked.Contains(me.Id))
				return Result(w, c_AllianceMemberInKickList);
			if (!invited && (a.JoinMinLevel == 0 || HqLevel(m_Bases[me.MainBase]) < a.JoinMinLevel))
				return Result(w, c_AllianceJoinConditionNotMet);
			if (a.Members.Count >= MD.Globals.AllianceMemberLimit)
				return Result(w, c_AllianceMemberLimitExceeded);
			if (me.AllianceId != 0)
			{
				Alliance old = m_Alliances[me.AllianceId];
				if (old.Members[me.Id] == c_AllianceLeader && old.Members.Count > 1 && old.Members.Values.Count(role => role == c_AllianceLeader) == 1)
					return Result(w, c_AllianceWithoutAdmin);
				RemoveMember(old, me);
			}
			social.Invited.Remove(me.Id);
			social.Kicked.Remove(me.Id);
			a.Members[me.Id] = 0;
			me.AllianceId = a.Id;
			me.AllianceJoinStep = Step;
			PushMembers(a, AllianceRecord(a, x => AllianceFields(x, a)));
			Push(me, PlayerRecord(me, x => PlayerAllianceFields(x, me)));
			Channel chat = AllianceChannel(a);
			if (chat != null && !chat.Participants.Contains(me.Id))
			{
				chat.Participants.Add(me.Id);
				Broadcast(chat.Participants.Where(p => p != me.Id), c_NewParticipant, x => { x.Write(chat.Id); x.ArrayHead(1); ParticipantData(x, chat, me.Id); });
				Broadcast(new[] { me.Id }, c_NewChannel, x => ChannelData(x, chat));
			}
			PushMaps();
			return Result(w, c_Success);
		}

		Channel AllianceChannel(Alliance a)
		{
			return m_Channels.TryGetValue(a.ChannelId, out Channel c) ? c : null;
		}

		/// <summary>Takes a player out of an alliance (the last one out ends it) and pushes the change to both sides.</summary>
		void RemoveMember(Alliance a, Player p)
		{
			Channel chat = AllianceChannel(a);
			a.Members.Remove(p.Id);
			p.AllianceId = 0;
			if (a.Members.Count == 0)
			{
				m_Alliances.Remove(a.Id);
				m_AllianceSocial.Remove(a.Id);
			}
			else
				PushMembers(a, AllianceRecord(a, x => { x.Write(c_RemoveMembers); x.Write(p.Id); }));
			Push(p, x => { x.Write(c_RemoveAlliances); x.Write(a.Id); }, PlayerRecord(p, x => PlayerAllianceFields(x, p)));
			if (chat != null)
			{
				chat.Participants.Remove(p.Id);
				if (chat.Participants.Count == 0)
					m_Channels.Remove(chat.Id);
				Broadcast(new[] { p.Id }, c_LeftChannel, x => x.Write(chat.Id));
			}
		}

		/// <summary>Invites a player: the invitation lets the player join whatever the join setting, and arrives as a link in the player's invitation channel.</summary>
		[Handles(165232315)] // AllianceInvite
		bool AllianceInvite(Session s, R r, W w)
		{
			Player me = s.Player;
			if (!m_Players.TryGetValue(r.Long(), out Player invited))
				return Result(w, c_InvalidPlayerId);
			Alliance a = OwnAlliance(me);
			if (a == null)
				return Result(w, c_NotInAlliance);
			if (!Role(a, me).CanInvite)
				return Result(w, c_InsufficientRights);
			if (invited.AllianceId == a.Id)
				return Result(w, c_PlayerAlreadyInAlliance);
			if (!Social(a).Invited.Add(invited.Id))
				return Result(w, c_DuplicateInvitation);
			Channel inbox = m_Channels.Values.FirstOrDefault(c => c.Type == c_InvitationChannel && c.Participants.Contains(invited.Id));
			if (inbox == null)
			{
				inbox = new Channel { Id = m_NextId++, Type = c_InvitationChannel, OwnerId = invited.Id, Participants = { invited.Id } };
				m_Channels[inbox.Id] = inbox;
				Broadcast(new[] { invited.Id }, c_NewChannel, x => ChannelData(x, inbox));
			}
			AddMessage(inbox, me.Id, string.Format("{0},{1},{2}", c_AllianceInviteLink, a.Id, a.Name.Replace(",", "|")), c_LinkMessage);
			return Result(w, c_Success);
		}

		[Handles(139883251)] // AllianceKick
		bool AllianceKick(Session s, R r, W w)
		{
			Player me = s.Player;
			Alliance a = OwnAlliance(me);
			if (a == null)
				return Result(w, c_NotInAlliance);
			if (!m_Players.TryGetValue(r.Long(), out Player kicked) || !a.Members.ContainsKey(kicked.Id) || kicked == me)
				return Result(w, c_InvalidPlayerId);
			if (!Role(a, me).CanKick || a.Members[kicked.Id] >= a.Members[me.Id])
				return Result(w, c_InsufficientRights);
			Social(a).Kicked.Add(kicked.Id);
			RemoveMember(a, kicked);
			return Result(w, c_Success);
		}

		[Handles(2260482869)] // AlliancePromoteDemote
		bool AlliancePromoteDemote(Session s, R r, W w)
		{
			Player me = s.Player;
			Alliance a = OwnAlliance(me);
			if (a == null)
				return Result(w, c_NotInAlliance);
			long id = r.Long();
			bool promotion = r.Bool();
			if (!a.Members.TryGetValue(id, out byte role))
				return Result(w, c_InvalidPlayerId);
			if (!Role(a, me).CanPromoteDemote)
				return Result(w, c_InsufficientRights);
			if (id == me.Id && !promotion)
				return Result(w, c_AllianceLeaderMayNotDemoteSelf);
			if (promotion ? role >= c_AllianceLeader : role == 0)
				return Result(w, c_InvalidArguments);
			a.Members[id] = (byte)(promotion ? role + 1 : role - 1);
			PushMembers(a, AllianceRecord(a, x => AllianceFields(x, a)));
			return Result(w, c_Success);
		}

		/// <summary>Sets the alliance's relation to another (0 ends it).</summary>
		[Handles(1607869781)] // AllianceSetRelation
		bool AllianceSetRelation(Session s, R r, W w)
		{
			Player me = s.Player;
			long other = r.Long();
			byte relation = r.Byte();
			Alliance a = OwnAlliance(me);
			if (a == null)
				return Result(w, c_NotInAlliance);
			if (!Role(a, me).CanRepresent)
				return Result(w, c_InsufficientRights);
			if (other == a.Id || !m_Alliances.ContainsKey(other) || relation > 3)
				return Result(w, c_InvalidAllianceId);
			if (relation == 0)
				Social(a).Relations.Remove(other);
			else
				Social(a).Relations[other] = relation;
			PushMembers(a, AllianceRecord(a, x => RelationRecord(x, other, relation)));
			return Result(w, c_Success);
		}
		#endregion
	}
}
