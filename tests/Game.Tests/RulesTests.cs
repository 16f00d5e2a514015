using System.Collections.Generic;
using System.IO;
using GameStaticData;
using SimulationShared.Combat;
using SimulationShared.Combat.DebugTrace;
using SyraLin.Network;
using Xunit;

namespace Game.Tests
{
	public class RulesTests
	{
		const int Grid = 512;

		// Static data for one defender HQ and one attacking vehicle that shoots structures.
		static void SetUpStaticData()
		{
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
			MDMain.Instance = main;
		}

		// A setup in the binary form the server sends (format 14).
		static CombatSetup MakeSetup(long _hqHitpoints, short _commandPoints)
		{
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write((byte)14); w.Write(7L);
			w.Write(1); w.Write(100L); w.Write(0); w.Write((int)EUnitType.OFFVehVsInf); w.Write(1000L); w.Write(1);
			w.Write(1); w.Write((int)EUnitType.BLDHeadquarters); w.Write(200L); w.Write(_hqHitpoints); w.Write(_hqHitpoints);
			w.Write(1); w.Write(4); w.Write(2); w.Write((byte)0); w.Write(0L); w.Write(0L);
			w.Write(0); w.Write(0); w.Write((short)0);
			w.Write(10 * Grid); w.Write(20 * Grid); w.Write(600L);
			w.Write(1L); w.Write((short)1); w.Write(2L); w.Write(3L); w.Write(3L); w.Write((short)1); w.Write(4L); w.Write(1);
			w.Write((short)0); w.Write((byte)0); w.Write(0); w.Write(0); w.Write(false); w.Write(0L); w.Write(0L);
			w.Write(_commandPoints); w.Write(_commandPoints); w.Write(0u); w.Write((byte)1);
			return CombatSetup.Deserialize(stream.ToArray());
		}

		static CombatSimulation Attack(long _hqHitpoints, int _retreatAfter, Tracer _tracer)
		{
			SetUpStaticData();
			var sim = new CombatSimulation(MakeSetup(_hqHitpoints, 8), _tracer);
			sim.StartCombat();
			Assert.True(sim.AddUserInteraction(new CombatUnitPlayout { PlayerId = 1, SlotId = 0, PositionX = 4 * Grid, PositionY = 10 * Grid }));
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
			CombatSimulation weak = Attack(100, 0, null);
			Assert.True(weak.HasEnded);
			Assert.Equal(CombatSimulation.ECombatResult.HQDestroyed, weak.CombatResult);
			Assert.Equal(0, weak.HqCount);
			Assert.Equal(3, weak.CommandPoints);

			CombatSimulation strong = Attack(400, 0, null);
			Assert.Equal(CombatSimulation.ECombatResult.HQDestroyed, strong.CombatResult);
			Assert.True(strong.CombatStep > weak.CombatStep);

			CombatSimulation retreat = Attack(400, 10, null);
			Assert.Equal(CombatSimulation.ECombatResult.AttackerRetreated, retreat.CombatResult);
			Assert.Equal(10, retreat.CombatStep);
		}

		[Fact]
		public void SameSetupAndInteractionsGiveTheSameTrace()
		{
			var first = new Tracer(new StreamOutputTracer());
			var second = new Tracer(new StreamOutputTracer());
			Attack(400, 0, first);
			Attack(400, 0, second);
			Assert.NotEmpty(first.TraceHandler.GetTrace());
			Assert.Equal(first.TraceHandler.GetTrace(), second.TraceHandler.GetTrace());
		}

		[Fact]
		public void UserDeltaDecodesIntoShadowAndClientObjects()
		{
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			w.Write(0x33DCC895u);               // Inventory
			w.Write(0x6252FDFFu); w.Write(2);   // State
			w.Write(0x94BD2104u); w.Write(250L); // PremiumCurrency
			w.Write(0u); w.Write(0u);
			stream.Position = 0;

			var shadow = new GameStateUser.Shadow.User();
			var changed = new HashSet<ISync>();
			shadow.ParseUpdateData(new BinaryReader(stream), changed);

			GameStateUser.IInventory inventory = ((GameStateUser.IUser)shadow.ClientObject).Inventory;
			Assert.Equal(250L, inventory.PremiumCurrency);
			Assert.Equal(2, inventory.State);
			Assert.Equal(250L, ((GameStateUser.IUser)shadow).Inventory.PremiumCurrency);
			Assert.Single(changed);
			Assert.Equal(stream.Length, stream.Position);
		}
	}
}
