// Stand-in for the game's servers: the links a player shares into a messenger channel (the alliance
// window's and a player base's information window's share button): the link message (MessageLinkData:
// OpenAlliance, OpenPlayerBase) arrives in the channel chosen the way the combat report links do.
namespace GameServer
{
	public partial class Game
	{
		/// <summary>The channel a player shares into: one the player takes part in (null: none).</summary>
		Channel ShareChannel(Player me, long id)
		{
			return m_Channels.TryGetValue(id, out Channel c) && c.Participants.Contains(me.Id) ? c : null;
		}

		/// <summary>A name inside a link's comma-separated content: its commas as "|" (MessageLinkData.ReplaceEscapedDelimiter).</summary>
		static string LinkText(string v)
		{
			return (v ?? "").Replace(",", "|");
		}

		[Handles(2055388606)] // CreateLinkMessageAlliance (long channelId, long allianceId) -> int
		bool CreateLinkMessageAlliance(Session s, R r, W w)
		{
			Channel c = ShareChannel(s.Player, r.Long());
			if (c == null)
				return Result(w, c_InvalidArguments);
			if (!m_Alliances.TryGetValue(r.Long(), out Alliance a))
				return Result(w, c_InvalidAllianceId);
			AddMessage(c, s.Player.Id, string.Join(",", (int)SimulationShared.EMessageLinkType.OpenAlliance, a.Id, LinkText(a.Name)), c_LinkMessage);
			return Result(w, c_Success);
		}

		[Handles(2907562709)] // CreateLinkMessagePlayerBase (long channelId, long baseId) -> int
		bool CreateLinkMessagePlayerBase(Session s, R r, W w)
		{
			Channel c = ShareChannel(s.Player, r.Long());
			if (c == null || !m_Bases.TryGetValue(r.Long(), out Base home))
				return Result(w, c_InvalidArguments);
			AddMessage(c, s.Player.Id, string.Join(",", (int)SimulationShared.EMessageLinkType.OpenPlayerBase, home.Id, LinkText(m_Players[home.PlayerId].Name), HqLevel(home)), c_LinkMessage);
			return Result(w, c_Success);
		}
	}
}
