// Stand-in for the game's servers: one world in memory (accounts, their players with a main base each,
// buildings, resources, research, alliances, the shop catalog, server info and world config), the game RPCs
// and the chat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameStaticData;
using SimulationShared;
using SimulationShared.Shop;

namespace GameServer
{
	/// <summary>Marks a Game method bool (Session, R, W) as the handler of an RPC id (taken before the built-in calls).</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class HandlesAttribute : Attribute
	{
		public readonly uint Method;

		public HandlesAttribute(uint method)
		{
			Method = method;
		}
	}

	public partial class Game
	{
		#region Ids and rules (master data ids must match Binary/MasterData.bin, GameStaticData)
		public const long ServerId = 1;
		public const int BinaryVersion = 68470;
		public static readonly int AssetVersion = int.Parse(Environment.GetEnvironmentVariable("GAMESERVER_ASSET_VERSION") ?? "1");
		const int c_ShopCatalogId = 2;
		const short c_FTUEComplete = 10000;                // EFTUEProgress.FTUEComplete
		const int c_StepMs = 1000;                         // Time.Interval
		const int c_MDHeadquarters = 1;                    // MDBuilding ids of the start base
		const int c_MDGrindCollector = 2, c_MDProgressCollector = 3, c_MDCoolantCollector = 4, c_MDOffenseResearch = 5, c_MDNuclearPowerPlant = 6, c_MDDefenseResearch = 7;
		const byte c_StarterPackABVariation = 2;           // WorldConfig.GlobalStarterPackABVariation: starter packs of groups A and B live
		/// <summary>The client's master data: costs, times, production, storage, slots, exchange rates.</summary>
		public readonly MDMain MD = LoadMasterData();
		// The player's resources by shadow field prefix (its storage and production aspects are named the same way).
		static readonly Dictionary<EResourceType, string> s_ResourceTypes = new Dictionary<EResourceType, string> { { EResourceType.Coolant, "Coolant" },
			{ EResourceType.GrindResource, "Grind" }, { EResourceType.ProgressResource, "Progress" }, { EResourceType.SpeedupResource, "Speedup" },
			{ EResourceType.CommandPoints, "CommandPoint" }, { EResourceType.SupportPoints, "SupportPoint" } };
		static readonly string[] s_Resources = s_ResourceTypes.Values.ToArray();

		// The shop catalog (SimulationShared.Shop.ShopItem): premium packs and the starter packs (ids beginning with
		// Commerce.StarterPackItemId) of visibility groups A and B, each granting premium, a storage item and a crane pack.
		static readonly ShopOffer[] s_ShopItems = {
			new ShopOffer("premium_small", "premium_small", ShopItem.EVisibilityGroup.All, Tuple.Create(EGameItemType.Currency, "premium", 500)),
			new ShopOffer("premium_large", "premium_large", ShopItem.EVisibilityGroup.All, Tuple.Create(EGameItemType.Currency, "premium", 3000)),
			new ShopOffer("StarterPackA", "starter_pack_a", ShopItem.EVisibilityGroup.A, Tuple.Create(EGameItemType.Currency, "premium", 500),
				Tuple.Create(EGameItemType.ResourceBuildingStorageItem, "1", 1), Tuple.Create(EGameItemType.AdditionalBuilderUnlock, "1", 1)),
			new ShopOffer("StarterPackB", "starter_pack_b", ShopItem.EVisibilityGroup.B, Tuple.Create(EGameItemType.Currency, "premium", 800),
				Tuple.Create(EGameItemType.ResourceBuildingStorageItem, "1", 1), Tuple.Create(EGameItemType.AdditionalBuilderUnlock, "1", 1)) };

		internal static readonly bool s_Log = Environment.GetEnvironmentVariable("GAMESERVER_LOG") == "1";
		// SimulationShared.EClientConfigKey by value (1..26); the ClientConfig shadow tag is the CRC-32 of the name.
		static readonly string[] s_ConfigKeys = { null, "PreferredLocale", "PushNotifications", "PNSound", "PNVibration", "PNMessengerNewConversation",
			"PNMessengerConversationChannelDefault", "PNMessengerNewGroupChat", "PNMessengerGroupChatChannelDefault", null, "AchievementLastVisitedDate",
			"MessengerBlockStrangers", "MessengerProfanityFilterEnabled", "PNMilitary", "PNEconomy", "PNArmyProductionFinished", "PNBaseDestroyed",
			"PNSuperweaponReady", "PNBuildingFinished", "PNUnitOrTWFinished", "PNPowerProduction", "PNCoolantProduction", "MessengerPushNotifications",
			"AttackUnitLayout", "PNSupportProductionFinished", "RecoverAchievementsConfirmation", "RecoverResourceConfirmation" };
		const int c_Success = 0, c_Fail = 1, c_InvalidArguments = 2, c_DuplicateName = 3, c_InvalidName = 4, c_PlayerAlreadyInAlliance = 13, c_NotInAlliance = 28,
			c_NotEnoughResources = 29, c_ReceiptVerificationError = 32, c_HQCantUpgradeOtherBuildingsTooLow = 64, c_UpgradeTechLevelTooLow = 65,
			c_BuildingMissing = 66, c_ResearchWorkersBusy = 67;
		const byte c_AllianceLeader = 3;                   // EAllianceRole.Leader
		#endregion

		#region RPC ids (GameStateMaster, MessengerMaster) and events
		enum Rpc : uint
		{
			GetServerVersions = 3795326707, CheckStatus = 1413620658, SetAuthToken = 1916106014, SetPushToken = 3572172810, FetchGameState = 3268974236,
			BatchGameStateTracker = 2782975479, BatchOwnerMapTracker = 2460138264, BatchRegionMapTracker = 3295891324,
			BatchRegionActionMapTracker = 1696475496, BatchContinentMapTracker = 3131600516,
			CreatePlayer = 3385018645, PlayerSetConfigValue = 1541037147, PlayerNameSuggest = 1941171054, PlayerRemoveIsNewCreatedNotification = 346625051,
			BuildingCreate = 3357415893, BuildingUpgrade = 982263417, BuildingFinish = 575413923, BuildingCancel = 3275728136,
			BuildingMove = 1324254314, BuildingCollect = 2828519717, BuildingRemoveIsNewCreatedNotification = 1136857591,
			BuildingRemoveSparklingNew = 4213661428, LevelUpgrade = 3406419121, LevelUpgradeCancel = 469727670,
			LevelUpgradeFinish = 1535517399, UpgradeLevelRemoveSparklingNew = 2118728823, BaseMove = 156226338,
			UseFuelRod = 4078239301, UseFuelRodCancel = 912759172, UseFuelRodFinish = 1301230654,
			BuyBuildingResourceCapacityItem = 511813662, BuyItemAdditionalBuilderUnlock = 4234556090,
			AllianceCreate = 142007187, AllianceLeave = 423471352, AllianceSetName = 3589076069, AllianceSetDescription = 1828195250,
			AllianceSetJoinMinLevel = 3151805997,
			StartCombat = 3900207740, IAPTransaction = 2516057600, UpdateCombat = 203428936, FinishCombat = 4261420983, RetreatFromCombat = 271082195,
			SpectateCombat = 89857051, StopSpectatingCombat = 1688489855, GetCombatInformation = 3967577002, GetReport = 376069850,
			CreateLinkMessageReport = 2233157104, BaseEnsureUnitData = 4210629486, GetRegionTargetInfo = 62115826, CalculateLootableResources = 2417889176,
			SupportGetInfo = 791536334, SupportSend = 1647508149, SupportScrap = 1957835134, SupportGetSupporters = 883986499, SupportRewardCollect = 3792787587,
			ClientReady = 3826355533, SendMessage = 3898804822, GetAllChannelMessages = 4240407213,
			CreateConversationChannel = 2186892281, CreateGroupChannel = 2133632759, AddParticipantToGroupChannel = 1219599057,
			LeaveChannel = 2788356919, StartViewingChannel = 1802866115, ChangeChannelName = 3564801514,
			AddPlayerRelation = 553670590, RemovePlayerRelation = 3392384092,
		}

		const uint c_GameConnected = 164313633, c_GameStateUpdate = 1114636087, c_UserUpdate = 2729178818;
		const uint c_NewChannel = 2649932350, c_LeftChannel = 1123371853, c_ChannelDataChanged = 67698645, c_NewMessage = 1176100752,
			c_NewParticipant = 2448075783, c_StartSession = 303319766, c_PlayerRelationAdded = 977916803, c_PlayerRelationRemoved = 2117302142;
		const uint c_RemoveBuildings = 0x991E9BFE, c_RemoveAlliances = 0x7B91B404, c_RemoveUpgradeLevels = 1032602794;

		/// <summary>
		/// Default replies of the other calls (rpc-table.tsv; result layouts of GameStateServer.Parse.cs
		/// and ChatXml.cs): P presence, i int32, l int64, s int16, b byte/bool, d double, S string,
		/// A empty array, N null, T DateTime, - nothing. Calls not listed return int 0 (Success).
		/// </summary>
		static readonly Dictionary<uint, string> s_Defaults = new Dictionary<uint, string>
		{
			{ 3728510841, "-" }, { 2247882697, "-" }, { 4152841850, "-" }, { 3482818380, "-" }, { 3826355533, "-" },
			{ 3268974236, "N" }, { 376069850, "N" }, { 2198878778, "S" },
			{ 3801523310, "PiiiA" }, { 1224972200, "PiiiA" }, { 3640077649, "Pdd" }, { 2417889176, "PiAA" },
			{ 62115826, "PiPiAAllSSssssbbbSliibl" }, { 485688341, "PillSSbSb" }, { 271082195, "PiSbibbbbA" },
			{ 4261420983, "PiSbibbbbA" }, { 89857051, "PiNSlSS" }, { 3967577002, "PiNSlSS" }, { 521205346, "PiA" },
			{ 768609892, "PiA" }, { 2991358594, "Pibbill" }, { 2287963463, "PilsblSibllllbb" }, { 527957732, "Pi" },
			{ 1647508149, "PiAAssssbb" }, { 1957835134, "PiAAssssbb" }, { 791536334, "PiAAssssbb" }, { 883986499, "PiA" },
			{ 2917105184, "PiA" }, { 4060017839, "PiA" }, { 4529177, "PiA" }, { 554295965, "PA" }, { 3459790682, "PA" },
			{ 1777846294, "A" }, { 4240407213, "A" }, { 2186892281, "Pil" }, { 2133632759, "Pil" }, { 1802866115, "PiT" },
		};
		#endregion

