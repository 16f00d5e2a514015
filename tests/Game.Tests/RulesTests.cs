/*
 * Runs the combat simulation and the base rules against master data built in the test, with no
 * data files. Each test first installs its own MDMain.Instance, either through SetUpStaticData or
 * SetUpBase or inline, because the rule code reads that shared instance. Combat tests go from
 * SetUpStaticData to MakeSetup's binary setup and then to Attack, which starts and steps a
 * CombatSimulation. Base tests use DispatchProxy stubs of the game-state interfaces that answer
 * from a dictionary. Private statics such as DataManager.s_OwnPlayer are set by reflection inside
 * try blocks, and the finally blocks set them back to null.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Frontend.DataExtensions;
using Frontend.View.Base;
using GameState;
using GameStaticData;
using SimulationShared.Combat;
using SimulationShared.Combat.DebugTrace;
using SyraLin.Network;
using Xunit;

namespace Game.Tests
{
	// In the static-state collection: these tests set MDMain.Instance and the base rule caches.
	[Collection(StaticStateCollection.Name)]
	public class RulesTests
	{
		/// <summary>
		/// Scale for the integer fields: positions, shapes and ranges below are written as
		/// multiples of it, so an attack range of 3 * Grid is 1536.
		/// </summary>
		const int Grid = 512;

		// Static data for one defender HQ and one attacking vehicle that shoots structures.
		static void SetUpStaticData()
		{
			// A fresh MDMain on every call, so a combat run never sees master data that an earlier
			// test or run left behind.
			var main = new MDMain();
			main.Globals = new MDGlobals();
			main.Combat = new MDCombat { StepsPerSecond = 10, HpResolution = 16, MaxUnitLevel = 41, StandardDurationSeconds = 120,
				PlayoutDurationStageTwo = 5, EvacuationDuration = 10, ItemPointsCommon = 3, ItemPointsEpic = 1, IntAllowedAimDeviation = 2 * Grid };
			main.Base = new MDBase();
			main.Base.Areas.Add(new MDBaseArea { Id = 1, X1 = 0, Y1 = 0, Width = 10 });
			main.TacticalWeapons = new MDCollection<ETacticalWeapon, MDTacticalWeapon>();
			main.Units = new MDCollection<EUnitType, MDUnit>();
			main.Units.Add(new MDUnit { Id = EUnitType.BLDHeadquarters, Side = ECombatSide.Defense, PlacementLayer = EPlacementLayer.Ground, UnitCategory = EUnitCategory.Structure,
				IntShapeWidth = 2 * Grid, IntShapeHeight = 2 * Grid });
			// 41 entries, as many as MaxUnitLevel, all set to 10.
			var damage = new MDUnitCategoryDamage { Id = EUnitCategory.Structure, DamageAmountByLevel = new long[41] };
			for (int i = 0; i < 41; i++)
				damage.DamageAmountByLevel[i] = 10;
			var projectile = new MDUnitProjectile();
			projectile.Damages.Add(damage);
			main.Units.Add(new MDUnit { Id = EUnitType.OFFVehVsInf, Side = ECombatSide.Offense, PlacementLayer = EPlacementLayer.Ground,
				UnitCategory = EUnitCategory.Vehicle, TargetUnitCategory = EUnitCategory.Structure, MovementSpeed = 1,
				IntMovementSpeed = 64, IntMovementAcceleration = 64, IntMovementDeceleration = 64, IntShapeWidth = Grid, IntShapeHeight = Grid,
				CommandPointCost = 5, HitpointsByLevel = new long[41],
				Weapon = new MDUnitWeapon { IntAttackRangeMax = 3 * Grid, IntAimingRangeMax = 5 * Grid, IntAimingTurnRate = 180 * Grid,
					StepsPerShot = 5, Projectile = projectile } });
			// The instance is installed only once it is complete, so nothing reads a half-built
			// set.
			MDMain.Instance = main;
		}

		// A setup in the binary form the server sends (format 14).
		static CombatSetup MakeSetup(long _hqHitpoints, short _commandPoints)
		{
			// BinaryWriter writes fixed widths in little-endian order, so the order and the cast
			// of each Write must match what Deserialize reads; changing one width shifts every
			// field after it.
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write((byte)14); w.Write(7L);
			w.Write(1); w.Write(100L); w.Write(0); w.Write((int)EUnitType.OFFVehVsInf); w.Write(1000L); w.Write(1);
			// _hqHitpoints is written at two positions, and both positions take the same value.
			w.Write(1); w.Write((int)EUnitType.BLDHeadquarters); w.Write(200L); w.Write(_hqHitpoints); w.Write(_hqHitpoints);
			w.Write(1); w.Write(4); w.Write(2); w.Write((byte)0); w.Write(0L); w.Write(0L);
			w.Write(0); w.Write(0); w.Write((short)0);
			w.Write(10 * Grid); w.Write(20 * Grid); w.Write(600L);
			w.Write(1L); w.Write((short)1); w.Write(2L); w.Write(3L); w.Write(3L); w.Write((short)1); w.Write(4L); w.Write(1);
			w.Write((short)0); w.Write((byte)0); w.Write(0); w.Write(0); w.Write(false); w.Write(0L); w.Write(0L);
			// _commandPoints is likewise written twice.
			w.Write(_commandPoints); w.Write(_commandPoints); w.Write(0u); w.Write((byte)1);
			// ToArray copies the whole buffer whatever Position is, so the stream does not need
			// rewinding.
			return CombatSetup.Deserialize(stream.ToArray());
		}

		/// <summary>
		/// The setup gives 8 command points and slot 0 is played out once. A positive _retreatAfter
		/// steps that many times and then retreats. The 1000 steps that follow are what the tests
		/// rely on to reach the end.
		/// </summary>
		static CombatSimulation Attack(long _hqHitpoints, int _retreatAfter, Tracer _tracer)
		{
			// Rebuilt on each run, so repeated runs in one test start from equal master data.
			SetUpStaticData();
			var sim = new CombatSimulation(MakeSetup(_hqHitpoints, 8), _tracer);
			sim.StartCombat();
			Assert.True(sim.AddUserInteraction(new CombatUnitPlayout { PlayerId = 1, SlotId = 0, PositionX = 4 * Grid, PositionY = 10 * Grid }));
			// The same slot a second time must be refused, so only one unit ever fights.
			Assert.False(sim.AddUserInteraction(new CombatUnitPlayout { PlayerId = 1, SlotId = 0, PositionX = 6 * Grid, PositionY = 10 * Grid }));
			if (_retreatAfter > 0)
			{
				sim.Step(_retreatAfter);
				sim.Retreat();
			}
			sim.Step(1000);
			return sim;
		}

		[Fact]
		public void CombatEndsByItsSetupAndRetreatEndsItEarly()
		{
			// No tracer is passed, so the run writes no trace.
			CombatSimulation weak = Attack(100, 0, null);
			Assert.True(weak.HasEnded);
			Assert.Equal(CombatSimulation.ECombatResult.HQDestroyed, weak.CombatResult);
			Assert.Equal(0, weak.HqCount);
			// 8 command points minus the unit's CommandPointCost of 5 leaves 3.
			Assert.Equal(3, weak.CommandPoints);

			CombatSimulation strong = Attack(400, 0, null);
			Assert.Equal(CombatSimulation.ECombatResult.HQDestroyed, strong.CombatResult);
			// Four times the HQ hitpoints must take more steps to destroy.
			Assert.True(strong.CombatStep > weak.CombatStep);

			CombatSimulation retreat = Attack(400, 10, null);
			Assert.Equal(CombatSimulation.ECombatResult.AttackerRetreated, retreat.CombatResult);
			// The retreat at step 10 ends the combat there, even though 1000 more steps are asked
			// for afterwards.
			Assert.Equal(10, retreat.CombatStep);
		}

		[Fact]
		public void SameSetupAndInteractionsGiveTheSameTrace()
		{
			// Each tracer has its own output, so the two runs are compared rather than appended
			// into one trace.
			var first = new Tracer(new StreamOutputTracer());
			var second = new Tracer(new StreamOutputTracer());
			Attack(400, 0, first);
			Attack(400, 0, second);
			// Without this check, two empty traces would pass the equality below.
			Assert.NotEmpty(first.TraceHandler.GetTrace());
			Assert.Equal(first.TraceHandler.GetTrace(), second.TraceHandler.GetTrace());
		}

		[Fact]
		public void UserDeltaDecodesIntoShadowAndClientObjects()
		{
			// The tags are the CRC-32 property tags named in the comments.
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write(0x33DCC895u);               // Inventory
			w.Write(0x6252FDFFu); w.Write(2);   // State
			w.Write(0x94BD2104u); w.Write(250L); // PremiumCurrency
			// The parse has to stop right after these two zero words; the last assert checks that
			// Position equals Length.
			w.Write(0u); w.Write(0u);
			stream.Position = 0;

			var shadow = new GameStateUser.Shadow.User();
			var changed = new HashSet<ISync>();
			shadow.ParseUpdateData(new BinaryReader(stream), changed);

			// The values are read once through ClientObject and once through the shadow cast to
			// IUser, and both must show the parsed data.
			GameStateUser.IInventory inventory = ((GameStateUser.IUser)shadow.ClientObject).Inventory;
			Assert.Equal(250L, inventory.PremiumCurrency);
			Assert.Equal(2, inventory.State);
			Assert.Equal(250L, ((GameStateUser.IUser)shadow).Inventory.PremiumCurrency);
			// The one parse reports exactly one changed sync object.
			Assert.Single(changed);
			Assert.Equal(stream.Length, stream.Position);
		}

		// A game-state object that answers the named properties and defaults for the rest.
		public class StateStub : DispatchProxy
		{
			/// <summary>
			/// Keyed by member name. A property getter such as get_UpgradeLevel is looked up as
			/// "UpgradeLevel", and any other method under its own name.
			/// </summary>
			public Dictionary<string, object> Values = new Dictionary<string, object>();

			protected override object Invoke(MethodInfo _method, object[] _args)
			{
				object value;
				if (Values.TryGetValue(_method.Name.Replace("get_", ""), out value))
					return value;
				// Members not in Values return zero or false for value types and null for
				// reference types and void. A stored value has to box the member's exact type,
				// which is why the tests write (short)1 and 1L.
				return _method.ReturnType.IsValueType && _method.ReturnType != typeof(void) ? System.Activator.CreateInstance(_method.ReturnType) : null;
			}
		}

		static T Stub<T>(Dictionary<string, object> _values)
		{
			// DispatchProxy.Create needs T to be an interface, and the object it returns is a
			// StateStub, so the cast through object reaches Values.
			T stub = DispatchProxy.Create<T, StateStub>();
			((StateStub)(object)stub).Values = _values;
			return stub;
		}

		/// <summary>
		/// Builds the level data with the given Id and the aspects in argument order.
		/// </summary>
		static MDBuildingLevelData Level(int _id, params MDAspect[] _aspects)
		{
			var level = new MDBuildingLevelData { Id = _id };
			foreach (MDAspect aspect in _aspects)
				level.Aspects.Add(aspect);
			return level;
		}

		// A base with its HQ (level 1: 2 orbital slots, 3 production slots) and a grind production
		// building (level 2: 500 storage, 80 per hour, plus 50 per hour for the building itself).
		static IBase SetUpBase()
		{
			// Replaces MDMain.Instance with a set that holds only what the base tests read.
			var main = new MDMain();
			main.Units = new MDCollection<EUnitType, MDUnit>();
			main.TacticalWeapons = new MDCollection<ETacticalWeapon, MDTacticalWeapon>();
			main.FTUE = new MDFTUE();
			main.FTUE.UIUnlocks.Add(new MDUIUnlock { Id = EUIUnlockableComponents.ResearchUnits, Phase = EFTUEProgress.S2_AfterDefeatFirstNPC });
			main.Buildings = new MDCollection<MDBuilding>();
			var hq = new MDBuilding { Id = 1 };
			hq.Aspects.Add(new MDAspect { Id = EAspectType.Headquarters, Value = 1 });
			hq.LevelInformation.Add(Level(1, new MDAspect { Id = EAspectType.Orbital, Value = 2 }, new MDAspect { Id = EAspectType.GrindProductionBuildingSlots, Value = 3 }));
			main.Buildings.Add(hq);
			// Buildings 2 and 3 are user-buildable with a slot aspect, but only buildings 1 and 3
			// are placed in the base below.
			main.Buildings.Add(new MDBuilding { Id = 2, IsUserBuildable = true, SlotAspect = EAspectType.Orbital });
			var grind = new MDBuilding { Id = 3, IsUserBuildable = true, SlotAspect = EAspectType.GrindProductionBuildingSlots };
			grind.Aspects.Add(new MDAspect { Id = EAspectType.GrindProductionPerHourBuilding, Value = 50 });
			grind.LevelInformation.Add(Level(2, new MDAspect { Id = EAspectType.GrindStorage, Value = 500 }, new MDAspect { Id = EAspectType.GrindProductionPerHour, Value = 80 }));
			main.Buildings.Add(grind);
			MDMain.Instance = main;

			// The upgrade levels 1 and 2 match the Level ids above, so each building's level data
			// applies.
			var buildings = new List<IBuilding>
			{
				Stub<IBuilding>(new Dictionary<string, object> { { "MDBuildingId", 1 }, { "UpgradeLevel", (short)1 } }),
				Stub<IBuilding>(new Dictionary<string, object> { { "MDBuildingId", 3 }, { "UpgradeLevel", (short)2 } }),
			};
			return Stub<IBase>(new Dictionary<string, object> { { "AllBuildings", buildings } });
		}

		// The resource tooltip reads storage and production per hour from the base's aspects.
		[Fact]
		public void BaseAspectsGiveStorageAndProductionPerHour()
		{
			IBase ownBase = SetUpBase();
			// Called before GetAspectValue; the values are read from what this call computes.
			ownBase.ComputeAspects();
			Assert.Equal(500, ownBase.GetAspectValue(EAspectType.GrindStorage));
			// 80 per hour from level 2 plus 50 per hour from the building itself gives 130.
			Assert.Equal(130, ownBase.GetAspectValue(EAspectType.GrindProductionPerHour) + ownBase.GetAspectValue(EAspectType.GrindProductionPerHourBuilding));
			Assert.Equal(2, ownBase.GetAspectValue(EAspectType.Orbital));
		}

		// The unbuilt-buildings badge leaves orbital slots out until research is unlocked.
		[Fact]
		public void OrbitalSlotsCountOnlyFromTheResearchStep()
		{
			IBase ownBase = SetUpBase();
			ownBase.ComputeAspects();
			// Called in this order before the totals are read: statics first, then the switch to
			// game, then the update from the computed base.
			RequirementMapper.InitStatics();
			RequirementMapper.OnSwitchToGame();
			RequirementMapper.Update(ownBase);
			// 5 is the 2 orbital slots plus the 3 production slots. At the S1 phase only the 3
			// count, and from S2, the phase of the ResearchUnits unlock, all 5 count.
			Assert.Equal(5, RequirementMapper.GetTotalAmountMax());
			Assert.Equal(3, RequirementMapper.GetTotalAmountMax(EFTUEProgress.S1_AfterIntroduceCP));
			Assert.Equal(5, RequirementMapper.GetTotalAmountMax(EFTUEProgress.S2_AfterDefeatFirstNPC));
		}

		// A tactical weapon not researched yet offers the offense research building's level (as a unit
		// does), so its first research is open with the building at level 1.
		[Fact]
		public void FirstTacticalWeaponResearchIsOpenAtTheResearchBuildingsLevel()
		{
			// Called for its master data only; the returned base is dropped and lab building 4 is
			// added to the same instance.
			SetUpBase();
			var lab = new MDBuilding { Id = 4 };
			lab.Aspects.Add(new MDAspect { Id = EAspectType.OffenseResearch, Value = 1 });
			MDMain.Instance.Buildings.Add(lab);
			var weapon = new MDTacticalWeapon { Id = ETacticalWeapon.TWDamageSmall };
			weapon.BuildingRequirements.Add(new MDBuildingRequirement { Id = EAspectType.Headquarters, Level = 1 });
			weapon.LevelInformation.Add(new MDTacticalWeaponLevelData { Id = 1 });
			weapon.LevelInformation.Add(new MDTacticalWeaponLevelData { Id = 2 });
			MDMain.Instance.TacticalWeapons.Add(weapon);
			var buildings = new List<IBuilding> { Stub<IBuilding>(new Dictionary<string, object> { { "MDBuildingId", 4 }, { "UpgradeLevel", (short)1 } }) };
			// PlayerHqLevel of (byte)1 meets the weapon's Headquarters requirement of level 1.
			IBase ownBase = Stub<IBase>(new Dictionary<string, object> { { "AllBuildings", buildings }, { "PlayerHqLevel", (byte)1 } });
			// The field is private and static, so it is set by reflection; the finally block
			// clears it so later tests do not see this player.
			FieldInfo ownPlayer = typeof(Frontend.Data.DataManager).GetField("s_OwnPlayer", BindingFlags.NonPublic | BindingFlags.Static);
			ownPlayer.SetValue(null, new GameState.Shadow.Player().ClientObject);
			try
			{
				short level, unlockLevel;
				// Only the returned status and level are checked; unlockLevel is not.
				Assert.Equal(EUnitLevelUpStatus.Ok, ownBase.GetTacticalWeaponNextResearchableLevel((int)ETacticalWeapon.TWDamageSmall, out level, out unlockLevel));
				Assert.Equal(1, level);
			}
			finally
			{
				ownPlayer.SetValue(null, null);
			}
		}

		// A guide whose achievement has left the player's list (a reload of the list) takes a change
		// of that achievement while it is the running guide, and stays where it was.
		[Fact]
		public void GuideTakesAChangeOfItsAchievementGoneFromTheList()
		{
			FieldInfo ownPlayer = typeof(Frontend.Data.DataManager).GetField("s_OwnPlayer", BindingFlags.NonPublic | BindingFlags.Static);
			// An instance field, so it is set on AchievementController.Instance.
			FieldInfo running = typeof(Frontend.Achievements.AchievementController).GetField("m_CurrentAchievement", BindingFlags.NonPublic | BindingFlags.Instance);
			GameState.Player player = new GameState.Shadow.Player().ClientObject;
			ownPlayer.SetValue(null, player);
			try
			{
				PlayerAchievement achievement = new GameState.Shadow.PlayerAchievement().ClientObject;
				typeof(PlayerAchievement).GetMethod("SetAchievementId", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(achievement, new object[] { (int)EAchievement.TutCounterAttacks1 });
				var list = (AchievementsList)((IPlayer)player).AchievementsList;
				// Inserted at 1, and later removed at 1 after the guide is made the running one,
				// so the achievement is out of the list when it changes.
				typeof(AchievementsList).GetMethod("InsertAchievements", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { 1, achievement });
				var guide = new Frontend.Achievements.GuidedAchievement(new MDGuidedAchievement { Id = EAchievement.TutCounterAttacks1 }, achievement);
				running.SetValue(Frontend.Achievements.AchievementController.Instance, guide);
				typeof(AchievementsList).GetMethod("RemoveAchievements", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { 1 });

				((ISync)achievement).FireChange(ChangeReason.ServerUpdate);

				// The guide never had a step, so staying where it was means CurrentStep is still
				// null.
				Assert.Null(guide.CurrentStep);
			}
			finally
			{
				// The running guide is cleared before the player, so nothing is left behind in
				// either static.
				running.SetValue(Frontend.Achievements.AchievementController.Instance, null);
				ownPlayer.SetValue(null, null);
			}
		}

		// A guide step that waits for the free finishes goes on when the only running upgrade is
		// not free (two hours left): no finish is started and the step is told at once.
		[Fact]
		public void NoFreeBuildToFinishGoesOnAtOnce()
		{
			// Holds only buildings and the time exchange, the two collections this test reads.
			MDMain.Instance = new MDMain { Buildings = new MDCollection<MDBuilding>(), Exchange = new MDExchange() };
			var depot = new MDBuilding { Id = 3 };
			// 7200 seconds is two hours.
			depot.LevelInformation.Add(new MDBuildingLevelData { Id = 2, UpgradeTimeSeconds = 7200 });
			MDMain.Instance.Buildings.Add(depot);
			MDMain.Instance.Exchange.TimeExchanges.Add(new MDTimeExchange { Id = 0, PremiumCostConstruction = 10 });
			var buildings = new List<IBuilding> { Stub<IBuilding>(new Dictionary<string, object> { { "MDBuildingId", 3 }, { "UpgradeLevel", (short)1 }, { "BuildStartStep", 1L } }) };
			bool finished = false;
			// The check comes right after this call, so it passes only if the callback runs before
			// the call returns.
			Stub<IBase>(new Dictionary<string, object> { { "AllBuildings", buildings } }).FinishAllFreeSpeedupConstrutions(() => finished = true);
			Assert.True(finished);
		}

		// A base area wider than every ground of the master data finds no ground, and the search
		// ends.
		[Fact]
		public async System.Threading.Tasks.Task AreaWiderThanEveryGroundFindsNone()
		{
			// One 20 by 20 ground, while the search asks for width 24.
			MDMain.Instance = new MDMain { Base = new MDBase { Ground = new[] { new MDBaseGround { BaseWidth = 20, BaseHeight = 20 } } } };
			// Run on a worker task with a 10-second WhenAny, so a search that never ends fails the
			// test instead of hanging it; the task itself keeps running.
			var search = System.Threading.Tasks.Task.Run(() => MDMain.Instance.Base.GetBaseGround(24, 20));
			Assert.Same(search, await System.Threading.Tasks.Task.WhenAny(search, System.Threading.Tasks.Task.Delay(10000)));
			Assert.Null(await search);
		}

		// The building information window shows a storage building's capacity: its level's and its
		// own storage aspects added up, the same each time it is asked.
		[Fact]
		public void StorageOfLevelAndBuildingAddsUpTheSameEachTime()
		{
			// Built directly and never installed in MDMain.
			var depot = new MDBuilding { Id = 4 };
			depot.Aspects.Add(new MDAspect { Id = EAspectType.GrindStorage, Value = 500 });
			depot.LevelInformation.Add(Level(1, new MDAspect { Id = EAspectType.GrindStorage, Value = 1000 }));
			List<double> amounts;
			// The first call's result is dropped. The asserted second call must still give 500 +
			// 1000 = 1500, not an amount that grew from being asked twice.
			depot.GetResourceGlobalStorage(1, out amounts);
			Assert.Equal(new[] { EResourceType.GrindResource }, depot.GetResourceGlobalStorage(1, out amounts));
			Assert.Equal(new[] { 1500d }, amounts);
		}

		// The region's move menu shows a base move's speedup cost: the tech level's rate for each
		// field, where the master data holds no cost reductions.
		[Fact]
		public void BaseMoveCostsTheRateForEachField()
		{
			// An empty reductions array rather than null, so the cost is the rate with no
			// reduction applied.
			MDMain.Instance = new MDMain { Base = new MDBase { MoveCostReductions = new MDBaseMoveCostReduction[0] } };
			Assert.Equal(5d, SimulationShared.SimCalculation.CalculateBaseMoveCost(1, 5));
		}
	}
}
