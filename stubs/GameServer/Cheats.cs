// Stand-in for the game's servers: the cheat console's server side. The server allows cheats
// (ServerVersion.ServerAllowCheats, WorldConfig.GlobalCheatsEnabled) when the setting GAMESERVER_CHEATS is 1;
// ServerCommand then carries out the "Cheat ..." commands that change what this server holds and answers the
// others as a server that does not know them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameStaticData;

namespace GameServer
{
	public partial class Game
	{
		public static readonly bool AllowCheats = Environment.GetEnvironmentVariable("GAMESERVER_CHEATS") == "1";

		// Resource slots of "Cheat AddResources", in the cheat window's order (Premium is the user's currency).
		static readonly string[] s_CheatResources = { "Coolant", "Grind", "Progress", "Speedup", "Premium", "CommandPoint", "SupportPoint" };

		[Handles(2198878778)] // ServerCommand
		bool ServerCommand(Session s, R r, W w)
		{
			string command = r.Str() ?? "";
			string[] args = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string answer = null;
			if (AllowCheats && args.Length > 1 && args[0] == "Cheat")
				answer = Cheat(s.Player, args[1].ToLowerInvariant(), args.Skip(2).ToArray());
			w.Str(answer ?? "Unknown command: " + command);
			return true;
		}

		/// <summary>Carries out a cheat on the player; null for a cheat this server does not know.</summary>
		string Cheat(Player me, string name, string[] args)
		{
			long step = Step;
			Func<int, double> number = i => i < args.Length ? double.Parse(args[i], CultureInfo.InvariantCulture) : 0;
			switch (name)
			{
				case "addresources":
				{
					var changed = new List<string>();
					for (int i = 0; i < s_CheatResources.Length && i < args.Length; i++)
					{
						double delta = number(i);
						string resource = s_CheatResources[i];
						if (delta == 0)
							continue;
						changed.Add(resource);
						if (resource == "Premium")
						{
							me.Premium = Math.Max(0, me.Premium + (long)delta);
							continue;
						}
						Res res = me.Resources[resource];
						res.Amount = Math.Max(0, res.Value(step) + delta);
						res.Step = step;
						if (resource == "CommandPoint" || resource == "SupportPoint")
							res.Storage = Math.Min(res.MaxStorage, Math.Max(0, res.Storage + delta));
					}
					Push(me, PlayerResources(me, changed.Where(c => c != "Premium").ToArray()));
					PushUser(me);
					return "Resources added";
				}
				case "timejump":
				{
					// The player's running timers (constructions, research, fuel rod, production) move back by the jump.
					long steps = (long)(number(0) * 1000 / c_StepMs);
					Base home = m_Bases[me.MainBase];
					foreach (Building b in home.Buildings.Values)
					{
						if (b.BuildStartStep > 0)
							b.BuildStartStep -= steps;
						b.ResourceStep -= steps;
					}
					foreach (LevelUpgrade u in me.UpgradeLevels.Values.Where(u => u.ResearchStartStep > 0))
						u.ResearchStartStep -= steps;
					if (home.FuelRodActiveSlot >= 0)
						home.FuelRodStartStep -= steps;
					foreach (Res res in me.Resources.Values.Where(res => res.Delta != 0))
						res.Step -= steps;
					Push(me, PlayerResources(me, s_Resources), BaseRecord(home, x => BaseFields(x, home)));
					return "Time jumped " + number(0) + " seconds";
				}
				case "playercreate":
				{
					// Players of their own accounts, their headquarters up to the variation above level 1.
					int count = (int)number(0), variation = (int)number(1);
					for (int i = 0; i < count; i++)
					{
						Player p = NewPlayer(NewAccount(null), "Player " + m_NextId);
						foreach (Building hq in m_Bases[p.MainBase].Buildings.Values.Where(b => b.MDBuildingId == c_MDHeadquarters))
							hq.UpgradeLevel = (short)(1 + i % (variation + 1));
					}
					return count + " players created";
				}
				case "settechpower":
				{
					me.TechPower = (long)number(0);
					PushPlayer(me, x => x.F("TechPower", me.TechPower));
					return "Tech power set";
				}
				case "basesetbuildinglevel":
				{
					Base home = m_Bases[me.MainBase];
					foreach (Building b in home.Buildings.Values)
						b.UpgradeLevel = (short)number(0);
					Push(me, BaseRecord(home, x => { x.F("PlayerHqLevel", (byte)HqLevel(home)); foreach (Building b in home.Buildings.Values) BuildingRecord(x, b); }));
					return "Building levels set";
				}
				case "triggerachievement":
				{
					PlayerProgress p = Progress(me);
					if (args.Length == 0 || !Enum.TryParse(args[0], out EAchievement id) || !p.Achievements.TryGetValue((int)id, out PlayerAchievement a) || a.State >= c_AvmCompleted)
						return "No running achievement " + string.Join(" ", args);
					Complete(me, p, a, MD.Achievements.GetByKey(id));
					PushProgress(me, new[] { a }, null, new List<string>(), true);
					return "Achievement completed";
				}
				case "storyeventstart":
				{
					// A player story event of master data, starting after the delay (seconds).
					PlayerProgress p = Progress(me);
					int id = (int)number(0);
					if (MD.StoryEvents.GetById(id) == null)
						return "No story event " + id;
					p.Stories[id] = step + (long)(number(1) * 1000 / c_StepMs);
					PushPlayer(me, x => StoryFields(x, p));
					return "Story event started";
				}
				case "storyeventreadreset":
				{
					PlayerProgress p = Progress(me);
					int id = (int)number(0);
					p.StoryRead.RemoveAll(read => (int)(read >> 32) == id);
					PushPlayer(me, x => StoryFields(x, p));
					return "Story event read reset";
				}
				default:
					return null;
			}
		}
	}
}