		class ShopOffer
		{
			public string Id, NativeShopId;
			public ShopItem.EVisibilityGroup Group;
			public Tuple<EGameItemType, string, int>[] Grants;

			public ShopOffer(string id, string nativeShopId, ShopItem.EVisibilityGroup group, params Tuple<EGameItemType, string, int>[] grants)
			{
				Id = id; NativeShopId = nativeShopId; Group = group; Grants = grants;
			}
		}

		public class Res
		{
			// Storage: what the value refills to; below MaxStorage (the buildings' storage) by the points spent until production buys them back
			public double Amount, Storage, MaxStorage, Delta;
			public long Step;

			public double Value(long step)
			{
				return Math.Min(Amount + (step - Step) * Delta, Math.Max(Storage, Amount));
			}
		}

		public class Building
		{
			public long Id, BuildStartStep = -1, ResourceStep;
			public int Coord, MDBuildingId;
			public short UpgradeLevel = 1;
			public double ResourceAmount;
			public bool IsConstructionRunning, SparklingNew, IsNewCreatedNotification;
		}

		public class LevelUpgrade
		{
			public long Id, ResearchStartStep = -1;
			public int UpgradeIdAndType;
			public short UpgradeLevel;
			public bool SparklingNew;
		}

		/// <summary>An identity's account (identity stand-in); PlayerId 0 until it creates its player.</summary>
		public class Account
		{
			public long Id, PlayerId, Shard = ServerId;     // Shard: the shard of the account's game (Shards.cs)
			public string Identity, AuthToken, PushToken;   // PushToken: "type:token" the client's push service gave it
		}

		public class Player
		{
			public long Id, AccountId, MainBase, AllianceId, AllianceJoinStep, Premium, TechPower, Shard = ServerId;
			public string Name;
			public bool IsNewCreatedNotification = true;
			public byte CapacityUnlock, BuilderUnlock, ParallelBuildCountMax;
			public int BurnedFuelRods;
			public readonly Dictionary<string, Res> Resources = new Dictionary<string, Res>();
			public readonly Dictionary<int, LevelUpgrade> UpgradeLevels = new Dictionary<int, LevelUpgrade>();
			// A new player's push notifications are on (the options' notification toggles start on; turning them all off asks first).
			public readonly Dictionary<string, string> Config = s_ConfigKeys.Where(k => k == "PushNotifications" || k != null && k.StartsWith("PN")).ToDictionary(k => k, k => "True");
			public readonly Dictionary<long, byte> Relations = new Dictionary<long, byte>();
		}

		public class Base
		{
			public long Id, PlayerId;
			public uint Position;
			public readonly Dictionary<int, Building> Buildings = new Dictionary<int, Building>();
			public readonly int[] FuelRods = { 100, 200, 300, 400 };     // power (Progress and tech power) each fuel rod slot yields
			public short FuelRodActiveSlot = -1;
			public long FuelRodStartStep = -1;
			public bool FuelRodDouble;
			public long ProtectionEndStep = -1, MoveCoolDownEndStep;
		}

		public class Alliance
		{
			public long Id, ChannelId;
			public string Name, Description;
			public short JoinMinLevel;
			public readonly Dictionary<long, byte> Members = new Dictionary<long, byte>();   // player id, EAllianceRole
		}

		class Channel
		{
			public long Id, OwnerId;
			public string Name;
			public byte Type;
			public DateTime Created = DateTime.UtcNow;
			public List<long> Participants = new List<long>();
			public List<Message> Messages = new List<Message>();
		}

		class Message
		{
			public long Id, ChannelId, SenderId;
			public string Content;
			public byte Type;                              // Messenger EMessageType
			public DateTime SendTime = DateTime.UtcNow;
		}

		readonly Server m_Server;
		readonly object m_Lock = new object();
		readonly string m_AccountsFile;
		readonly DateTime m_ZeroStepTime = DateTime.UtcNow.AddDays(-1);
		readonly Dictionary<long, Account> m_Accounts = new Dictionary<long, Account>();
		readonly Dictionary<long, Player> m_Players = new Dictionary<long, Player>();
		readonly Dictionary<long, Base> m_Bases = new Dictionary<long, Base>();
		readonly Dictionary<long, Alliance> m_Alliances = new Dictionary<long, Alliance>();
		readonly Dictionary<long, Channel> m_Channels = new Dictionary<long, Channel>();
		readonly Dictionary<uint, Func<Session, R, W, bool>> m_Handlers = new Dictionary<uint, Func<Session, R, W, bool>>();
		long m_NextId = 100;

		/// <summary>The world; accountsFile (or null) keeps the accounts and their players' names across runs.</summary>
		public Game(Server server, string accountsFile)
		{
			m_Server = server;
			m_AccountsFile = accountsFile;
			m_Channels[1] = new Channel { Id = 1, Name = "Global", Type = 0 };
			foreach (System.Reflection.MethodInfo m in GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
				foreach (HandlesAttribute h in m.GetCustomAttributes(typeof(HandlesAttribute), false))
					m_Handlers[h.Method] = (Func<Session, R, W, bool>)Delegate.CreateDelegate(typeof(Func<Session, R, W, bool>), this, m);
			if (accountsFile != null && File.Exists(accountsFile))
			{
				// identity, account id, player id (0: none), player name
				string[][] lines = File.ReadAllLines(accountsFile).Select(l => l.Split('\t')).ToArray();
				m_NextId = lines.Select(l => Math.Max(long.Parse(l[1]), long.Parse(l[2]))).DefaultIfEmpty(0).Max() + m_NextId;
				foreach (string[] line in lines)
				{
					Account a = NewAccount(line[0], long.Parse(line[1]));
					a.PlayerId = long.Parse(line[2]);
					a.Shard = line.Length > 4 ? long.Parse(line[4]) : ServerId;
					if (a.PlayerId != 0 && !m_Players.ContainsKey(a.PlayerId))   // a linked device's account plays another account's player
						NewPlayer(a, line[3]);
				}
			}
			MakeWorld();
		}

		long Step { get { return (long)(DateTime.UtcNow - m_ZeroStepTime).TotalMilliseconds / c_StepMs; } }

		short HqLevel(Base home)
		{
			return home.Buildings.Values.Where(b => b.MDBuildingId == c_MDHeadquarters).Select(b => b.UpgradeLevel).DefaultIfEmpty((short)1).Max();
		}

		/// <summary>The tech level of the base's HQ level (PlayerExtensions.GetMDTechLevel): its costs per field; null past the master data's levels.</summary>
		MDPlayerTechLevel TechLevel(Base home)
		{
			short hq = HqLevel(home);
			return MD.PlayerTechLevels.FirstOrDefault(l => l.Id == hq);
		}

		Building AddBuilding(Base home, int md, int x, int y)
		{
			var b = new Building { Id = m_NextId++, MDBuildingId = md, Coord = (x << 16) | (y & 0xFFFF), ResourceStep = Step };
			home.Buildings[b.Coord] = b;
			return b;
		}

		/// <summary>The account of an identity: a new one, without a player, for an identity not seen before.</summary>
		public Account Identify(string identity)
		{
			lock (m_Lock)
			{
				Account a = m_Accounts.Values.FirstOrDefault(x => x.Identity == identity);
				if (a == null)
				{
					a = NewAccount(identity);
					SaveAccounts();
				}
				return a;
			}
		}

		public Account AccountByToken(string token)
		{
			lock (m_Lock)
				return m_Accounts.Values.FirstOrDefault(a => a.AuthToken == token);
		}

		/// <summary>An account for an identity (null: none), with its auth token and no player yet.</summary>
		public Account NewAccount(string identity, long id = 0)
		{
			var a = new Account { Id = id != 0 ? id : m_NextId++, Identity = identity };
			a.AuthToken = "token-" + a.Id;
			m_Accounts[a.Id] = a;
			return a;
		}

		void SaveAccounts()
		{
			if (m_AccountsFile != null)
				File.WriteAllLines(m_AccountsFile, m_Accounts.Values.Where(a => a.Identity != null).SelectMany(AccountLines));
		}

		/// <summary>The account's player with its start base: resources, headquarters and collectors.</summary>
		Player NewPlayer(Account a, string name)
		{
			long step = Step;
			var me = new Player { Id = a.PlayerId != 0 ? a.PlayerId : m_NextId++, AccountId = a.Id, Name = name, Shard = a.Shard };
			var home = new Base { Id = m_NextId++, PlayerId = me.Id, Position = (uint)(100 + 4 * m_Bases.Count) << 16 | 100u };
			me.MainBase = home.Id;
			MDGlobals globals = MD.Globals;
			var start = new Dictionary<string, int> { { "Coolant", globals.StartResourceCoolant }, { "Grind", globals.StartResourceGrind },
				{ "Progress", globals.StartResourceProgress }, { "Speedup", globals.StartResourceSpeedup } };
			foreach (string resource in s_Resources)
				me.Resources[resource] = new Res { Amount = start.TryGetValue(resource, out int amount) ? amount : 0, Step = step };
			me.Premium = globals.StartResourcePremium;
			AddBuilding(home, c_MDHeadquarters, 10, 10);
			AddBuilding(home, c_MDGrindCollector, 16, 10);
			AddBuilding(home, c_MDProgressCollector, 10, 16);
			AddBuilding(home, c_MDCoolantCollector, 16, 16);
			AddBuilding(home, c_MDOffenseResearch, 6, 10);
			AddBuilding(home, c_MDNuclearPowerPlant, 10, 6);
			AddBuilding(home, c_MDDefenseResearch, 6, 16);
			m_Players[me.Id] = me;
			m_Bases[home.Id] = home;
			if (a.Identity != null)
				SpawnBossCamp(me, home);
			UpdateResources(me);
			// The points (no start amount in the globals) start full.
			me.Resources["CommandPoint"].Amount = me.Resources["CommandPoint"].Storage;
			me.Resources["SupportPoint"].Amount = me.Resources["SupportPoint"].Storage;
			a.PlayerId = me.Id;
			m_Channels[1].Participants.Add(me.Id);
			return me;
		}

		#region Requests
		public void OnRequest(Session s, byte[] data)
		{
			byte flags = data[0];
			if ((flags & 0x01) == 0)
				return;
			var r = new R(data, (flags & 0x02) != 0 ? 5 : 1);
			uint requestId = r.UInt();
			uint method = r.UInt();
			if (s_Log)
				Console.WriteLine("rpc " + (m_Handlers.TryGetValue(method, out Func<Session, R, W, bool> named) ? named.Method.Name : ((Rpc)method).ToString()));
			var w = new W();
			lock (m_Lock)
			{
				try
				{
					if (!Handle(s, (Rpc)method, r, w))
						WriteDefault(w, s_Defaults.TryGetValue(method, out string layout) ? layout : "i");
				}
				catch (Exception e)
				{
					Console.WriteLine("request {0}: {1}", method, e.Message);
					w = new W();
					string failed = s_Defaults.TryGetValue(method, out string layout) ? layout : "i";
					int at = failed.IndexOf('i');
					WriteDefault(w, at < 0 ? failed : failed.Remove(at, 1).Insert(at, "f"));
				}
				s.Reply(requestId, w.ToArray());
				AfterReply(s, (Rpc)method);
			}
		}

		static void WriteDefault(W w, string layout)
		{
			foreach (char c in layout)
			{
				switch (c)
				{
					case 'P': w.Write((byte)1); break;
					case 'N': case 'b': w.Write((byte)0); break;
					case 'i': w.Write(c_Success); break;
					case 'f': w.Write(c_Fail); break;
					case 'l': w.Write(0L); break;
					case 's': w.Write((short)0); break;
					case 'd': w.Write(0.0); break;
					case 'S': w.Str(""); break;
					case 'A': w.ArrayHead(0); break;
					case 'T': w.Date(DateTime.UtcNow); break;
				}
			}
		}

		/// <summary>Writes the reply of the calls this server implements; false leaves the default reply.</summary>
		bool Handle(Session s, Rpc method, R r, W w)
		{
			if (m_Handlers.TryGetValue((uint)method, out Func<Session, R, W, bool> handler))
				return handler(s, r, w);
			long step = Step;
			Player me = s.Player;
			Base home = me == null ? null : m_Bases[me.MainBase];
			switch (method)
			{
				case Rpc.GetServerVersions:
					int build = r.Int();
					w.Write((byte)1); w.Write(build == 0 ? BinaryVersion : build); w.Write(AssetVersion); w.Write(AllowCheats);
					return true;
				case Rpc.CheckStatus:
					w.Write((byte)1); w.Write(true); w.Date(DateTime.UtcNow);
					return true;
				case Rpc.SetAuthToken:
				{
					r.Long();
					string token = r.Str();
					s.Account = m_Accounts.Values.FirstOrDefault(a => a.AuthToken == token);
					s.Player = s.Account != null && m_Players.TryGetValue(s.Account.PlayerId, out Player player) ? player : null;
					s.LoggedIn = s.Account != null;
					w.Write((byte)1); w.Write(s.LoggedIn ? c_Success : c_Fail); w.Date(DateTime.UtcNow.AddDays(1));
					return true;
				}
				case Rpc.SetPushToken:
					s.Account.PushToken = r.Str() + ":" + r.Str();
					if (s_Log)
						Console.WriteLine("push token of account {0}: {1}", s.Account.Id, s.Account.PushToken);
					return Result(w, c_Success);
				case Rpc.FetchGameState:
					w.Bytes(Node(r.Bytes(), false, s));
					return true;
				case Rpc.BatchGameStateTracker:
					w.Write((byte)1); w.Write(0);
					BatchTracker(s, r.Bytes(), w);
					return true;
				case Rpc.BatchOwnerMapTracker: case Rpc.BatchRegionMapTracker: case Rpc.BatchRegionActionMapTracker: case Rpc.BatchContinentMapTracker:
					int count = Math.Max(r.Int(), 0);
					w.ArrayHead(count);
					for (int i = 0; i < count; i++)
						w.Write(true);
					return true;
				case Rpc.CreatePlayer:
				{
					string name = r.Str();
					if (string.IsNullOrWhiteSpace(name))
						return Result(w, c_InvalidName);
					if (me != null || s.Account == null)
						return Result(w, c_Fail);
					if (m_Players.Values.Any(p => p.Name == name))
						return Result(w, c_DuplicateName);
					s.Player = me = NewPlayer(s.Account, name);
					Protect(m_Bases[me.MainBase]);
					SaveAccounts();
					Push(me, PlayerRecord(me, p => PlayerFields(p, me)));
					PushUser(me);
					return Result(w, c_Success);
				}
				case Rpc.PlayerNameSuggest:
				{
					// The name itself when free, else the first free one with a number appended.
					string name = r.Str()?.Trim(), free = string.IsNullOrEmpty(name) ? "Commander" : name;
					for (int i = 1; m_Players.Values.Any(p => p != me && p.Name == free); i++)
						free = (string.IsNullOrEmpty(name) ? "Commander" : name) + i;
					w.Write((byte)1); w.Write(c_Success); w.Str(free);
					return true;
				}
				case Rpc.PlayerRemoveIsNewCreatedNotification:
					me.IsNewCreatedNotification = false;
					PushPlayer(me, p => p.F("IsNewCreatedNotification", false));
					return Result(w, c_Success);
				case Rpc.PlayerSetConfigValue:
				{
					int key = r.Int();
					string value = r.Str();
					string name = key > 0 && key < s_ConfigKeys.Length ? s_ConfigKeys[key] : null;
					if (name == null)
						return Result(w, c_InvalidArguments);
					var check = new W();
					if (!ConfigField(check, name, value))
						return Result(w, c_InvalidArguments);
					me.Config[name] = value;
					PushPlayer(me, p => { p.T("ClientConfig"); ConfigField(p, name, value); p.End(); });
					return Result(w, c_Success);
				}
				case Rpc.BuildingCreate:
				{
					int md = r.Int(), x = r.Int(), y = r.Int();
					long limit = r.Long();
					int coord = (x << 16) | (y & 0xFFFF);
					MDBuilding mdBuilding = MD.Buildings.GetById(md);
					if (mdBuilding == null || home.Buildings.ContainsKey(coord))
						return Result(w, c_InvalidArguments);
					if (!Pay(me, mdBuilding.GetCompleteBuildResourceRequirements(HqLevel(home)), HqLevel(home), limit))
						return Result(w, c_NotEnoughResources);
					Building b = AddBuilding(home, md, x, y);
					b.UpgradeLevel = HqLevel(home);
					b.BuildStartStep = step;
					b.IsConstructionRunning = true;
					Push(me, PlayerResources(me, s_Resources), BaseRecord(home, bw => BuildingRecord(bw, b)));
					PushUser(me);
					return Result(w, c_Success);
				}
				case Rpc.BuildingUpgrade:
				{
					Building b = ById(home, r.Long());
					bool instant = r.Bool();
					long limit = r.Long();
					if (b == null || b.BuildStartStep > 0 || MD.Buildings.GetById(b.MDBuildingId).LevelInformation.GetById(b.UpgradeLevel + 1) == null)
						return Result(w, c_InvalidArguments);
					// BaseExtensions.CanUpgradeBuilding: the HQ up to the tech level, the others up to the HQ.
					if (b.MDBuildingId == c_MDHeadquarters ? MDPlayerTechLevel.TechLevelByTechPower(me.TechPower) <= b.UpgradeLevel : HqLevel(home) <= b.UpgradeLevel)
						return Result(w, b.MDBuildingId == c_MDHeadquarters ? c_UpgradeTechLevelTooLow : c_HQCantUpgradeOtherBuildingsTooLow);
					if (!Pay(me, MD.Buildings.GetById(b.MDBuildingId).GetUpgradeResourceRequirements(b.UpgradeLevel + 1, instant), b.UpgradeLevel + 1, limit))
						return Result(w, c_NotEnoughResources);
					if (instant)
						FinishBuilding(me, b);
					else
						b.BuildStartStep = step;
					b.SparklingNew = instant;
					Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, p => p.F("ParallelBuildCountMax", me.ParallelBuildCountMax)), BaseRecord(home, bw => BuildingRecord(bw, b)));
					PushUser(me);
					return Result(w, c_Success);
				}
				case Rpc.BuildingFinish:
				{
					Building b = ById(home, r.Long());
					long limit = r.Long();
					if (b == null || b.BuildStartStep <= 0)
						return Result(w, c_InvalidArguments);
					JobCosts(b, out int seconds);
					if (!PayPremium(me, MDTimeExchange.GetConstructionPremiumExchange(SecondsLeft(b.BuildStartStep, seconds)), limit))
						return Result(w, c_NotEnoughResources);
					FinishBuilding(me, b);
					Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, p => p.F("ParallelBuildCountMax", me.ParallelBuildCountMax)), BaseRecord(home, bw => BuildingRecord(bw, b)));
					PushUser(me);
					return Result(w, c_Success);
				}
				case Rpc.BuildingCancel:
				{
					Building b = ById(home, r.Long());
					if (b == null || b.BuildStartStep <= 0)
						return Result(w, c_InvalidArguments);
					// BaseExtensions.BuildingCancel refunds the costs of the running job, past the storage.
					Refund(me, JobCosts(b, out int seconds));
					if (b.IsConstructionRunning)
					{
						home.Buildings.Remove(b.Coord);
						Push(me, PlayerResources(me, s_Resources), BaseRecord(home, bw => { bw.Write(c_RemoveBuildings); bw.Write(b.Coord); }));
					}
					else
					{
						b.BuildStartStep = -1;
						Push(me, PlayerResources(me, s_Resources), BaseRecord(home, bw => BuildingRecord(bw, b)));
					}
					return Result(w, c_Success);
				}
				case Rpc.BuildingMove:
				{
					Building b = ById(home, r.Long());
					int x = r.Int(), y = r.Int();
					int coord = (x << 16) | (y & 0xFFFF);
					if (b == null || home.Buildings.ContainsKey(coord))
						return Result(w, c_InvalidArguments);
					int old = b.Coord;
					home.Buildings.Remove(old);
					b.Coord = coord;
					home.Buildings[coord] = b;
					Push(me, BaseRecord(home, bw => { bw.Write(c_RemoveBuildings); bw.Write(old); BuildingRecord(bw, b); }));
					return Result(w, c_Success);
				}
				case Rpc.BuildingCollect:
				{
					var changed = new List<Building>();
					foreach (long id in r.Longs())
					{
						Building b = ById(home, id);
						if (b == null || b.IsConstructionRunning)
							continue;
						EResourceType type = Production(b, out double perStep, out double storage);
						if (type == EResourceType.None)
							continue;
						// BaseExtensions.BuildingCollect: what the player's storage takes, the rest stays.
						Res res = Resource(me, type);
						double stored = Math.Min(b.ResourceAmount + (step - b.ResourceStep) * perStep, storage);
						double take = Math.Max(0, Math.Min(res.Storage - res.Value(step), stored));
						res.Amount = res.Value(step) + take;
						res.Step = step;
						b.ResourceAmount = stored - take;
						b.ResourceStep = step;
						if (type == EResourceType.ProgressResource)
							me.TechPower += (long)take;
						changed.Add(b);
					}
					if (changed.Count == 0)
						return Result(w, c_InvalidArguments);
					Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, p => p.F("TechPower", me.TechPower)), BaseRecord(home, bw => changed.ForEach(b => BuildingRecord(bw, b))));
					return Result(w, c_Success);
				}
				case Rpc.BuildingRemoveIsNewCreatedNotification: case Rpc.BuildingRemoveSparklingNew:
				{
					Building b = ById(home, r.Long());
					if (b == null)
						return Result(w, c_InvalidArguments);
					if (method == Rpc.BuildingRemoveSparklingNew)
						b.SparklingNew = false;
					else
						b.IsNewCreatedNotification = false;
					Push(me, BaseRecord(home, bw => BuildingRecord(bw, b)));
					return Result(w, c_Success);
				}
				case Rpc.LevelUpgrade: case Rpc.LevelUpgradeCancel: case Rpc.LevelUpgradeFinish:
				{
					r.Long();
					var id = new LevelUpgradeId((EUpgradeType)r.Byte(), r.Int());
					long limit = method == Rpc.LevelUpgradeCancel ? 0 : r.Long();
					bool known = me.UpgradeLevels.TryGetValue(id.RawId, out LevelUpgrade u);
					if (method == Rpc.LevelUpgrade)
					{
						// BaseExtensions.GetUnitNextResearchableLevel: the next level, or for a first research the research building's level.
						Building lab = ResearchBuilding(home, id);
						if (id.UpgradeType == EUpgradeType.UnitLevel && lab == null)
							return Result(w, c_BuildingMissing);
						short level = known ? (short)(u.UpgradeLevel + 1) : lab != null ? lab.UpgradeLevel : (short)1;
						MDCollection<EResourceType, MDResourceAmount> costs = ResearchCosts(id, level, out int seconds);
						if (costs == null || (lab != null && lab.UpgradeLevel < level))
							return Result(w, c_InvalidArguments);
						if (me.UpgradeLevels.Values.Any(o => o.ResearchStartStep > 0))
							return Result(w, c_ResearchWorkersBusy);
						if (!Pay(me, costs, level, limit))
							return Result(w, c_NotEnoughResources);
						if (!known)
							me.UpgradeLevels[id.RawId] = u = new LevelUpgrade { Id = m_NextId++, UpgradeIdAndType = id.RawId };
						u.UpgradeLevel = (short)(level - 1);
						u.ResearchStartStep = step;
						u.SparklingNew = false;
					}
					else if (!known || u.ResearchStartStep <= 0)
						return Result(w, c_InvalidArguments);
					else if (method == Rpc.LevelUpgradeCancel)
					{
						// BaseExtensions.LevelUpgradeCancel refunds the level's costs and drops a first research.
						Refund(me, ResearchCosts(id, u.UpgradeLevel + 1, out int seconds));
						u.ResearchStartStep = -1;
						if (u.UpgradeLevel == 0)
						{
							me.UpgradeLevels.Remove(id.RawId);
							Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, p => { p.Write(c_RemoveUpgradeLevels); p.Write(id.RawId); }));
							return Result(w, c_Success);
						}
					}
					else
					{
						ResearchCosts(id, u.UpgradeLevel + 1, out int seconds);
						if (!PayPremium(me, MDTimeExchange.GetResearchPremiumExchange(SecondsLeft(u.ResearchStartStep, seconds)), limit))
							return Result(w, c_NotEnoughResources);
						FinishResearch(u);
						PushUser(me);
					}
					Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, p => UpgradeRecord(p, u)));
					return Result(w, c_Success);
				}
				case Rpc.UpgradeLevelRemoveSparklingNew:
				{
					int raw = (r.Byte() << 16) | (r.Int() & 0xFFFF);
					if (!me.UpgradeLevels.TryGetValue(raw, out LevelUpgrade u))
						return Result(w, c_InvalidArguments);
					u.SparklingNew = false;
					Push(me, PlayerRecord(me, p => UpgradeRecord(p, u)));
					return Result(w, c_Success);
				}
				case Rpc.BaseMove:
				{
					int x = r.Int(), y = r.Int();
					long limit = r.Long(), coolDownEndStep = home.MoveCoolDownEndStep;
					// inside the world map the client loads, on a cell no base or camp holds
					if (!InMap(x, y) || MapEntries().Any(e => X(e.Position) == x && Y(e.Position) == y))
						return Result(w, c_InvalidArguments);
					if (!StartMoveCoolDown(home, x, y))
						return Result(w, c_CantMoveBecauseOfCoolDown);
					// the speedups for the way, as MoveBase.UpdateMoveCosts reckons them: the HQ level's cost per field over the distance
					double perField = TechLevel(home)?.BaseMoveSpeedUpCostPerField ?? 0;
					var cost = new MDCollection<EResourceType, MDResourceAmount> { new MDResourceAmount { Id = EResourceType.SpeedupResource,
						Amount = SimCalculation.CalculateBaseMoveCost(perField, Distance(home.Position, (uint)x << 16 | (uint)y)) } };
					if (!Pay(me, cost, HqLevel(home), limit))
					{
						home.MoveCoolDownEndStep = coolDownEndStep;
						return Result(w, c_SpendingLimitReached);
					}
					home.Position = ((uint)x << 16) | ((uint)y & 0xFFFF);
					Push(me, PlayerResources(me, s_Resources));
					PushUser(me);
					Push(me, BaseRecord(home, bw => { bw.F("Position", home.Position); bw.F("MoveCoolDownEndStep", home.MoveCoolDownEndStep); }));
					PushMaps();
					return Result(w, c_Success);
				}
				case Rpc.UseFuelRod:
				{
					short slot = r.Short();
					Building plant = PowerPlant(home);
					if (plant == null)
						return Result(w, c_BuildingMissing);
					// The plant level's FuelRodSlotsMax unlocks the strongest rods (UseFuelRodMenuWindow lays the slots out by power,
					// highest first, ties by slot); a locked slot, an empty one or a second burn is refused.
					if (slot < 0 || slot >= home.FuelRods.Length || home.FuelRods[slot] <= 0 || home.FuelRodActiveSlot >= 0
						|| home.FuelRods.Where((p, i) => p > home.FuelRods[slot] || p == home.FuelRods[slot] && i < slot).Count() >= FuelRodSlots(plant))
						return Result(w, c_InvalidArguments);
					var coolant = new MDCollection<EResourceType, MDResourceAmount> { new MDResourceAmount { Id = EResourceType.Coolant, Amount = MD.Base.FuelRodUseCostCoolant } };
					if (!Pay(me, coolant, plant.UpgradeLevel, 0))
						return Result(w, c_NotEnoughResources);
					home.FuelRodActiveSlot = slot;
					home.FuelRodStartStep = step;
					home.FuelRodDouble = r.Bool();
					Push(me, PlayerResources(me, s_Resources), BaseRecord(home, bw => FuelRodFields(bw, home)));
					return Result(w, c_Success);
				}
				case Rpc.UseFuelRodCancel: case Rpc.UseFuelRodFinish:
					if (home.FuelRodActiveSlot < 0)
						return Result(w, c_InvalidArguments);
					if (method == Rpc.UseFuelRodFinish)
					{
						// UseFuelRodMenuWindow.GetSpeedUpCostForRemainingTime: the fuel rod burn rate of the plant's level.
						long premium = (long)MD.Exchange.GetCostFromFuelRodBurnExchangeRateForTime(EResourceType.Premium, PowerPlant(home).UpgradeLevel,
							SecondsLeft(home.FuelRodStartStep, MD.Base.FuelRodUseSeconds));
						if (!PayPremium(me, premium, r.Long()))
							return Result(w, c_NotEnoughResources);
						FinishFuelRod(me, home);
						PushUser(me);
					}
					else
					{
						home.FuelRodActiveSlot = -1;
						home.FuelRodStartStep = -1;
					}
					Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, FuelRodPlayerFields(me)), BaseRecord(home, bw => FuelRodFields(bw, home)));
					return Result(w, c_Success);
				case Rpc.BuyBuildingResourceCapacityItem:
				{
					MDResourceBuildingStorageItem item = MD.Commerce.ResourceBuildingStorageItems.GetById(r.Int());
					if (item == null)
						return Result(w, c_InvalidArguments);
					if (!PayPremium(me, item.Price, item.Price))
						return Result(w, c_NotEnoughResources);
					me.CapacityUnlock = (byte)item.Id;
					PushPlayer(me, x => UnlockFields(x, me));
					PushUser(me);
					return Result(w, c_Success);
				}
				case Rpc.BuyItemAdditionalBuilderUnlock:
				{
					// ConstructionCraneShopWindow: a pack above the one held, priced at the difference.
					MDItemAdditionalBuilder item = MD.Commerce.ItemAdditionalBuilder.GetById(r.Int()), held = MD.Commerce.ItemAdditionalBuilder.GetById(me.BuilderUnlock);
					if (item == null || item.Id <= me.BuilderUnlock)
						return Result(w, c_InvalidArguments);
					long price = item.Price - (held == null ? 0 : held.Price);
					if (!PayPremium(me, price, price))
						return Result(w, c_NotEnoughResources);
					me.BuilderUnlock = (byte)item.Id;
					UpdateResources(me);
					PushPlayer(me, x => { UnlockFields(x, me); x.F("ParallelBuildCountMax", me.ParallelBuildCountMax); });
					PushUser(me);
					return Result(w, c_Success);
				}
				case Rpc.AllianceCreate:
				{
					string name = r.Str(), description = r.Str();
					if (me.AllianceId != 0)
						return Result(w, c_PlayerAlreadyInAlliance);
					if (string.IsNullOrWhiteSpace(name))
						return Result(w, c_InvalidName);
					var a = new Alliance { Id = m_NextId++, Name = name, Description = description, Members = { { me.Id, c_AllianceLeader } } };
					m_Alliances[a.Id] = a;
					me.AllianceId = a.Id;
					me.AllianceJoinStep = step;
					var c = new Channel { Id = m_NextId++, Name = name, OwnerId = me.Id, Type = 3, Participants = { me.Id } };
					m_Channels[c.Id] = c;
					a.ChannelId = c.Id;
					Push(me, AllianceRecord(a, x => AllianceFields(x, a)), PlayerRecord(me, x => PlayerAllianceFields(x, me)));
					Broadcast(c.Participants, c_NewChannel, x => ChannelData(x, c));
					PushMaps();
					return Result(w, c_Success);
				}
				case Rpc.AllianceLeave:
				{
					if (me.AllianceId == 0)
						return Result(w, c_NotInAlliance);
					long id = me.AllianceId;
					Alliance a = m_Alliances[id];
					a.Members.Remove(me.Id);
					if (a.Members.Count == 0)
						m_Alliances.Remove(id);
					me.AllianceId = 0;
					Push(me, x => { x.Write(c_RemoveAlliances); x.Write(id); }, PlayerRecord(me, x => PlayerAllianceFields(x, me)));
					foreach (Channel c in m_Channels.Values.Where(c => c.Type == 3 && c.Participants.Contains(me.Id)).ToList())
					{
						c.Participants.Remove(me.Id);
						if (c.Participants.Count == 0)
							m_Channels.Remove(c.Id);
						Broadcast(new[] { me.Id }, c_LeftChannel, x => x.Write(c.Id));
					}
					PushMaps();
					return Result(w, c_Success);
				}
				case Rpc.AllianceSetName: case Rpc.AllianceSetDescription: case Rpc.AllianceSetJoinMinLevel:
				{
					if (me.AllianceId == 0)
						return Result(w, c_NotInAlliance);
					Alliance a = m_Alliances[me.AllianceId];
					if (method == Rpc.AllianceSetJoinMinLevel)
						a.JoinMinLevel = r.Short();
					else if (method == Rpc.AllianceSetDescription)
						a.Description = r.Str();
					else
					{
						string name = r.Str();
						if (string.IsNullOrWhiteSpace(name))
							return Result(w, c_InvalidName);
						a.Name = name;
					}
					Push(me, AllianceRecord(a, x => AllianceFields(x, a)), PlayerRecord(me, x => PlayerAllianceFields(x, me)));
					return Result(w, c_Success);
				}
				case Rpc.IAPTransaction:
					// Receipts cannot be verified here: no purchase is granted.
					return Result(w, c_ReceiptVerificationError);
				default:
					return HandleChat(s, method, r, w);
			}
		}

		/// <summary>What a call pushes after its reply: the world, the user and GameConnected after login.</summary>
		void AfterReply(Session s, Rpc method)
		{
			Player me = s.Player;
			if (method == Rpc.SetAuthToken && s.LoggedIn)
			{
				var w = new W();
				w.F("Complete", true);
				w.T("Time"); w.F("Interval", c_StepMs); w.F("ZeroStepTime", m_ZeroStepTime); w.End();
				w.T("ServerInfo"); ServerInfoFields(w, s); w.End();
				if (me != null)
				{
					w.T("Players"); w.Write(me.Id); PlayerFields(w, me); w.End();
				}
				w.End();
				s.Event(c_GameStateUpdate, ByteArg(w.ToArray()));
				if (me != null)
					s.Event(c_UserUpdate, ByteArg(UserRecord(me)));
				// 0: the account has no player yet, the client creates one.
				s.Event(c_GameConnected, BitConverter.GetBytes(me == null ? 0L : me.Id));
				if (me != null)
					WorldLogin(s);
			}
			else if (method == Rpc.CreatePlayer && me != null)
				s.Event(c_GameConnected, BitConverter.GetBytes(me.Id));
			else if (method == Rpc.ClientReady && me != null)
			{
				var w = new W();
				var channels = m_Channels.Values.Where(c => c.Participants.Contains(me.Id)).ToList();
				w.ArrayHead(channels.Count);
				channels.ForEach(c => ChannelData(w, c));
				w.ArrayHead(me.Relations.Count);
				foreach (KeyValuePair<long, byte> pair in me.Relations)
					RelationData(w, pair.Key, pair.Value);
				s.Event(c_StartSession, w.ToArray());
			}
		}

		static bool Result(W w, int code)
		{
			w.Write(code);
			return true;
		}

		Building ById(Base home, long id)
		{
			return home.Buildings.Values.FirstOrDefault(b => b.Id == id);
		}

		/// <summary>Seconds left of a job started at a step (the client's remaining time).</summary>
		long SecondsLeft(long startStep, int seconds)
		{
			return Math.Max(0, seconds - (Step - startStep) * c_StepMs / 1000);
		}

		/// <summary>Premium for a finish: never more than the limit the client sent.</summary>
		/// <summary>Takes an amount of one resource (a negative amount gives it); false when the player holds less.</summary>
		bool Pay(Player me, string resource, double amount)
		{
			Res res = me.Resources[resource];
			long step = Step;
			double value = res.Value(step);
			if (value < amount)
				return false;
			res.Amount = value - amount;
			res.Step = step;
			return true;
		}

		/// <summary>Spends points (units played out, support sent): the storage loses them too, until production buys them back.</summary>
		bool SpendPoints(Player me, string name, double amount)
		{
			if (!Pay(me, name, amount))
				return false;
			Res res = me.Resources[name];
			res.Storage = Math.Min(res.MaxStorage, res.Storage - amount);
			return true;
		}

		bool PayPremium(Player me, long amount, long limit)
		{
			if (amount > limit || me.Premium < amount)
				return false;
			me.Premium -= amount;
			return true;
		}

		void FinishBuilding(Player me, Building b)
		{
			if (b.IsConstructionRunning)
				b.IsNewCreatedNotification = true;
			else
				b.UpgradeLevel++;
			b.IsConstructionRunning = false;
			b.BuildStartStep = -1;
			b.SparklingNew = true;
			b.ResourceStep = Step;
			UpdateResources(me);
			PushTerrain(me, b);
		}

		/// <summary>The burned rod's power goes to Progress (twice with a double charge) and to the tech power; the slot is empty.</summary>
		void FinishFuelRod(Player me, Base home)
		{
			Res progress = me.Resources["Progress"];
			long step = Step, power = home.FuelRods[home.FuelRodActiveSlot] * (home.FuelRodDouble ? 2 : 1);
			progress.Amount = progress.Value(step) + power;
			progress.Step = step;
			me.TechPower += power;
			me.BurnedFuelRods++;
			home.FuelRods[home.FuelRodActiveSlot] = 0;
			home.FuelRodActiveSlot = -1;
			home.FuelRodStartStep = -1;
		}

		void FinishResearch(LevelUpgrade u)
		{
			u.UpgradeLevel++;
			u.ResearchStartStep = -1;
			u.SparklingNew = true;
		}

		/// <summary>Game clock: finishes constructions, research and fuel rod burns whose time is up.</summary>
		public void Tick()
		{
			lock (m_Lock)
			{
				long step = Step;
				foreach (Player me in m_Players.Values)
				{
					Base home = m_Bases[me.MainBase];
					var done = home.Buildings.Values.Where(b => { JobCosts(b, out int seconds); return b.BuildStartStep > 0 && SecondsLeft(b.BuildStartStep, seconds) == 0; }).ToList();
					var researched = me.UpgradeLevels.Values.Where(u => { ResearchCosts(new LevelUpgradeId(u.UpgradeIdAndType), u.UpgradeLevel + 1, out int seconds); return u.ResearchStartStep > 0 && SecondsLeft(u.ResearchStartStep, seconds) == 0; }).ToList();
					done.ForEach(b => FinishBuilding(me, b));
					researched.ForEach(FinishResearch);
					if (done.Count > 0)
						Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, p => p.F("ParallelBuildCountMax", me.ParallelBuildCountMax)), BaseRecord(home, bw => done.ForEach(b => BuildingRecord(bw, b))));
					if (researched.Count > 0)
						Push(me, PlayerRecord(me, p => researched.ForEach(u => UpgradeRecord(p, u))));
					if (home.FuelRodActiveSlot >= 0 && SecondsLeft(home.FuelRodStartStep, MD.Base.FuelRodUseSeconds) == 0)
					{
						FinishFuelRod(me, home);
						Push(me, PlayerResources(me, s_Resources), PlayerRecord(me, FuelRodPlayerFields(me)), BaseRecord(home, bw => FuelRodFields(bw, home)));
					}
					ProgressTick(me, step);
				}
				ProtectionTick();
				RegionTick(step);
			}
		}
		#endregion

		#region Master data rules (GameStaticData on Binary/MasterData.bin, read as the client reads it)
		/// <summary>A file of the client's data (data/Binary/...), found from the program folder up.</summary>
		static BinaryReader DataFile(string name)
		{
			for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			{
				string file = Path.Combine(dir, "data", "Binary", name);
				if (File.Exists(file))
					return new BinaryReader(File.OpenRead(file));
			}
			throw new FileNotFoundException("data/Binary/" + name + " not found above " + AppContext.BaseDirectory);
		}

		/// <summary>The client's master data, through its own loader.</summary>
		static MDMain LoadMasterData()
		{
			using (BinaryReader reader = DataFile("MasterData.bin"))
				return MDLoader.Load(reader);
		}

		/// <summary>Width and height of the world map the client loads (data/Binary/USA150.bin, StaticWorldMap's header).</summary>
		static readonly Lazy<Tuple<int, int>> s_WorldMapSize = new Lazy<Tuple<int, int>>(() =>
		{
			using (BinaryReader reader = DataFile("USA150.bin"))
				return Tuple.Create(reader.ReadInt32(), reader.ReadInt32());
		});

		Res Resource(Player me, EResourceType type)
		{
			return s_ResourceTypes.TryGetValue(type, out string name) ? me.Resources[name] : null;
		}

		/// <summary>
		/// Takes costs as PlayerExtensions.RemoveResources does: what a resource lacks is paid in premium at the
		/// exchange rate of the level (premium costs directly); nothing is taken when that premium is past the
		/// limit the client sent or the premium held.
		/// </summary>
		bool Pay(Player me, MDCollection<EResourceType, MDResourceAmount> costs, int level, long limit)
		{
			long step = Step, premium = 0;
			foreach (MDResourceAmount cost in costs)
			{
				Res res = Resource(me, cost.Id);
				if (cost.Id == EResourceType.Premium)
					premium += (long)Math.Ceiling(cost.Amount);
				else if (res != null && res.Value(step) < cost.Amount)
					premium += MD.Exchange.GetPremiumCostForResource(cost.Id, cost.Amount - res.Value(step), level);
			}
			if (!PayPremium(me, premium, limit))
				return false;
			foreach (MDResourceAmount cost in costs.Where(c => c.Amount > 0))
				if (Resource(me, cost.Id) is Res res)
				{
					res.Amount = Math.Max(0, res.Value(step) - cost.Amount);
					res.Step = step;
				}
			return true;
		}

		/// <summary>Gives costs back, past the storage (PlayerExtensions.AddResources with overflow).</summary>
		void Refund(Player me, MDCollection<EResourceType, MDResourceAmount> costs)
		{
			long step = Step;
			foreach (MDResourceAmount cost in costs)
				if (Resource(me, cost.Id) is Res res)
				{
					res.Amount = res.Value(step) + cost.Amount;
					res.Step = step;
				}
		}

		/// <summary>
		/// Costs and seconds of a building's running job, as BaseExtensions.GetBuildingConstructionCosts reads
		/// them: the complete build at its level while it is built, else the next level's upgrade.
		/// </summary>
		MDCollection<EResourceType, MDResourceAmount> JobCosts(Building b, out int seconds)
		{
			MDBuilding md = MD.Buildings.GetById(b.MDBuildingId);
			if (b.IsConstructionRunning)
				return md.GetCompleteBuildResourceRequirements(b.UpgradeLevel, out seconds);
			MDBuildingLevelData next = md.LevelInformation.GetById(b.UpgradeLevel + 1);
			seconds = next == null ? 0 : next.UpgradeTimeSeconds;
			return next == null ? new MDCollection<EResourceType, MDResourceAmount>() : next.UpgradeResourceRequirements;
		}

		/// <summary>Research costs and seconds of a unit's or tactical weapon's level (BaseExtensions.Get...LevelUpCosts); null when it has none.</summary>
		MDCollection<EResourceType, MDResourceAmount> ResearchCosts(LevelUpgradeId id, int level, out int seconds)
		{
			seconds = 0;
			if (id.UpgradeType == EUpgradeType.UnitLevel && MD.Units.GetByKey((EUnitType)id.MDBId)?.LevelInformation.GetById(level) is MDUnitLevelData unit)
			{
				seconds = unit.ResearchTimeSeconds;
				return unit.ResearchResourceRequirements;
			}
			if (id.UpgradeType == EUpgradeType.TacticalWeapon && MD.TacticalWeapons.GetByKey((ETacticalWeapon)id.MDBId)?.LevelInformation.GetById(level) is MDTacticalWeaponLevelData weapon)
			{
				seconds = weapon.ResearchTimeSeconds;
				return weapon.ResearchResourceRequirements;
			}
			return null;
		}

		/// <summary>The finished research building a unit's research needs (offense or defense research), null for others.</summary>
		Building ResearchBuilding(Base home, LevelUpgradeId id)
		{
			MDUnit unit = id.UpgradeType == EUpgradeType.UnitLevel ? MD.Units.GetByKey((EUnitType)id.MDBId) : null;
			return unit == null ? null : home.Buildings.Values.FirstOrDefault(b => !b.IsConstructionRunning &&
				(unit.Side == ECombatSide.Offense ? MD.Buildings.GetById(b.MDBuildingId).IsOffenseResearch() : MD.Buildings.GetById(b.MDBuildingId).IsDefenseResearch()));
		}

		Building PowerPlant(Base home)
		{
			return home.Buildings.Values.FirstOrDefault(b => !b.IsConstructionRunning && MD.Buildings.GetById(b.MDBuildingId).IsNuclearPowerPlant());
		}

		/// <summary>The plant level's FuelRodSlotsMax (UseFuelRodMenuWindow, BaseExtensions.GetAmountFuelRodSlots).</summary>
		int FuelRodSlots(Building plant)
		{
			MDAspect slots = MD.Buildings.GetById(plant.MDBuildingId).LevelInformation.GetById(plant.UpgradeLevel)?.Aspects.GetByKey(EAspectType.FuelRodSlotsMax);
			return slots == null ? 0 : (int)slots.Value;
		}

		/// <summary>A resource building's production per step and storage at its level (MDBuilding.GetResourceProduction).</summary>
		EResourceType Production(Building b, out double perStep, out double storage)
		{
			MDBuilding md = MD.Buildings.GetById(b.MDBuildingId);
			double perHour = 0, hours = 0;
			EResourceType type = md == null ? EResourceType.None : md.GetResourceProduction(b.UpgradeLevel, out perHour, out hours);
			perStep = perHour * c_StepMs / 3600000.0;
			storage = perHour * hours;
			return type;
		}

		/// <summary>
		/// The player's storage and passive production from the main base's aspects (summed over its finished
		/// buildings as BaseExtensions.ComputeAspects does), and the construction cranes: the HQ's plus the pack held.
		/// </summary>
		void UpdateResources(Player me)
		{
			var calc = new ValueCalculator((EAspectType[])Enum.GetValues(typeof(EAspectType)));
			foreach (Building b in m_Bases[me.MainBase].Buildings.Values.Where(b => !b.IsConstructionRunning))
			{
				MDBuilding md = MD.Buildings.GetById(b.MDBuildingId);
				calc.AddAspect(md.Aspects);
				if (md.LevelInformation.GetById(b.UpgradeLevel) is MDBuildingLevelData level)
					calc.AddAspect(level.Aspects);
			}
			var aspects = new Dictionary<EAspectType, double>();
			calc.ComputeAdd(aspects);
			Func<string, double> aspect = name => aspects.TryGetValue((EAspectType)Enum.Parse(typeof(EAspectType), name), out double v) ? v : 0;
			long step = Step;
			foreach (KeyValuePair<string, Res> pair in me.Resources)
			{
				pair.Value.Amount = pair.Value.Value(step);
				pair.Value.Step = step;
				double missing = pair.Value.MaxStorage - pair.Value.Storage;
				pair.Value.MaxStorage = aspect(pair.Key + "Storage");
				pair.Value.Storage = pair.Value.MaxStorage - missing;
				pair.Value.Delta = aspect(pair.Key + "ProductionPerHour") * c_StepMs / 3600000.0;
			}
			MDItemAdditionalBuilder pack = MD.Commerce.ItemAdditionalBuilder.GetById(me.BuilderUnlock);
			me.ParallelBuildCountMax = (byte)(aspect("ParallelBuildCount") + (pack == null ? 0 : pack.Amount));
		}
		#endregion

		#region State records (GameState.Shadow / GameStateUser.Shadow formats)
		/// <summary>Pushes state records to the sessions of a player.</summary>
		void Push(Player to, params Action<W>[] records)
		{
			var w = new W();
			foreach (Action<W> record in records)
			{
				record(w);
				w.End();
			}
			byte[] data = ByteArg(w.ToArray());
			foreach (Session s in m_Server.Sessions)
				if (s.LoggedIn && s.Player == to)
					s.Event(c_GameStateUpdate, data);
		}

		void PushUser(Player to)
		{
			byte[] data = ByteArg(UserRecord(to));
			foreach (Session s in m_Server.Sessions)
				if (s.LoggedIn && s.Player == to)
					s.Event(c_UserUpdate, data);
		}

		void PushPlayer(Player me, Action<W> fields)
		{
			Push(me, PlayerRecord(me, fields));
		}

		static byte[] ByteArg(byte[] data)
		{
			var w = new W();
			w.Bytes(data);
			return w.ToArray();
		}

		static Action<W> PlayerRecord(Player me, Action<W> fields)
		{
			return w => { w.T("Players"); w.Write(me.Id); fields(w); w.End(); };
		}

		static Action<W> AllianceRecord(Alliance a, Action<W> fields)
		{
			return w => { w.T("Alliances"); w.Write(a.Id); fields(w); w.End(); };
		}

		void PlayerAllianceFields(W w, Player me)
		{
			w.F("AllianceId", me.AllianceId);
			w.F("AllianceName", me.AllianceId == 0 ? "" : m_Alliances[me.AllianceId].Name);
			w.F("AllianceRank", me.AllianceId == 0 ? 0 : 1);
		}

		void AllianceFields(W w, Alliance a)
		{
			w.F("Id", a.Id);
			w.F("Name", a.Name);
			w.F("Rank", 1);
			w.F("Description", a.Description);
			w.F("JoinMinLevel", a.JoinMinLevel);
			foreach (KeyValuePair<long, byte> member in a.Members)
			{
				Player p = m_Players[member.Key];
				w.T("Members"); w.Write(p.Id);
				w.F("PlayerId", p.Id);
				w.F("PlayerLevel", HqLevel(m_Bases[p.MainBase]));
				w.F("Role", member.Value);
				w.F("Rank", 1);
				w.F("JoinStep", p.AllianceJoinStep);
				w.F("Online", m_Server.Sessions.Any(s => s.LoggedIn && s.Player == p));
				w.F("LastSeen", DateTime.UtcNow);
				w.F("PlayerName", p.Name);
				w.End();
			}
			AllianceRelationFields(w, a);
			SuperWeaponFields(w, a);
		}

		static Action<W> BaseRecord(Base home, Action<W> fields)
		{
			return w => { w.T("Bases"); w.Write(home.Id); fields(w); w.End(); };
		}

		static Action<W> PlayerResources(Player me, params string[] names)
		{
			return PlayerRecord(me, w =>
			{
				foreach (string name in names)
					ResourceFields(w, me, name);
			});
		}

		static void ResourceFields(W w, Player me, string name)
		{
			Res res = me.Resources[name];
			w.F(name + "ResourceAmount", res.Amount);
			w.F(name + "ResourceStep", res.Step);
			w.F(name + "ResourceStorage", res.Storage);
			w.F(name + "ResourceDelta", res.Delta);
			if (name == "CommandPoint" || name == "SupportPoint")
				w.F(name + "ResourceMaxStorage", res.MaxStorage);
		}

		void PlayerFields(W w, Player me)
		{
			w.F("AccountId", me.AccountId);
			w.F("PlayerId", me.Id);
			w.F("CreationDate", m_ZeroStepTime.ToBinary());
			w.F("Name", me.Name);
			w.F("Anonymous", true);
			w.F("MainBase", me.MainBase);
			w.F("FTUEProgress", c_FTUEComplete);
			w.F("IsNewCreatedNotification", me.IsNewCreatedNotification);
			w.F("ParallelBuildCountMax", me.ParallelBuildCountMax);
			RegionPlayerFields(w, me);
			FTUEFields(w, me);
			BossCampFields(w, me);
			SupportRewardFields(w, me);
			FuelRodPlayerFields(me)(w);
			UnlockFields(w, me);
			PlayerAllianceFields(w, me);
			foreach (string name in s_Resources)
				ResourceFields(w, me, name);
			foreach (LevelUpgrade u in me.UpgradeLevels.Values)
				UpgradeRecord(w, u);
			w.T("ClientConfig");
			foreach (KeyValuePair<string, string> pair in me.Config)
				ConfigField(w, pair.Key, pair.Value);
			w.End();
			ProgressFields(w, me);
		}

		/// <summary>One ClientConfig field: the locale and unit layout are strings, the visit date a long, the rest bools.</summary>
		static bool ConfigField(W w, string name, string value)
		{
			if (name == "PreferredLocale" || name == "AttackUnitLayout")
				w.F(name, value);
			else if (name == "AchievementLastVisitedDate")
			{
				if (!long.TryParse(value, out long date))
					return false;
				w.F(name, date);
			}
			else if (bool.TryParse(value, out bool flag))
				w.F(name, flag);
			else
				return false;
			return true;
		}

		static void UpgradeRecord(W w, LevelUpgrade u)
		{
			w.T("UpgradeLevels"); w.Write(u.UpgradeIdAndType);
			w.F("Id", u.Id);
			w.F("UpgradeIdAndType", u.UpgradeIdAndType);
			w.F("UpgradeLevel", u.UpgradeLevel);
			w.F("ResearchStartStep", u.ResearchStartStep);
			w.F("SparklingNew", u.SparklingNew);
			w.End();
		}

		void BaseFields(W w, Base home)
		{
			w.F("Id", home.Id);
			w.F("PlayerId", home.PlayerId);
			w.F("PlayerHqLevel", (byte)HqLevel(home));
			w.F("Position", home.Position);
			w.F("Seed", 12345);
			w.F("Health", 1f);
			BaseRuleFields(w, home);
			FuelRodFields(w, home);
			AttackFields(w, home);
			SupportUnitFields(w, home);
			RegionBaseFields(w, home);
			foreach (Building b in home.Buildings.Values)
				BuildingRecord(w, b);
		}

		static void FuelRodFields(W w, Base home)
		{
			for (int i = 0; i < home.FuelRods.Length; i++)
				w.F("FuelRodSlot" + i, home.FuelRods[i]);
			w.F("FuelRodActiveSlot", home.FuelRodActiveSlot);
			w.F("FuelRodUseDoubleCharge", home.FuelRodDouble);
			w.F("FuelRodActiveSlotStartStep", home.FuelRodStartStep);
		}

		static Action<W> FuelRodPlayerFields(Player me)
		{
			return w => { w.F("TechPower", me.TechPower); w.F("BurnedFuelRods", me.BurnedFuelRods); };
		}

		static void UnlockFields(W w, Player me)
		{
			w.F("ResourceBuildingCapacityUnlock", me.CapacityUnlock);
			w.F("ItemAdditionalBuilderUnlock", me.BuilderUnlock);
		}

		void BuildingRecord(W w, Building b)
		{
			Production(b, out double perStep, out double storage);
			w.T("Buildings"); w.Write(b.Coord);
			w.F("Id", b.Id);
			w.F("Coord", b.Coord);
			w.F("UpgradeLevel", b.UpgradeLevel);
			w.F("MDBuildingId", b.MDBuildingId);
			w.F("HitpointRatio", 1.0);
			w.F("BuildStartStep", b.BuildStartStep);
			w.F("ResourceAmount", b.ResourceAmount);
			w.F("ResourceStep", b.ResourceStep);
			w.F("ResourceStorage", storage);
			w.F("ResourceDelta", b.IsConstructionRunning ? 0 : perStep);
			w.F("SparklingNew", b.SparklingNew);
			w.F("IsConstructionRunning", b.IsConstructionRunning);
			w.F("IsNewCreatedNotification", b.IsNewCreatedNotification);
			w.End();
		}

		void ServerInfoFields(W w, Session s)
		{
			w.F("Name", ShardName(SessionShard(s)));
			w.F("Id", SessionShard(s));
			w.F("Mode", (byte)0);
			w.F("StartDate", m_ZeroStepTime);
			w.F("StartStep", 0L);
			w.F("MaintenanceStartDate", DateTime.MinValue);
			w.F("IsPreprodWorld", false);
		}

		void WorldConfigFields(W w)
		{
			w.F("GlobalCheatsEnabled", AllowCheats);
			w.F("MissionResetTime", MissionResetTime.ToBinary());
			w.F("GlobalStarterPackABVariation", c_StarterPackABVariation);
			w.F("PlayerAttackTerritoryCheckRange", 10);
			w.F("PlayerBaseFuelRodUseSeconds", MD.Base.FuelRodUseSeconds);
			w.F("PlayerBaseMoveCoolDownSecondsMax", (long)MD.Base.MoveCoolDownSecondsMax);
			w.F("PlayerBaseMoveCoolDownSecondsMin", (long)MD.Base.MoveCoolDownSecondsMin);
			w.F("PlayerBaseMoveCoolDownMinLevel", (short)MD.Base.MoveCoolDownMinLevel);
			w.F("PlayerBaseMoveCoolDownThresholdDistance", MD.Base.MoveCoolDownThresholdDistance);
			w.F("StoryEventModifier", 1.0);
			w.F("StoryEventPriorityFilter", (byte)0);
		}

		/// <summary>SimulationShared.Shop.ShopCatalog: count, then per item its fields (UTF-8 7-bit strings).</summary>
		/// <summary>SimulationShared.Shop.ShopCatalog: count, then per item its fields (UTF-8 7-bit strings).</summary>
		static byte[] ShopData()
		{
			var w = new W();
			w.Write(s_ShopItems.Length);
			for (int i = 0; i < s_ShopItems.Length; i++)
			{
				ShopOffer offer = s_ShopItems[i];
				w.Write(offer.Id);
				w.Write(i);
				w.Write((byte)1); w.Write(offer.Id);              // display name tag
				w.Write((byte)0); w.Write((byte)0); w.Write((byte)0); // no description tag, icons
				w.Write(offer.NativeShopId);
				w.Write(false);
				w.Write(offer.Grants.Length);
				foreach (Tuple<EGameItemType, string, int> grant in offer.Grants)
				{
					w.Write(grant.Item2); w.Write(grant.Item3); w.Write((byte)grant.Item1);
				}
				w.Write((byte)0); // no replace rule
				w.Write(false);
				w.Write((byte)offer.Group);
			}
			return w.ToArray();
		}

		static byte[] UserRecord(Player me)
		{
			var w = new W();
			w.T("Inventory"); w.F("State", 0); w.F("PremiumCurrency", me.Premium); w.End();
			w.End();
			return w.ToArray();
		}

		/// <summary>
		/// The record of a node path ([nodeTag key]... 0): the node alone for FetchGameState, or as a
		/// world update for a tracker. Null for nodes this world does not have.
		/// </summary>
		byte[] Node(byte[] path, bool asUpdate, Session s)
		{
			byte[] npc = NPCNode(path, asUpdate);
			if (npc != null)
				return npc;
			var r = new R(path, 0);
			uint tag = r.UInt();
			var w = new W();
			if (asUpdate)
				w.Write(tag);
			if (tag == W.Crc("ServerInfo"))
				ServerInfoFields(w, s);
			else if (tag == W.Crc("WorldConfig"))
				WorldConfigFields(w);
			else if (tag == W.Crc("StoryEventHelper"))
			{ }
			else if (tag == W.Crc("ShopCatalogs") && r.Int() == c_ShopCatalogId)
			{
				if (asUpdate)
					w.Write(c_ShopCatalogId);
				byte[] shop = ShopData();
				w.T("ShopData"); w.Write(shop.Length); w.Write(shop);
			}
			else if (tag == W.Crc("Players") && m_Players.TryGetValue(r.Long(), out Player me))
			{
				if (asUpdate)
					w.Write(me.Id);
				PlayerFields(w, me);
			}
			else if (tag == W.Crc("Alliances") && m_Alliances.TryGetValue(r.Long(), out Alliance a))
			{
				if (asUpdate)
					w.Write(a.Id);
				AllianceFields(w, a);
			}
			else if (tag == W.Crc("Bases") && m_Bases.TryGetValue(r.Long(), out Base home))
			{
				if (asUpdate)
					w.Write(home.Id);
				BaseFields(w, home);
			}
			else
				return null;
			w.End();
			if (asUpdate)
				w.End();
			return w.ToArray();
		}

		/// <summary>removeCount, addCount, keys (len path tag includeChilds): pushes each added node, then one bool per key.</summary>
		void BatchTracker(Session s, byte[] data, W reply)
		{
			var r = new R(data, 0);
			int removes = r.Int(), adds = r.Int();
			var flags = new List<bool>();
			var update = new W();
			for (int i = 0; i < removes + adds; i++)
			{
				byte[] path = r.Bytes();
				r.UInt();
				r.Byte();
				byte[] node = i < removes ? null : Node(path, true, s);
				if (node != null)
					update.Write(node);
				flags.Add(i < removes || node != null);
			}
			byte[] records = update.ToArray();
			if (records.Length > 0 && s.LoggedIn)
				s.Event(c_GameStateUpdate, ByteArg(records));
			reply.Write(flags.Count);
			flags.ForEach(reply.Write);
		}
		#endregion

		#region Chat (Messenger)
		bool HandleChat(Session s, Rpc method, R r, W w)
		{
			Player me = s.Player;
			switch (method)
			{
				case Rpc.SendMessage:
				{
					long id = r.Long();
					string content = r.Str();
					if (!m_Channels.TryGetValue(id, out Channel c) || string.IsNullOrEmpty(content) || content.Length > 140)
						return Result(w, c_InvalidArguments);
					AddMessage(c, me.Id, content);
					return Result(w, c_Success);
				}
				case Rpc.GetAllChannelMessages:
				{
					if (!m_Channels.TryGetValue(r.Long(), out Channel c))
						return false;
					w.ArrayHead(c.Messages.Count);
					c.Messages.ForEach(m => MessageData(w, m));
					return true;
				}
				case Rpc.CreateConversationChannel: case Rpc.CreateGroupChannel:
				{
					var c = new Channel { Id = m_NextId++, OwnerId = me.Id, Participants = { me.Id } };
					string text = null;
					if (method == Rpc.CreateConversationChannel)
					{
						c.Type = 1;
						c.Participants.Add(r.Long());
						text = r.Str();
					}
					else
					{
						c.Type = 2;
						c.Participants.AddRange(r.Longs().Where(p => p != me.Id));
						c.Name = r.Str();
					}
					m_Channels[c.Id] = c;
					Broadcast(c.Participants, c_NewChannel, x => ChannelData(x, c));
					if (!string.IsNullOrEmpty(text))
						AddMessage(c, me.Id, text);
					w.Write((byte)1); w.Write(c_Success); w.Write(c.Id);
					return true;
				}
				case Rpc.AddParticipantToGroupChannel:
				{
					if (!m_Channels.TryGetValue(r.Long(), out Channel c) || c.Type != 2)
						return Result(w, c_InvalidArguments);
					var added = r.Longs().Where(p => !c.Participants.Contains(p)).ToList();
					c.Participants.AddRange(added);
					Broadcast(c.Participants, c_NewParticipant, x => { x.Write(c.Id); x.ArrayHead(added.Count); added.ForEach(p => ParticipantData(x, c, p)); });
					return Result(w, c_Success);
				}
				case Rpc.LeaveChannel:
				{
					long id = r.Long();
					if (!m_Channels.TryGetValue(id, out Channel c) || c.Type == 0)
						return Result(w, c_InvalidArguments);
					c.Participants.Remove(me.Id);
					if (c.Participants.Count == 0)
						m_Channels.Remove(id);
					Broadcast(new[] { me.Id }, c_LeftChannel, x => x.Write(id));
					return Result(w, c_Success);
				}
				case Rpc.ChangeChannelName:
				{
					if (!m_Channels.TryGetValue(r.Long(), out Channel c))
						return Result(w, c_InvalidArguments);
					c.Name = r.Str();
					Broadcast(c.Participants, c_ChannelDataChanged, x => ChannelData(x, c));
					return Result(w, c_Success);
				}
				case Rpc.AddPlayerRelation: case Rpc.RemovePlayerRelation:
				{
					byte type = r.Byte();
					long other = r.Long();
					if (method == Rpc.AddPlayerRelation)
						me.Relations[other] = type;
					else
						me.Relations.Remove(other);
					Broadcast(new[] { me.Id }, method == Rpc.AddPlayerRelation ? c_PlayerRelationAdded : c_PlayerRelationRemoved, x => RelationData(x, other, type));
					return Result(w, c_Success);
				}
				default:
					return false;
			}
		}

		void AddMessage(Channel c, long sender, string content, byte type = 0)
		{
			var m = new Message { Id = m_NextId++, ChannelId = c.Id, SenderId = sender, Content = content, Type = type };
			c.Messages.Add(m);
			Broadcast(c.Participants, c_NewMessage, x => MessageData(x, m));
		}

		/// <summary>Sends a chat event to the sessions of the players named.</summary>
		void Broadcast(IEnumerable<long> players, uint eventId, Action<W> payload)
		{
			var w = new W();
			payload(w);
			byte[] data = w.ToArray();
			var to = new HashSet<long>(players);
			foreach (Session s in m_Server.Sessions)
				if (s.LoggedIn && s.Player != null && to.Contains(s.Player.Id))
					s.Event(eventId, data);
		}

		string PlayerName(long id)
		{
			return m_Players.TryGetValue(id, out Player p) ? p.Name : "Player " + id;
		}

		void ChannelData(W w, Channel c)
		{
			Message last = c.Messages.LastOrDefault();
			w.Write((byte)1);
			w.Write(c.Id); w.Str(c.Name); w.Write(c.OwnerId); w.Str(PlayerName(c.OwnerId)); w.Write(c.Type);
			w.ArrayHead(c.Participants.Count);
			c.Participants.ForEach(p => ParticipantData(w, c, p));
			MessageData(w, last);
			MessageData(w, last);
			w.Date(c.Created); w.Write(0); w.Write(true); w.Write(true); w.Write(false); w.Write(false); w.Date(c.Created);
		}

		void MessageData(W w, Message m)
		{
			w.Write((byte)(m == null ? 0 : 1));
			if (m == null)
				return;
			w.Write(m.Id); w.Write(m.ChannelId); w.Str(PlayerName(m.SenderId)); w.Write(m.SenderId); w.Write(m.Type); w.Str(m.Content); w.Date(m.SendTime);
		}

		void ParticipantData(W w, Channel c, long player)
		{
			w.Write((byte)1);
			w.Write(player); w.Write(c.Id); w.Str(PlayerName(player)); w.Date(DateTime.UtcNow);
		}

		void RelationData(W w, long other, byte type)
		{
			w.Write((byte)1);
			w.Write(other); w.Str(PlayerName(other)); w.Write(type);
		}
		#endregion
	}
}
