/*
 * Models one combat unit in a step-based, fixed-point combat simulation. The unit holds hitpoints,
 * position, aim, state, loot and steamroll contacts. Each step the simulation calls DoStep, which
 * dispatches on State. Spawning, waiting-for-evacuation and disabled units count down
 * RemainingStateDuration. Active units run aiming (SelectTarget, then TurnToTarget or the bomber
 * cell search), DoAttack and DoMove2, which query the scene manager for nearby units.
 * DoSteamrolling and DoDamage apply contact and hit damage, pay out loot through events and ask
 * the scene manager to remove the unit at zero hitpoints. Every constructor must end with
 * InitValues, which builds the center offsets, collision rectangle, target category sets and
 * damage percent that all later steps read.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using SimulationShared.Combat.Math;
using System.Collections;

namespace SimulationShared.Combat
{
	public class CombatEntity {
		public delegate void EntityChangeHandler(CombatEntity _entity);
		public delegate void EntityLootDispensationHandler(CombatEntity _entity, GameStaticData.EResourceType _resourceType, long _amount);
		/// <summary>
		/// Each event is raised through a private On... helper that null-checks it, so having no
		/// subscribers is fine. Most property setters below raise their event only when the stored
		/// value actually differs.
		/// </summary>
		public event EntityChangeHandler PositionChanged;
		public event EntityChangeHandler AimingAngleChanged;
		public event EntityChangeHandler HitpointsChanged;
		public event EntityChangeHandler SpeedChanged;
		public event EntityChangeHandler StateChanged;
		public event EntityChangeHandler SteamrollingChanged;
		public event EntityChangeHandler DoingSteamrollerDamageChanged;
		public event EntityChangeHandler Firing;
		public event EntityChangeHandler IsFiringChanged;
		/// <summary>
		/// LootDispended fires from DoDamage each time accumulated damage crosses a payout
		/// threshold, and from Destroy for whatever loot is left. DestructionRewardDispended fires
		/// only from Destroy.
		/// </summary>
		public event EntityLootDispensationHandler LootDispended;
		public event EntityLootDispensationHandler DestructionRewardDispended;

		private Rectangle m_CollRectangle;
		/// <summary>
		/// Starts as Spawning, so a constructor that passes Spawning as the start state raises no
		/// StateChanged. Only a different start state goes through the change path.
		/// </summary>
		private EUnitState m_eState = EUnitState.Spawning;
		private CombatEntity m_CurrentTarget = null;
		private bool m_bIsSteamrolling = false;
		private bool m_bIsDoingSteamrollerDamage = false;
		private bool m_bIsFiring;
		/// <summary>
		/// Step counter shared by Spawning, WaitingForEvac and TemporaryDisabled; DoStep lowers it
		/// by one per step in those states.
		/// </summary>
		private long m_iRemainingStateDuration;
		private long m_Speed;
		private long m_UnitId;
		/// <summary>
		/// Holds an entry only for resource types that had positive loot at construction. Only the
		/// defender constructor fills it, so the other constructors leave it empty and no loot is
		/// ever paid out for those units.
		/// </summary>
		private Dictionary<GameStaticData.EResourceType, LootData> m_dLootInfo = new Dictionary<GameStaticData.EResourceType, LootData>();
		/// <summary>
		/// Keyed by the SceneId of each enemy this unit is applying steamroller damage to.
		/// DoSteamrolling adds an entry on first contact, and UpdateSteamrollers removes it after a
		/// step without contact.
		/// </summary>
		private Dictionary<long, SteamrollerData> m_dSteamrollers = new Dictionary<long, SteamrollerData>();
		/// <summary>
		/// Replaced on every DoMove2 with the units on the same placement layer whose rectangles
		/// overlap this unit's collision rectangle.
		/// </summary>
		private HashSet<CombatEntity> m_OverlappedUnits = new HashSet<CombatEntity>();

		/// <summary>
		/// The scene manager re-indexes the entity only while it is Active. In any other state a
		/// position change just notifies subscribers.
		/// </summary>
		private void OnPositionChanged() {
			if(Simulation.SceneManager != null && State == EUnitState.Active) {
				Simulation.SceneManager.MoveEntity(this);
			}
			if(PositionChanged != null) {
				PositionChanged(this);
			}
		}
		internal void OnAimingAngleChanged() {
			if(AimingAngleChanged != null) {
				AimingAngleChanged(this);
			}
		}
		private void OnHitpointsChanged() {
			if(HitpointsChanged != null) {
				HitpointsChanged(this);
			}
		}
		private void OnSpeedChanged() {
			if(SpeedChanged != null) {
				SpeedChanged(this);
			}
		}
		private void OnStateChanged() {
			if(StateChanged != null) {
				StateChanged(this);
			}
		}
		private void OnSteamrollingChanged() {
			if(SteamrollingChanged != null) {
				SteamrollingChanged(this);
			}
		}
		private void OnIsDoingSteamrollerDamageChanged() {
			if(DoingSteamrollerDamageChanged != null) {
				DoingSteamrollerDamageChanged(this);
			}
		}
		private void OnTargetChanged() {
			if(TargetChanged != null) {
				TargetChanged(this);
			}
		}
		private void OnFiring() {
			if(Firing != null) {
				Firing(this);
			}
		}
		private void OnOverlappedUnitsChanged() {
			if(OverlappedUnitsChanged != null) {
				OverlappedUnitsChanged(this);
			}
		}
		private void OnLootDispended(GameStaticData.EResourceType _resourceType, long _amount) {
			if(LootDispended != null) {
				LootDispended(this, _resourceType, _amount);
			}
		}
		private void OnDestructionRewardDispended(GameStaticData.EResourceType _resourceType, long _amount) {
			// A tactical-weapon resource reward is dropped when the setup lists no tactical
			// weapons. Every other resource type goes straight to the event.
			if(_resourceType == GameStaticData.EResourceType.TWResource) {
				if(Simulation.SceneManager.Setup.TacticalWeapons == null || Simulation.SceneManager.Setup.TacticalWeapons.Count == 0) {
					return;
				}
			}
			if(DestructionRewardDispended != null) {
				DestructionRewardDispended(this, _resourceType, _amount);
			}
		}
		private void OnRemainingStateDurationChanged() {
		}
		private void OnIsFiringChanged() {
			if(IsFiringChanged != null) {
				IsFiringChanged(this);
			}
		}

		/// <summary>
		/// Hashes by SceneId, so the HashSets of entities used here and returned by scene queries
		/// bucket units by the id the scene assigned.
		/// </summary>
		public override int GetHashCode() {
			return (int)SceneId;
		}


		public GameStaticData.MDUnit MDUnit { get; set; }

		private long UnitId { set { m_UnitId = value; } }
		
		public long HitpointsMax { get; private set; }
		public long HitpointsStart { get; private set; }
		public int Level { get; private set; }
		
		public CombatSimulation Simulation { get; private set; }
		public uint SceneId { get; internal set; }
		public FixedPointVector2 UpVector { get; private set; }
		public long DefaultAimingAngle { get; private set;}

		private HashSet<GameStaticData.EUnitCategory> ValidTargetCategories { get; set; }
		private HashSet<GameStaticData.EUnitCategory> PreferredTargetCategories { get; set; }

		public int ProjectileDamagePercent { get; private set; }

		private GameStaticData.MDStoryUnitModifier StoryModifier { get; set; }
		
		
		public long HitpointsCurrent { get; private set; }
		/// <summary>
		/// Expressed in hundredths of a percent, with integer truncation. For example, 750 of 1000
		/// gives 7500, and 1 of 3 gives 3333.
		/// </summary>
		public long HitpointsCurrentPercent { get { return HitpointsCurrent * 10000L / HitpointsMax; } }
		public FixedPointVector2 Position { get; private set; }
		/// <summary>
		/// Where DoMove2 expects the unit to be one step ahead. The projected aiming in
		/// TurnToTarget and TurnToTargetProjected measures from it.
		/// </summary>
		public FixedPointVector2 ProjectedPosition { get; private set; }
		public long AimingAngle { get; private set; }
		public long ProjectedAimingAngle { get; private set; }
		/// <summary>
		/// Unit vector of travel set by InitValues for movable units: (0,-1) for offense, (±1,0)
		/// for defense. It stays zero for units that cannot move.
		/// </summary>
		public FixedPointVector2 MoveDirection { get; private set; }
		public long Speed {
			get { return m_Speed; }
			private set {
				if(m_Speed != value) {
					m_Speed = value;
					OnSpeedChanged();
				}
			}
		}
		/// <summary>
		/// Index 0 of CenterOffsets is always the midpoint of the whole shape. The array only
		/// exists after InitValues has run.
		/// </summary>
		public FixedPointVector2 Center { get { return (Position + CenterOffsets[0]); } }
		/// <summary>
		/// For units spanning several grid cells, this yields the overall center followed by each
		/// cell's center. The distance helpers take the minimum over all of them, so a large unit
		/// is measured from its nearest part.
		/// </summary>
		public IEnumerable<FixedPointVector2> Centers {
			get {
				foreach(FixedPointVector2 centerOffset in CenterOffsets) {
					yield return Position + centerOffset;
				}
			}
		}
		
		public EUnitState State {
			get { return m_eState; }
			private set {
				if(m_eState != value) {
					m_eState = value;
					// A unit built without a simulation changes state silently.
					if(this.Simulation != null) {
						OnStateChanged();
					}
				}
			}
		}
		
		public CombatEntity CurrentTarget {
			get { return m_CurrentTarget; }
			private set {
				if(m_CurrentTarget != value) {
					m_CurrentTarget = value;
					// Any target change, including clearing it to null, restarts the attack
					// wind-up countdown used by DoAttack.
					RemainingAttackDelay = (MDUnit.Visuals.AttackEffectDelaySteps);
					OnTargetChanged();
				}
			}
		}
		public bool IsSteamrolling {
			get { return m_bIsSteamrolling; }
			private set {
				if(m_bIsSteamrolling != value) {
					m_bIsSteamrolling = value;
					OnSteamrollingChanged();
				}
			}
		}
		public bool IsDoingSteamrollerDamage {
			get { return m_bIsDoingSteamrollerDamage; }
			private set {
				if(m_bIsDoingSteamrollerDamage != value) {
					m_bIsDoingSteamrollerDamage = value;
					OnIsDoingSteamrollerDamageChanged();
				}
			}
		}
		/// <summary>
		/// Returns 0 when the unit had no grind loot at construction, the same as when it has been
		/// fully paid out.
		/// </summary>
		public long AvailableLootGrind {
			get {
				LootData lootData = null;
				m_dLootInfo.TryGetValue(GameStaticData.EResourceType.GrindResource, out lootData);
				if(lootData != null) {
					return lootData.Available;
				}
				return 0;
			}
		}
		public long AvailableLootSpeedup {
			get {
				LootData lootData = null;
				m_dLootInfo.TryGetValue(GameStaticData.EResourceType.SpeedupResource, out lootData);
				if(lootData != null) {
					return lootData.Available;
				}
				return 0;
			}
		}


		public bool IsFiring {
			get {
				return m_bIsFiring;
			}
			private set {
				if(m_bIsFiring != value) {
					m_bIsFiring = value;
					OnIsFiringChanged();
				}
			}
		}
		
		/// <summary>
		/// These edges go through the CollRectangle getter, so they reflect the current Position.
		/// </summary>
		public int Left { get { return CollRectangle.Left; } }
		public int Right { get { return CollRectangle.Right; } }
		public int Top { get { return CollRectangle.Top; } }
		public int Bottom { get { return CollRectangle.Bottom; } }

		public enum EUnitState : byte {
			Spawning,
			Active,
			InConstruction,
			TemporaryDisabled,
			Destroyed,
			WaitingForEvac,
			Evacuating
		}
		public long RemainingStateDuration {
			get { return m_iRemainingStateDuration; }
			private set {
				if(m_iRemainingStateDuration != value) {
					m_iRemainingStateDuration = value;
					OnRemainingStateDurationChanged();
				}
			}
		}
		/// <summary>
		/// Raises OverlappedUnitsChanged on every assignment, even when the new set holds the same
		/// units.
		/// </summary>
		private HashSet<CombatEntity> OverlappedUnits {
			set {
				m_OverlappedUnits = value;
				OnOverlappedUnitsChanged();
			}
		}

		private event EntityChangeHandler TargetChanged;
		private event EntityChangeHandler OverlappedUnitsChanged;

		internal List<int> SceneBagIds { get; private set; }
		internal bool IsRegisteredWithScene { get; set; }

		
		public Rectangle CollRectangle {
			get {
				// The object casts compare references. Whenever Position holds a different
				// instance than the rectangle, the rectangle takes the current Position before it
				// is returned, so collision checks always use where the unit is now.
				if(m_CollRectangle != null && ((object)m_CollRectangle.Position != (object)Position)) {
					m_CollRectangle.Position = Position;
				}
				return m_CollRectangle;
			}
			private set { m_CollRectangle = value; }
		}
		public bool CanBeAttacked {
			// Only Destroyed and Evacuating units are immune. Units under construction, disabled,
			// spawning or waiting for evacuation can still be targeted.
			get { return (State != EUnitState.Destroyed && State != EUnitState.Evacuating); }
		}
		
		
		/// <summary>
		/// Spawned by giving values from a CombatDefender object
		/// </summary>
		/// <param name="_simulation"></param>
		/// <param name="_defender"></param>
		/// <param name="_storyModifier"></param>
		internal CombatEntity(CombatSimulation _simulation, CombatDefender _defender, GameStaticData.MDStoryUnitModifier _storyModifier) {
			Simulation = _simulation;
			MDUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)_defender.MDUnitId);
			UnitId = _defender.UnitId;
			HitpointsMax = _defender.HitpointsMax;
			HitpointsStart = HitpointsCurrent = _defender.HitpointsCurrent;
			// Defender coordinates are grid cells scaled by GridResolution into fixed point, so
			// cell (3,5) becomes (3·res, 5·res). StartPosition is built as a separate vector from
			// the same values.
			Position = new FixedPointVector2(_defender.PositionX * GameStaticData.MDMain.Instance.Combat.GridResolution, _defender.PositionY * GameStaticData.MDMain.Instance.Combat.GridResolution);
			StartPosition = new FixedPointVector2(_defender.PositionX * GameStaticData.MDMain.Instance.Combat.GridResolution, _defender.PositionY * GameStaticData.MDMain.Instance.Combat.GridResolution);
			ProjectedPosition = Position;
			
			Level = _defender.Level;

			// Loot entries exist only for positive amounts, which keeps the division by Available
			// in InitValues away from zero.
			if(_defender.AvailableGrindLoot > 0) {
				m_dLootInfo[GameStaticData.EResourceType.GrindResource] = new LootData() { Type = GameStaticData.EResourceType.GrindResource, Available = _defender.AvailableGrindLoot };
			}
			if(_defender.AvailableSpeedupLoot > 0) {
				m_dLootInfo[GameStaticData.EResourceType.SpeedupResource] = new LootData() { Type = GameStaticData.EResourceType.SpeedupResource, Available = _defender.AvailableSpeedupLoot };
			}

			// Only a Complete building starts Active. An InConstruction building has current and
			// maximum hitpoints halved after HitpointsStart was taken, so 1000/1000 becomes
			// 500/500 while HitpointsStart stays 1000; InitValues then derives the loot ratios
			// from the full 1000.
			if(_defender.State == CombatDefender.EBuildingState.Complete) {
				State = EUnitState.Active;
			} else {
				State = EUnitState.InConstruction;
				if(_defender.State == CombatDefender.EBuildingState.InConstruction) {
					HitpointsCurrent /= 2;
					HitpointsMax /= 2;
				}
			}
			SceneBagIds = new List<int>();
			StoryModifier = _storyModifier;
			// InitValues must run last because it reads the loot entries, HitpointsStart,
			// Position, StoryModifier and Simulation set above.
			InitValues();
		}

		/// <summary>
		/// Spawned at initialization or via TW
		/// </summary>
		/// <param name="_simulation"></param>
		/// <param name="_slot"></param>
		/// <param name="_iPositionX"></param>
		/// <param name="_iPositionY"></param>
		/// <param name="_eStartState"></param>
		/// <param name="_storyModifier"></param>
		/// <param name="_iRemainingStageDuration"></param>
		internal CombatEntity(CombatSimulation _simulation, CombatUnitSlot _slot, int _iPositionX, int _iPositionY, EUnitState _eStartState, GameStaticData.MDStoryUnitModifier _storyModifier, int _iRemainingStageDuration = 0) {
			Simulation = _simulation;
			MDUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)_slot.MDUnitId);
			UnitId = _slot.IdDb;
			HitpointsStart = HitpointsCurrent = HitpointsMax = _slot.HitpointsMax;
			// Unlike the defender constructor, these coordinates are used as given, without
			// scaling by GridResolution.
			Position = new FixedPointVector2(_iPositionX, _iPositionY);
			StartPosition = new FixedPointVector2(_iPositionX, _iPositionY);
			ProjectedPosition = Position;
			Level = _slot.Level;

			State = _eStartState;
			// Only a Spawning start gets the playout countdown. Other start states keep a
			// remaining duration of 0.
			if(_eStartState == EUnitState.Spawning) {
				RemainingStateDuration = GameStaticData.MDMain.Instance.Combat.PlayoutDurationStageTwo;
			}

			SceneBagIds = new List<int>();
			StoryModifier = _storyModifier;
			InitValues();
		}

		/// <summary>
		/// Spawns a unit at the given position.
		/// </summary>
		/// <param name="_simulation"></param>
		/// <param name="_mdUnit"></param>
		/// <param name="_position"></param>
		/// <param name="_eStartState"></param>
		/// <param name="_storyModifier"></param>
		public CombatEntity(CombatSimulation _simulation, GameStaticData.MDUnit _mdUnit, FixedPointVector2 _position, EUnitState _eStartState, GameStaticData.MDStoryUnitModifier _storyModifier) {
			Simulation = _simulation;
			MDUnit = _mdUnit;
			Position = _position;
			StartPosition = new FixedPointVector2(_position);
			ProjectedPosition = _position;

			SceneBagIds = new List<int>();
			StoryModifier = _storyModifier;
			
			if(_simulation != null) {
				// Adding 0.5 before the cast rounds non-negative values to the nearest integer;
				// for example, 1234.6 becomes 1235. Without a simulation, hitpoints and level stay
				// 0.
				HitpointsCurrent = (long)(GameStaticData.MDMain.Instance.Combat.HpResolution * _mdUnit.GetHitpoints(_simulation.Setup.OffenseHQLevel) + 0.5);
				HitpointsMax = HitpointsCurrent;
				HitpointsStart = HitpointsCurrent;
				Level = _simulation.Setup.OffenseHQLevel;
			}

			State = _eStartState;
			if(_eStartState == EUnitState.Spawning) {
				RemainingStateDuration = GameStaticData.MDMain.Instance.Combat.PlayoutDurationStageTwo;
			}
			InitValues();
		}

		/// <summary>
		/// Puts the unit back into the spawn playout with a fresh countdown. DoPlayout makes it
		/// Active once the countdown runs out.
		/// </summary>
		internal void EnterPlayAfterAnimation() {
			State = EUnitState.Spawning;
			RemainingStateDuration = GameStaticData.MDMain.Instance.Combat.PlayoutDurationStageTwo;
		}

		internal void DoStep() {
			// Units built without a simulation never act.
			if(this.Simulation == null) {
				return;
			}
			switch(State) {
				case EUnitState.Active: {
						// Unarmed and neutral units skip aiming and attacking but may still move.
						if(MDUnit.Weapon != null && MDUnit.Side != GameStaticData.ECombatSide.Neutral) {
							DoAim();
							DoAttack();
						}
							if(MDUnit.CanMove) {
							DoMove2();
						}
						break;
					}
				case EUnitState.Spawning: {
						DoPlayout();
						break;
					}
				case EUnitState.WaitingForEvac: {
					RemainingStateDuration -= 1;
					// Once the evacuation wait runs out, the unit switches to Evacuating before
					// the scene manager is told, so from then on it cannot be attacked.
					if(RemainingStateDuration <= 0) {
						State = EUnitState.Evacuating;
						Simulation.SceneManager.Evacuate(this);
					}
					break;
				}
				case EUnitState.TemporaryDisabled: {
						RemainingStateDuration -= 1;
						// Returns to the state Disable recorded. Resetting TargetChangeStep
						// restarts the structure damage ramp in DoAttack. A unit disabled while
						// Spawning or WaitingForEvac returns with a remaining duration of 0 or
						// less, so it leaves that state on its next countdown step.
						if(RemainingStateDuration <= 0) {
							State = PreviousState;
							TargetChangeStep = Simulation.CombatStep;
						}
						break;
					}
				// InConstruction, Destroyed and Evacuating units do nothing.
				default: {
						return;
					}
			}
		}

		private void DoAim() {
			switch(MDUnit.Weapon.AimingMode) {
				case GameStaticData.EAimingMode.TurnToTarget: {
						SelectTarget();
						TurnToTarget();
						break;
					}
				case GameStaticData.EAimingMode.SpecialBomber: {
						BomberCalcTargetPosition();
						break;
					}
				default: {
						break;
					}
			}
		}
		
		private void BomberCalcTargetPosition() {
			// Aims one full aiming range straight ahead (up the Y axis) from the center; for
			// example, Center.Y 1000 with range 300 gives 700. If that point is at or beyond the
			// top of the base area, the cell is cleared and DoAttack will not fire.
			int iTargetRectTopY = (int)(Center.Y - MDUnit.Weapon.IntAimingRangeMax); //here we're in fixed point arithmetic
			
			//pierce the front line
			if(iTargetRectTopY <= Simulation.SceneManager.Setup.GetBaseArea().Top) {
				CurrentTargetGrid = null;
				return;
			}
			
			// Rounds the Y down to a multiple of GridResolution, so the target is the grid cell
			// containing that point; with a resolution of 64, 700 becomes 640.
			int iAdjustedRectTopY = (int)iTargetRectTopY / GameStaticData.MDMain.Instance.Combat.GridResolution * GameStaticData.MDMain.Instance.Combat.GridResolution; //here we actually use grid coordinates
			Rectangle tgtRect = new Rectangle(Position.X, iAdjustedRectTopY, GameStaticData.MDMain.Instance.Combat.GridResolution, GameStaticData.MDMain.Instance.Combat.GridResolution);
			var possibleTargets = Simulation.SceneManager.GetUnitsInRect(tgtRect, s_UnitFilterOffense, GameStaticData.EPlacementLayer.HighAir, ValidTargetCategories);
			
			// Moving to a new cell counts as a target change for the structure damage ramp.
			if(CurrentTargetGrid != tgtRect.Position) {
				TargetChangeStep = Simulation.CombatStep;
				CurrentTargetGrid = tgtRect.Position;
			}
			
			if(possibleTargets.Count > 0) {
				// The bomber counts as aimed as soon as the cell holds any unit from the query.
				// This method only ever sets the flag to true.
				IsAimedAtTarget = true;
			}
			
		}

		/// <summary>
		/// Returns the signed angle of the other unit's center relative to this unit's default
		/// facing. Callers compare twice its absolute value with IntAimingAngle, so that value is
		/// the full cone width: a target 50 off default with a 90 cone gives 100, which is more
		/// than 90, so it is outside. If the centers coincide, the current aiming angle is used
		/// instead.
		/// </summary>
		private long GetAngle(CombatEntity _otherUnit)
		{
			long iAngle;
            FixedPointVector2 direction = _otherUnit.Center - Center;
            if (direction.IsZero())
			{
                iAngle = this.AimingAngle;
			}
			else {
                iAngle = FixedPointMath.RadianToDegree(FixedPointVector2.Angle(direction, UpVector));
			}
			iAngle = FixedPointMath.GetAngleDelta(DefaultAimingAngle, iAngle);

			return iAngle;
		}

		/// <summary>
		///	select targets potentially disregarding direction some of them see
		///	the critical issue (without distance in account AND runtime cost) is:
		///	I CAN not connect the angles which come in from the units aiming and the angles at _others_ 
		/// </summary>
		private void SelectTarget() {
			bool bSelectNewTarget = false;
			// -1 stands for no target; the null check in the condition below already forces a
			// reselect in that case.
			var iCurrentTargetDistanceSquared = (CurrentTarget != null) ? GetDistanceSquared(this, CurrentTarget) : -1;
			// Squared distances avoid square roots. A target is dropped when it is missing, can no
			// longer be attacked, is beyond aiming range or is inside the minimum attack range.
			if(
				(CurrentTarget == null ||
				!CurrentTarget.CanBeAttacked ||
				iCurrentTargetDistanceSquared > MDUnit.Weapon.IntAimingRangeMax * MDUnit.Weapon.IntAimingRangeMax  ||
				iCurrentTargetDistanceSquared < MDUnit.Weapon.IntAttackRangeMin * MDUnit.Weapon.IntAttackRangeMin
				)
			) {
				bSelectNewTarget = true;
			}
			

			// Reselect when the current target has left the aiming cone. A non-positive
			// IntAimingAngle means no cone limit.
			if(!bSelectNewTarget && MDUnit.Weapon.IntAimingAngle > 0 && System.Math.Abs(this.GetAngle(CurrentTarget) * 2) > MDUnit.Weapon.IntAimingAngle) {
				bSelectNewTarget = true;
			}

			// Defense units target offense; every other side targets defense.
			var enemyCombatSide = (MDUnit.Side == GameStaticData.ECombatSide.Defense) ? GameStaticData.ECombatSide.Offense : GameStaticData.ECombatSide.Defense;

			HashSet<CombatEntity> possibleTargets = null;
			// Even a still-valid target is given up when something better is in attack range: any
			// valid unit when the target is only within aiming range; any preferred-category unit
			// when the target is not preferred; or a preferred unit that can damage this unit's
			// category when the current target cannot.
			if(!bSelectNewTarget) {
				if(iCurrentTargetDistanceSquared > MDUnit.Weapon.IntAttackRangeMax * MDUnit.Weapon.IntAttackRangeMax) {
					possibleTargets = Simulation.SceneManager.GetUnitsInRadiusOptimized(this, MDUnit.Weapon.IntAttackRangeMin, MDUnit.Weapon.IntAttackRangeMax, enemyCombatSide, ValidTargetCategories);
					if(possibleTargets.Count > 0) {
						bSelectNewTarget = true;
					}
				} else if(CurrentTarget.MDUnit.UnitCategory != MDUnit.TargetUnitCategory) {
					possibleTargets = Simulation.SceneManager.GetUnitsInRadiusOptimized(this, MDUnit.Weapon.IntAttackRangeMin, MDUnit.Weapon.IntAttackRangeMax, enemyCombatSide, PreferredTargetCategories);
					if(possibleTargets.Count > 0) {
						bSelectNewTarget = true;
					}
				} else if(CurrentTarget.MDUnit.Weapon == null || !CurrentTarget.MDUnit.Weapon.Projectile.Damages.ContainsKey(MDUnit.UnitCategory)) {
					possibleTargets = Simulation.SceneManager.GetUnitsInRadiusOptimized(this, MDUnit.Weapon.IntAttackRangeMin, MDUnit.Weapon.IntAttackRangeMax, enemyCombatSide, PreferredTargetCategories);
					if(possibleTargets.Count > 0 && possibleTargets.Any(u => (u.MDUnit.Weapon != null && u.MDUnit.Weapon.Projectile.Damages.ContainsKey(MDUnit.UnitCategory)))) {
						bSelectNewTarget = true;
					}
				}
			}

			CombatEntity pathBlockingTarget = null;
			// A moving unit whose target is not of its preferred category looks one fixed-point
			// unit ahead. Offense shifts its rectangle along MoveDirection; defense checks a
			// one-unit strip beside its left or right edge, depending on direction.
			if(!bSelectNewTarget && MDUnit.CanMove && CurrentTarget.MDUnit.UnitCategory != MDUnit.TargetUnitCategory) {
				long movementStep = 1;
				Rectangle pathBlockingRect;
				if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
					pathBlockingRect = new Rectangle(Position + MoveDirection * (int)movementStep, CollRectangle.Width, CollRectangle.Height);
				} else {
					if(MoveDirection.X > 0) {
						pathBlockingRect = new Rectangle(Position.X + CollRectangle.Width, Position.Y, (int)movementStep, CollRectangle.Height);
					} else {
						pathBlockingRect = new Rectangle(Position.X - (int)movementStep, Position.Y, (int)movementStep, CollRectangle.Height);
					}
				}
				HashSet<CombatEntity> possiblePathBlockingEntities;
				if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
					possiblePathBlockingEntities = Simulation.SceneManager.GetUnitsInRect(pathBlockingRect, s_UnitFilterOffense, MDUnit.PlacementLayer);
				} else {
					possiblePathBlockingEntities = Simulation.SceneManager.GetUnitsInRect(pathBlockingRect, s_UnitFilterDefense, MDUnit.PlacementLayer);
				}

				// First() on a HashSet takes whichever unit it enumerates first, so with several
				// blockers the choice is not ordered by distance.
				if(possiblePathBlockingEntities.Count > 0 && possiblePathBlockingEntities.First().SceneId != CurrentTarget.SceneId) {
					bSelectNewTarget = true;
					pathBlockingTarget = possiblePathBlockingEntities.First();
				}
			}

			if(bSelectNewTarget) {
				CombatEntity newTarget = null;

				//Get Targets in combat range
				possibleTargets = Simulation.SceneManager.GetUnitsInRadiusOptimized(this, MDUnit.Weapon.IntAttackRangeMin, MDUnit.Weapon.IntAttackRangeMax, enemyCombatSide, ValidTargetCategories);
				if(possibleTargets.Count == 0) {
					//get targets in aiming radius
					var possibleTargetsInAimingRange = Simulation.SceneManager.GetUnitsInRadiusOptimized(this, MDUnit.Weapon.IntAttackRangeMin, MDUnit.Weapon.IntAimingRangeMax, enemyCombatSide, ValidTargetCategories);
					if(possibleTargetsInAimingRange.Count > 0) {
						newTarget = SelectBestTargetInList(possibleTargetsInAimingRange);
					}
				} else {
					newTarget = SelectBestTargetInList(possibleTargets);
				}

				// A blocking unit overrides only a non-preferred new target, and only when this
				// weapon can hit it. A null new target is left as it is.
				if(pathBlockingTarget != null && newTarget != null && ValidTargetCategories.Contains(pathBlockingTarget.MDUnit.UnitCategory) && newTarget.MDUnit.UnitCategory != MDUnit.TargetUnitCategory && newTarget.SceneId != pathBlockingTarget.SceneId) {

					//Only overwrite target if the path blocking unit is within aiming angle (if any)
					if(MDUnit.Weapon.IntAimingAngle <= 0 || System.Math.Abs(this.GetAngle(pathBlockingTarget) * 2) <= MDUnit.Weapon.IntAimingAngle) {
						newTarget = pathBlockingTarget;
					}
				}				

				// TargetChangeStep moves only on a real change, so re-picking the same unit keeps
				// its damage ramp.
				if(CurrentTarget != newTarget) {
					TargetChangeStep = Simulation.CombatStep;
				}
				CurrentTarget = newTarget;
			}
		}

		/// <summary>
		/// Filters the candidates and returns the best one, or null. A unit is dropped if it cannot
		/// be attacked, is too close or is outside the aiming cone; those beyond attack range face
		/// side-specific position checks. Ranking: a preferred-category unit beats a non-preferred
		/// one. Among preferred units, one that can damage this unit's category beats one that
		/// cannot. Otherwise the nearest wins, with ties going to the unit that can hit back, then
		/// the smaller Y, then the smaller X.
		/// </summary>
		private CombatEntity SelectBestTargetInList(HashSet<CombatEntity> _possibleTargets) {
			CombatEntity selectedTarget = null;
			
			long iTargetDistanceSquared = Int64.MaxValue;
			long minAttackRangeSquared = MDUnit.Weapon.IntAttackRangeMin * MDUnit.Weapon.IntAttackRangeMin;
			long maxAttackRangeSquared = MDUnit.Weapon.IntAttackRangeMax * MDUnit.Weapon.IntAttackRangeMax;
			long maxAimingRangeSquared = MDUnit.Weapon.IntAimingRangeMax * MDUnit.Weapon.IntAimingRangeMax;

			foreach(var otherUnit in _possibleTargets) {
				if(!otherUnit.CanBeAttacked) {
					continue;
				}
				
				long iCurrentDistanceSquared = CombatEntity.GetDistanceSquared(this, otherUnit);
				if(iCurrentDistanceSquared < minAttackRangeSquared) {
					continue;
				}
				if(MDUnit.Weapon.IntAimingAngle > 0) {
		            FixedPointVector2 direction = otherUnit.Center - Center;
		            long iRelativeAngle;
		            if (direction.IsZero())
		            {
                        iRelativeAngle = this.AimingAngle;
		            }
		            else {
		                iRelativeAngle = FixedPointMath.RadianToDegree(FixedPointVector2.Angle(direction, UpVector));
		            }
					iRelativeAngle = FixedPointMath.GetAngleDelta(DefaultAimingAngle, iRelativeAngle);
					if(System.Math.Abs(iRelativeAngle * 2) > MDUnit.Weapon.IntAimingAngle) {
						continue;
					}
				}
				if(iCurrentDistanceSquared > maxAttackRangeSquared) {
					// Y grows downward and offense moves up. A moving target more than attack
					// range behind the center is skipped.
					if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
						if(otherUnit.MDUnit.CanMove) {
							if(otherUnit.CollRectangle.Top > Center.Y + MDUnit.Weapon.IntAttackRangeMax) {
								continue;
							}
						} else {
							// For an immobile target in this branch, the distance already exceeds
							// the attack range, so the final check here skips every such target
							// that gets past the first one.
							if(otherUnit.CollRectangle.Top > Center.Y || GetHorizontalDistanceAbs(this, otherUnit) > MDUnit.Weapon.IntAttackRangeMax) {
								continue;
							}
							if(iCurrentDistanceSquared > maxAttackRangeSquared) {
								continue;
							}
						}
					} else {
						// Unlike the offense branch, this tests whether this unit can move, not
						// the target. A static defender keeps only targets below its center,
						// within attack range horizontally and within aiming range.
						if(MDUnit.CanMove) {
							if(otherUnit.CollRectangle.Bottom < Center.Y - MDUnit.Weapon.IntAttackRangeMax) {
								continue;
							}
						} else {
							if(otherUnit.CollRectangle.Bottom < Center.Y || GetHorizontalDistanceAbs(this, otherUnit) > MDUnit.Weapon.IntAttackRangeMax || iCurrentDistanceSquared > maxAimingRangeSquared) {
								continue;
							}
						}
					}

				}

				// A projectile target here is a unit whose weapon can damage this unit's category.
				bool bIsCurrentTargetProjectileTarget = (selectedTarget != null && selectedTarget.MDUnit.Weapon != null && selectedTarget.MDUnit.Weapon.Projectile.Damages.ContainsKey(MDUnit.UnitCategory));
				bool bIsOtherUnitProjectileTarget = (otherUnit.MDUnit.Weapon != null && otherUnit.MDUnit.Weapon.Projectile.Damages.ContainsKey(MDUnit.UnitCategory));

				if(selectedTarget != null) {
					//current target is preferred target of unit
					if(selectedTarget.MDUnit.UnitCategory == MDUnit.TargetUnitCategory) {
						//other is not preferred - skip other
						if(otherUnit.MDUnit.UnitCategory != MDUnit.TargetUnitCategory) {
							continue;
						}
						//current is projectile target and other is not - skip other
						if(bIsCurrentTargetProjectileTarget && !bIsOtherUnitProjectileTarget) {
							continue;
						} else if(
						//current is not projectile target and other is - select other
						!bIsCurrentTargetProjectileTarget && bIsOtherUnitProjectileTarget
						) {
							selectedTarget = otherUnit;
							continue;
						}
					} else {
						//other is preferred target - select other
						if(otherUnit.MDUnit.UnitCategory == MDUnit.TargetUnitCategory) {
							selectedTarget = otherUnit;
							continue;
						}
					}
				}

				if(iCurrentDistanceSquared < iTargetDistanceSquared) {
					iTargetDistanceSquared = iCurrentDistanceSquared;
					selectedTarget = otherUnit;
				} else if(iCurrentDistanceSquared == iTargetDistanceSquared) {
					if(!bIsCurrentTargetProjectileTarget || bIsOtherUnitProjectileTarget) {
						// On equal distance, a unit that can hit back wins. Otherwise the one with
						// the smaller Y wins, then the one with the smaller X, so the result does
						// not depend on set order.
						if((!bIsCurrentTargetProjectileTarget && bIsOtherUnitProjectileTarget) || selectedTarget.Position.Y > otherUnit.Position.Y || ((selectedTarget.Position.Y == otherUnit.Position.Y) && selectedTarget.Position.X > otherUnit.Position.X)) {
							selectedTarget = otherUnit;
							continue;
						}
					}
				}

			}
			return selectedTarget;
		}

		private void TurnToTarget() {
			// Wraps both angles into the half-open range (-HALF_CIRCLE, HALF_CIRCLE]. The
			// projected value is captured after wrapping, so a wrap alone never counts as a change
			// below.
			if(AimingAngle <= -FixedPointMath.HALF_CIRCLE)
			{
				AimingAngle += FixedPointMath.CIRCLE;
			}
			else if(AimingAngle > FixedPointMath.HALF_CIRCLE)
			{
				AimingAngle -= FixedPointMath.CIRCLE;
			}

			if(ProjectedAimingAngle <= -FixedPointMath.HALF_CIRCLE) {
				ProjectedAimingAngle += FixedPointMath.CIRCLE;
			} else if(ProjectedAimingAngle > FixedPointMath.HALF_CIRCLE) {
				ProjectedAimingAngle -= FixedPointMath.CIRCLE;
			}

			long iCurrentProjectedAngle = ProjectedAimingAngle;

			long desiredAngle;
			// With no target, the unit turns back toward its default facing.
			if(CurrentTarget == null) {
				desiredAngle = 0;
			} else {
				FixedPointVector2 direction = CurrentTarget.Center - Center;
				if(direction.IsZero()) {
					desiredAngle = this.AimingAngle;
				} else {
					desiredAngle = FixedPointMath.RadianToDegree(FixedPointVector2.Angle(direction, UpVector));
					desiredAngle = FixedPointMath.GetAngleDelta(DefaultAimingAngle, desiredAngle);
				}
			}

			// With a cone, the angle moves at most IntAimingTurnRate toward the desired angle and
			// is clamped to half the cone. For example, aim 0, desired 40, rate 15, cone 60 goes
			// to 15, then 30, then to min(40, 45) = 40, which the clamp cuts back to 30.
			if(MDUnit.Weapon.IntAimingAngle > 0) {
				if(this.AimingAngle > desiredAngle) {
					this.AimingAngle = System.Math.Max(desiredAngle, AimingAngle - MDUnit.Weapon.IntAimingTurnRate);
					this.AimingAngle = System.Math.Max(-1 * MDUnit.Weapon.IntAimingAngle / 2, AimingAngle);
				} else if(this.AimingAngle < desiredAngle) {
					this.AimingAngle = System.Math.Min(desiredAngle, AimingAngle + MDUnit.Weapon.IntAimingTurnRate);
					this.AimingAngle = System.Math.Min(MDUnit.Weapon.IntAimingAngle / 2, AimingAngle);
				}
			} else {
				// Without a cone, the unit turns along the shorter way given by GetAngleDelta, by
				// at most the turn rate per step.
				long delta = FixedPointMath.GetAngleDelta(AimingAngle, desiredAngle);
				long change = 0;
				if(delta > 0) {
					change = System.Math.Min(delta, MDUnit.Weapon.IntAimingTurnRate);
				} else {
					change = System.Math.Max(delta, -MDUnit.Weapon.IntAimingTurnRate);
				}
				AimingAngle += change;
			}

			// A missing target is never counted as aimed, so DoAttack stops firing.
			if(CurrentTarget != null && (System.Math.Abs(AimingAngle - desiredAngle) <= GameStaticData.MDMain.Instance.Combat.IntAllowedAimDeviation)) {
				IsAimedAtTarget = true;
			} else {
				IsAimedAtTarget = false;
			}

			//in order to avoid unnecessary work we only turn when we have to
			if(CurrentTarget == null || !CurrentTarget.MDUnit.CanMove) {
				if(CurrentTarget == null) {
					desiredAngle = 0;
				} else {
					var projectedCenter = ProjectedPosition + CenterOffsets[0];
					FixedPointVector2 direction = CurrentTarget.Center - projectedCenter;
					if(direction.IsZero()) {
						desiredAngle = this.AimingAngle;
					} else {
						desiredAngle = FixedPointMath.RadianToDegree(FixedPointVector2.Angle(direction, UpVector));
						desiredAngle = FixedPointMath.GetAngleDelta(DefaultAimingAngle, desiredAngle);
					}
				}

				if(MDUnit.Weapon.IntAimingAngle > 0) {
					if(this.AimingAngle > desiredAngle) {
						this.ProjectedAimingAngle = System.Math.Max(desiredAngle, AimingAngle - MDUnit.Weapon.IntAimingTurnRate);
						this.ProjectedAimingAngle = System.Math.Max(-1 * MDUnit.Weapon.IntAimingAngle / 2, ProjectedAimingAngle);
					} else if(this.AimingAngle < desiredAngle) {
						this.ProjectedAimingAngle = System.Math.Min(desiredAngle, AimingAngle + MDUnit.Weapon.IntAimingTurnRate);
						this.ProjectedAimingAngle = System.Math.Min(MDUnit.Weapon.IntAimingAngle / 2, ProjectedAimingAngle);
					} else {
						this.ProjectedAimingAngle = AimingAngle;
					}
				} else {
					long delta = FixedPointMath.GetAngleDelta(AimingAngle, desiredAngle);
					long change = 0;
					if(delta > 0) {
						change = System.Math.Min(delta, MDUnit.Weapon.IntAimingTurnRate);
					} else {
						change = System.Math.Max(delta, -MDUnit.Weapon.IntAimingTurnRate);
					}
					this.ProjectedAimingAngle = AimingAngle + change;
				}
			} 

			//overheaded... could be done on client side really since we don't want to count a rotation more than required to move it 
			if(ProjectedAimingAngle != iCurrentProjectedAngle) {
				Simulation.SceneManager.AimingAngleChangedEntities.Add(this);
			}
		}

		public void TurnToTargetProjected() {

			// Only live, moving targets get a projection from both units' projected positions.
			if(CurrentTarget == null || !CurrentTarget.CanBeAttacked || !CurrentTarget.MDUnit.CanMove) {
				return;
			}
			long iCurrentProjectedAngle = ProjectedAimingAngle;
			var aimedCenterOffset = ProjectedPosition + CenterOffsets[0];
			var targetCenter = CurrentTarget.ProjectedPosition + CurrentTarget.CenterOffsets[0];

			FixedPointVector2 direction = targetCenter - aimedCenterOffset;

			long desiredAngle;
			if(direction.IsZero()) {
				desiredAngle = this.AimingAngle;
			} else {
				desiredAngle = FixedPointMath.RadianToDegree(FixedPointVector2.Angle(direction, UpVector));
			}
			// Here the default-facing delta is also applied to the fallback used when the centers
			// coincide.
			desiredAngle = FixedPointMath.GetAngleDelta(DefaultAimingAngle, desiredAngle);
			
			

			if(MDUnit.Weapon.IntAimingAngle > 0) {
				if(this.AimingAngle > desiredAngle) {
					this.ProjectedAimingAngle = System.Math.Max(desiredAngle, AimingAngle - MDUnit.Weapon.IntAimingTurnRate);
					this.ProjectedAimingAngle = System.Math.Max(-1 * MDUnit.Weapon.IntAimingAngle / 2, ProjectedAimingAngle);
				} else if(this.AimingAngle < desiredAngle) {
					this.ProjectedAimingAngle = System.Math.Min(desiredAngle, AimingAngle + MDUnit.Weapon.IntAimingTurnRate);
					this.ProjectedAimingAngle = System.Math.Min(MDUnit.Weapon.IntAimingAngle / 2, ProjectedAimingAngle);
				} else {
					this.ProjectedAimingAngle = AimingAngle;
				}
			} else {
				long delta = FixedPointMath.GetAngleDelta(AimingAngle, desiredAngle);
				long change = 0;
				if(delta > 0) {
					change = System.Math.Min(delta, MDUnit.Weapon.IntAimingTurnRate);
				} else {
					change = System.Math.Max(delta, -MDUnit.Weapon.IntAimingTurnRate);
				}
				this.ProjectedAimingAngle = AimingAngle + change;
			}
			
			if(ProjectedAimingAngle != iCurrentProjectedAngle) {
				Simulation.SceneManager.AimingAngleChangedEntities.Add(this);
			}
		}

		private void DoAttack() {
			//fail fast
			if(MDUnit.Weapon.AimingMode == GameStaticData.EAimingMode.SpecialBomber) {
				if((CurrentTargetGrid == null || !IsAimedAtTarget)) {
					IsFiring = false;
					return;
				}
			} else {
				var iCurrentTargetDistanceSquared = (CurrentTarget != null) ? GetDistanceSquared(this, CurrentTarget) : -1;
				if((CurrentTarget == null || !IsAimedAtTarget || iCurrentTargetDistanceSquared > MDUnit.Weapon.IntAttackRangeMax * MDUnit.Weapon.IntAttackRangeMax)) {
					IsFiring = false;
					return;
				}
			}

			// During cooldown, IsFiring keeps its last value and nothing counts down.
			if(Simulation.CombatStep < NextShotStep) {
				return;
			}
			IsFiring = true;
			// Firing is raised only on the first wind-up step, while the delay is still at its
			// full value, and only when the projectile speed is not negative.
			if(MDUnit.Weapon.Projectile.IntMovementSpeed >= 0 && RemainingAttackDelay == MDUnit.Visuals.AttackEffectDelaySteps) {
				OnFiring();
			}
			
			// Wind-up: with a delay of 3, the steps count 3→2 and 2→1 and return, then 1→0
			// launches on the third step. A delay of 0 launches on the first step.
			RemainingAttackDelay -= 1;
			if(RemainingAttackDelay > 0) {
				return;
			}

			CombatProjectile proj;
			int iProjectileDamagePercent = ProjectileDamagePercent;
			if(
				MDUnit.Weapon.AimingMode != GameStaticData.EAimingMode.SpecialBomber && 
				MDUnit.Side == GameStaticData.ECombatSide.Offense && CurrentTarget.MDUnit.UnitCategory == GameStaticData.EUnitCategory.Structure) {
				// Offense fire at a structure ramps up with whole seconds since the target was
				// chosen: under 5 s ×1, 5–9 s ×2, and so on, reaching ×10 at 45 s. For example,
				// 100 percent after 12 s becomes 300.
				long iAttackingTime = (Simulation.CombatStep - TargetChangeStep) / GameStaticData.MDMain.Instance.Combat.StepsPerSecond;
				if(iAttackingTime >= 5) {
					if(iAttackingTime < 10) {
						iProjectileDamagePercent *= 2;
					} else if(iAttackingTime < 15) {
						iProjectileDamagePercent *= 3;
					} else if(iAttackingTime < 20) {
						iProjectileDamagePercent *= 4;
					} else if(iAttackingTime < 25) {
						iProjectileDamagePercent *= 5;
					} else if(iAttackingTime < 30) {
						iProjectileDamagePercent *= 6;
					} else if(iAttackingTime < 35) {
						iProjectileDamagePercent *= 7;
					} else if(iAttackingTime < 40) {
						iProjectileDamagePercent *= 8;
					} else if(iAttackingTime < 45) {
						iProjectileDamagePercent *= 9;
					} else {
						iProjectileDamagePercent *= 10;
					}
				}
			}
			// A weapon with impact range fires a splash projectile at a point: the target's
			// center, or the middle of the bomber's cell. Otherwise it fires a projectile aimed at
			// the target entity.
			if(MDUnit.Weapon.Projectile.ImpactRange > 0) {
				if(MDUnit.Weapon.AimingMode == GameStaticData.EAimingMode.SpecialBomber) {
					proj = new SplashProjectile(this, new FixedPointVector2(CurrentTargetGrid.X + GameStaticData.MDMain.Instance.Combat.GridResolution / 2, CurrentTargetGrid.Y + GameStaticData.MDMain.Instance.Combat.GridResolution / 2), Simulation.CombatStep, iProjectileDamagePercent);
				} else {
					proj = new SplashProjectile(this, CurrentTarget.Center, Simulation.CombatStep, iProjectileDamagePercent);
				}
			} else {
				proj = new TargetedProjectile(this, CurrentTarget, Simulation.CombatStep, iProjectileDamagePercent);
			}
			Simulation.SceneManager.AddProjectile(proj);
			// The wind-up steps are part of the shot interval. With 20 steps per shot and a delay
			// of 3, a launch at step 100 sets 117, and the decrements at 117, 118 and 119 launch
			// the next projectile at step 119.
			NextShotStep = Simulation.CombatStep + MDUnit.Weapon.StepsPerShot - MDUnit.Visuals.AttackEffectDelaySteps;
			RemainingAttackDelay = (MDUnit.Visuals.AttackEffectDelaySteps);
		}
		public void Reset() {
			IsFiring = false;
		}
		/// <summary>
		/// Minimum squared distance over every pair of centers, so multi-cell units are measured
		/// between their closest parts.
		/// </summary>
		internal static long GetDistanceSquared(CombatEntity _one,  CombatEntity _other) {
			long iSmallestDistanceSquared = Int64.MaxValue;
			foreach(var combatCenterOne in _one.Centers) {
				foreach(var combatCenterOther in _other.Centers) {
					var iDistSquared = FixedPointVector2.GetDistanceSquared(combatCenterOne, combatCenterOther);
					if(iDistSquared < iSmallestDistanceSquared) {
						iSmallestDistanceSquared = iDistSquared;
					}
				}
			}
			return iSmallestDistanceSquared;
		}
		internal static long GetDistanceSquared(CombatEntity _entity, FixedPointVector2 _point) {
			long iSmallestDistanceSquared = Int64.MaxValue;
			foreach(var combatCenter in _entity.Centers) {
				var iDistSquared = FixedPointVector2.GetDistanceSquared(combatCenter, _point);
				if(iDistSquared < iSmallestDistanceSquared) {
					iSmallestDistanceSquared = iDistSquared;
				}
			}
			return iSmallestDistanceSquared;
		}

		/// <summary>
		/// The loop variable holds a plain absolute X difference, not a square. The result is the
		/// smallest such difference over all center pairs.
		/// </summary>
		internal static long GetHorizontalDistanceAbs(CombatEntity _one,  CombatEntity _other) {
			long iSmallestDistance = Int64.MaxValue;
			foreach(var combatCenterOne in _one.Centers) {
				foreach(var combatCenterOther in _other.Centers) {
					var iDistSquared = System.Math.Abs(combatCenterOne.X - combatCenterOther.X);
					if(iDistSquared < iSmallestDistance) {
						iSmallestDistance = iDistSquared;
					}
				}
			}
			return iSmallestDistance;
		}
		internal void DoHeal(long _iHealValue) {
			// Healing is capped at HitpointsMax, and HitpointsChanged is raised even if the value
			// did not change.
			if(State == EUnitState.Destroyed || State == EUnitState.Evacuating || !MDUnit.HasHitpoints) {
				return;
			}
			HitpointsCurrent = System.Math.Min(HitpointsMax, HitpointsCurrent + _iHealValue);
			OnHitpointsChanged();
		}
		internal void DoDamage(long _damageValue) {
			if(State == EUnitState.Destroyed || State == EUnitState.Evacuating || !MDUnit.HasHitpoints) {
				return;
			}

			// Hitpoints stop at 0, but the full damage value, not just the part absorbed, feeds
			// the loot counters below.
			HitpointsCurrent = System.Math.Max(0, HitpointsCurrent - _damageValue);
			OnHitpointsChanged();

			//Dispense Loot per damage
			long lootAmount = 0;
			foreach(var lootInfo in LootInfo.Values) {
				if(lootInfo.Available > 0) {
					lootInfo.AccumulatedDamage += _damageValue;
					// Each threshold crossed pays out AmountPerDispensation, capped by what is
					// left, and the remainder carries over. For example, with a threshold of 10, 1
					// per payout and 50 available, a 25-damage hit pays 2, keeps 5 and leaves 48.
					if(lootInfo.AccumulatedDamage >= lootInfo.DamageToDispense) {
						long iAmountOfDispensations = lootInfo.AccumulatedDamage / lootInfo.DamageToDispense;
						lootInfo.AccumulatedDamage -= iAmountOfDispensations * lootInfo.DamageToDispense;
						lootAmount = System.Math.Min(lootInfo.Available, iAmountOfDispensations * lootInfo.AmountPerDispensation);
						OnLootDispended(lootInfo.Type, lootAmount);
						lootInfo.Available-=lootAmount;
					}
				}
			}

			if(HitpointsCurrent <= 0) {
				// Called on every damage hit that leaves hitpoints at 0 while the state is not yet
				// Destroyed or Evacuating.
				Simulation.SceneManager.DestroyEntity(this);
			}
		}
		internal void Destroy() {
			// All loot left is paid out at once, then any destruction reward. State becomes
			// Destroyed only afterwards, so loot handlers still see the previous state.
			foreach(var lootInfo in LootInfo.Values) {
				if(lootInfo.Available > 0) {
					OnLootDispended(lootInfo.Type, lootInfo.Available);
					lootInfo.Available = 0;
				}
			}

			if(MDUnit.DestructionReward != null) {
				OnDestructionRewardDispended(MDUnit.DestructionReward.Id, (long)MDUnit.DestructionReward.Amount);
			}

			State = EUnitState.Destroyed; 
		}
		internal void Disable(long _iDurationSteps) {
			// Units that are destroyed, evacuating, under construction or without hitpoints cannot
			// be disabled.
			if(State == EUnitState.Destroyed || State == EUnitState.InConstruction || State == EUnitState.Evacuating || !MDUnit.HasHitpoints) {
				return;
			}
			// The first disable records the state to return to. A repeated disable keeps the
			// longer of the two remaining durations instead of adding them: 30 left plus a new 20
			// stays 30, while a new 50 becomes 50.
			if(State != EUnitState.TemporaryDisabled) {
				PreviousState = State;
				State = EUnitState.TemporaryDisabled;
				RemainingStateDuration = _iDurationSteps;
			} else {
				RemainingStateDuration = System.Math.Max(RemainingStateDuration, _iDurationSteps);
			}
			IsFiring = false;
			// Clearing the target also restarts the attack wind-up through the CurrentTarget
			// setter.
			CurrentTarget = null;
			IsSteamrolling = false;
		}

		/// <summary>
		/// None is turned into Accelerate before use. TargetDecelerate brakes toward a known
		/// distance instead of by the fixed deceleration.
		/// </summary>
		enum EMovementDecision2 {
			None,
			Accelerate,
			Decelerate,
			TargetDecelerate,
		}

		private void DoMove2() {
			// Position change is detected through hash codes, and OnPositionChanged runs only when
			// the hash differs at the end.
			int oldHash = Position.GetHashCode();


			List<CombatEntity> steamrollerUnits = new List<CombatEntity>();
			FixedPointVector2 movementTargetDirection = FixedPointVector2.Zero;
			EMovementDecision2 movementDecision = EMovementDecision2.None;
			long movementSpeedLimit = MDUnit.IntMovementSpeed;
			long targetDistanceStoppingSpeedLimit = movementSpeedLimit;

			//if there are no entities of the same side in the area into which we move the movement length is limited
			List<CombatEntity> closestSteamrolledUnits = new List<CombatEntity>();
			// Starts at one grid cell. Overlapped units with a slower steamroller speed, whose
			// vertical span contains this unit's center, lower it, and the speed limit scales with
			// it: speed 40, resolution 100, steamroller speed 25 gives 40·25/100 = 10.
			long steamrollStepLimit = GameStaticData.MDMain.Instance.Combat.GridResolution;
			GameStaticData.EUnitFlag steamrollFlag = (GameStaticData.EUnitFlag)(MDUnit.Side == GameStaticData.ECombatSide.Offense ? GameStaticData.EUnitFlag.PassableByOffense : GameStaticData.EUnitFlag.PassableByDefense);

			long stopDistance = GetStoppingDistance(MDUnit.IntMovementSpeed);
			long decelerationStopDistance = GetStoppingDistance(Speed);
			bool targetReached = false;
			long movementTargetDistance = 0;
			long targetDirectionMovementLimit = Int64.MaxValue;
			long holdingLimit = Int64.MaxValue;
			HashSet<CombatEntity> overlappedUnits = Simulation.SceneManager.GetUnitsInRect(CollRectangle, null, MDUnit.PlacementLayer);
			overlappedUnits.Remove(this);
			if(overlappedUnits.Count > 0) {
				// An enemy this unit can steamroll, an enemy that can steamroll this unit, or a
				// unit flagged passable for this side all count as steamroller units. They are
				// left out of the blockers ahead and bound how far this unit may push into them.
				foreach(CombatEntity otherUnit in overlappedUnits) {
					if(otherUnit.MDUnit.Side != MDUnit.Side && MDUnit.GetSteamrollDamage(Level, otherUnit.MDUnit) > 0) {
						closestSteamrolledUnits.Add(otherUnit);
						steamrollerUnits.Add(otherUnit);
					} else if(otherUnit.MDUnit.Side != MDUnit.Side && otherUnit.MDUnit.GetSteamrollDamage(otherUnit.Level, MDUnit) > 0) {
						steamrollerUnits.Add(otherUnit);
					} else if(otherUnit.MDUnit.Flags.HasFlag(steamrollFlag)) {
						steamrollerUnits.Add(otherUnit);
					}
					
					if(otherUnit.MDUnit.IntSteamrollerSpeed < GameStaticData.MDMain.Instance.Combat.GridResolution && Center.Y < otherUnit.Bottom && Center.Y > otherUnit.Top) {
						steamrollStepLimit = System.Math.Min(steamrollStepLimit, otherUnit.MDUnit.IntSteamrollerSpeed);
					}
				}
				if(steamrollStepLimit < GameStaticData.MDMain.Instance.Combat.GridResolution) {
					movementSpeedLimit = MDUnit.IntMovementSpeed * steamrollStepLimit / GameStaticData.MDMain.Instance.Combat.GridResolution;
				}
			}
			OverlappedUnits = overlappedUnits;

			// Offense always heads up. Every defense unit heads toward its movement target's X and
			// sets targetReached, so the approach braking below applies to it.
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				movementTargetDirection = UpVector;
			} else if(MDUnit.Side == GameStaticData.ECombatSide.Defense) {
				movementTargetDirection = GetTargetDirectionDefense(out movementTargetDistance);
				targetReached = true;
			}
			//the spawned unit hasn't figured it out yet
			if(MoveDirection.Equals(movementTargetDirection)) {
				if(targetReached) {
					// Near the target (closer than twice the stopping distance at current speed),
					// the unit brakes toward the exact distance if it is at least the full-speed
					// stopping distance. Otherwise it uses plain braking.
					if(movementTargetDistance < decelerationStopDistance * 2) {
						if(movementTargetDistance >= stopDistance) {
							movementDecision = EMovementDecision2.TargetDecelerate;
							targetDirectionMovementLimit = movementTargetDistance;
							movementSpeedLimit = 0;
						} else {
							movementDecision = EMovementDecision2.Decelerate;
						}
					}
				}
			} else {
				movementDecision = EMovementDecision2.Decelerate;
				if(Decelerate() <= 0) {
					MoveDirection = movementTargetDirection;
				}
			}

			// Looks ahead by the larger of full speed + 1 and twice the full-speed stopping
			// distance + 1; speed 30 and stopping distance 20 give 41. Offense looks above its top
			// edge, defense beside its edge in the direction of travel.
			long nextSteamrollerStepLimit = System.Math.Max(MDUnit.IntMovementSpeed + 1, stopDistance*2 + 1);
			SimulationShared.Combat.Math.Rectangle collAheadImagine = CollRectangle;
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				collAheadImagine = new SimulationShared.Combat.Math.Rectangle(Position.X, Position.Y - (int)nextSteamrollerStepLimit, CollRectangle.Width, (int)nextSteamrollerStepLimit);
			} else if(MDUnit.Side == GameStaticData.ECombatSide.Defense) {
				if(MoveDirection.X > 0) {
					collAheadImagine = new SimulationShared.Combat.Math.Rectangle(Position.X + CollRectangle.Width, Position.Y, (int)nextSteamrollerStepLimit, CollRectangle.Height);
				} else {
					collAheadImagine = new SimulationShared.Combat.Math.Rectangle(Position.X - (int)nextSteamrollerStepLimit, Position.Y, (int)nextSteamrollerStepLimit, CollRectangle.Height);
				}
			}
			HashSet<CombatEntity> otherUnitsAhead = Simulation.SceneManager.GetUnitsInRect(collAheadImagine, null, MDUnit.PlacementLayer);
			otherUnitsAhead.Remove(this);
			if(otherUnitsAhead.Count > 0) {
				List<CombatEntity> closestNonSteamrolledUnits = otherUnitsAhead.Except(steamrollerUnits).ToList();
				if(closestNonSteamrolledUnits.Count > 0) {
					long dist = Int64.MaxValue;
					// GetClosestUnits keeps every unit tied at the smallest edge gap, and dist
					// receives that gap.
					List<CombatEntity> closestUnits = GetClosestUnits(closestNonSteamrolledUnits, out dist);
					bool bIsOwnSide = true;
					bool bIsSteamrolled = true;
					bool bIsSteamroller = true;
					long closestUnitSpeed = Int64.MaxValue;
					CombatEntity closestAttacker = null;
					CombatEntity closestDefender = null;
					foreach(CombatEntity otherUnit in closestUnits) {
						if(MDUnit.Side != otherUnit.MDUnit.Side) {
							bIsOwnSide = false;
						} else {
							closestUnitSpeed = System.Math.Min(closestUnitSpeed, otherUnit.Speed);
						}
						if(!otherUnit.MDUnit.Flags.HasFlag(steamrollFlag)) {
							bIsSteamroller = false;
							if(MDUnit.GetSteamrollDamage(Level, otherUnit.MDUnit) == 0) {
								bIsSteamrolled = false;
							} else {
								// Among steamrollable enemies ahead, the one with the highest
								// hitpoint percent sets the allowed overlap. Any non-passable
								// structure among the closest is kept as the blocker.
								if(closestDefender == null || otherUnit.HitpointsCurrentPercent > closestDefender.HitpointsCurrentPercent) {
									closestDefender = otherUnit;
								}
							}
							if(otherUnit.MDUnit.UnitCategory == GameStaticData.EUnitCategory.Structure) {
								closestAttacker = otherUnit;
							}
						}
					}

					// Blocked only by its own side: follow the slowest of them and never move past
					// the gap. When they are all passable, the gap places no limit.
					if(bIsOwnSide) {
						if(!bIsSteamroller) {
							movementDecision = EMovementDecision2.TargetDecelerate;
							movementSpeedLimit = System.Math.Min(movementSpeedLimit, closestUnitSpeed);
							targetDirectionMovementLimit = dist;
						} else {
							dist = Int64.MaxValue;
						}
					} else {
						long allowedOverlap = 0;
						if(closestDefender != null) {
							allowedOverlap = GetAllowedOverlap(closestDefender);
						}
						if(!bIsSteamroller) {
							// An enemy structure that cannot be steamrolled is approached like a
							// movement target: exact braking when far enough, plain braking when
							// already inside the stopping distance.
							if(closestAttacker != null && !bIsSteamrolled) {
								long distanceToUnitAhead = GetDistanceToUnitAhead(closestAttacker);
								if(!bIsSteamrolled && distanceToUnitAhead < decelerationStopDistance * 2) {
									if(distanceToUnitAhead > decelerationStopDistance) {
										movementDecision = EMovementDecision2.TargetDecelerate;
										movementSpeedLimit = 0;
										targetDirectionMovementLimit = distanceToUnitAhead;
									} else {
										movementDecision = EMovementDecision2.Decelerate;
									}
								}
								
							} else if(bIsSteamrolled) {
								dist += allowedOverlap;
							}
						} else {
							dist = Int64.MaxValue;
						}
					}
				}

				// Stops as soon as any steamroller unit is pushed in as far as GetAllowedOverlap
				// allows. Otherwise the movement this step is capped by the smallest remaining
				// overlap margin.
				if(steamrollerUnits.Count > 0) {
					long minOverlap = Int64.MaxValue;
					foreach(var stolledUnit in steamrollerUnits) {
						int allowedOverlap = GetAllowedOverlap(stolledUnit);
						int overlap = GetOverlap(stolledUnit);
						
						if(overlap >= allowedOverlap) {
							movementDecision = EMovementDecision2.Decelerate;
							movementSpeedLimit = 0;
							minOverlap = 0;
							break;
						}
						minOverlap = System.Math.Min(minOverlap, allowedOverlap - overlap);
					}
					holdingLimit = System.Math.Min(holdingLimit, minOverlap);
				}
				
				// An offense unit with a preferred target in attack range brakes. This is checked
				// only when something is ahead.
				if(
					(MDUnit.Side == GameStaticData.ECombatSide.Offense && 
					CurrentTarget != null && 
					CurrentTarget.MDUnit.UnitCategory == MDUnit.TargetUnitCategory &&
					GetDistanceSquared(this, CurrentTarget) <= MDUnit.Weapon.IntAttackRangeMax * MDUnit.Weapon.IntAttackRangeMax
					)
				) {
					movementDecision = EMovementDecision2.Decelerate;
				}
			}
			if(movementDecision == EMovementDecision2.None) {
				movementDecision = EMovementDecision2.Accelerate;
			}


			switch(movementDecision) {
				case EMovementDecision2.Accelerate: {
						Speed = Accelerate();
						break;
					}
				case EMovementDecision2.Decelerate: {
						Speed = Decelerate();
						break;
					}
				case EMovementDecision2.TargetDecelerate: {
						// For offense units, movementTargetDistance stays 0, so GetDeceleration
						// returns 0 here and only the clamp below changes Speed.
						Speed -= GetDeceleration(movementTargetDistance, targetDistanceStoppingSpeedLimit);
						// Once stopped, a remaining distance no longer than one acceleration step
						// is covered in a single jump.
						if(Speed==0 && movementTargetDistance > 0 && movementTargetDistance <= Accelerate()) {
							Position += MoveDirection * (int)movementTargetDistance;
						}
						break;
					}
			}
			// The clamp comes after the decision, so a speed limit of 0 set by a braking or
			// holding branch brings Speed to 0 this step whatever the decision computed.
			Speed = System.Math.Max(0, System.Math.Min(Speed, movementSpeedLimit));
			bool hasMovedUntilHolder = false;
			// The overlap margin comes first; for example, margin 3 and speed 8 move exactly 3 and
			// stop. A margin of 0 stops the unit without moving it. A gap limit of 0 is ignored,
			// because of the > 0 test.
			if(Speed >= holdingLimit) {
				Position += MoveDirection * (int)holdingLimit;
				Speed = 0;
				hasMovedUntilHolder = true;
			} else if(targetDirectionMovementLimit > 0 && Speed >= targetDirectionMovementLimit) {
				Position += MoveDirection * (int)targetDirectionMovementLimit;
				Speed = 0;
				hasMovedUntilHolder = true;
			} else {
				Position += MoveDirection * (int)Speed;
			}

			// A stopped defense unit faces the target direction. It projects acceleration unless a
			// limit of exactly 0 holds it.
			if(targetReached && Speed == 0) {
				MoveDirection = movementTargetDirection;
				if(holdingLimit != 0  || targetDirectionMovementLimit != 0) {					
					movementDecision = EMovementDecision2.Accelerate;
				}
			}
			// After a hold, the projection is the current position. Otherwise it assumes one more
			// step of the same decision.
			if(hasMovedUntilHolder) {
				ProjectedPosition = Position;
			} else {
				long projectedSpeed = 0;
				switch(movementDecision) {
					case EMovementDecision2.Accelerate: {
							projectedSpeed = Accelerate();
							break;
						}
					case EMovementDecision2.Decelerate: {
							projectedSpeed = Decelerate();
							break;
						}
					case EMovementDecision2.TargetDecelerate: {
							projectedSpeed = System.Math.Max(0, Speed - GetDeceleration(movementTargetDistance, targetDistanceStoppingSpeedLimit));
							break;
						}
				}
				ProjectedPosition = Position + MoveDirection * (int)projectedSpeed;
			}
			

			//rudimentary mobile defense escape
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense && Position.Y <= Simulation.Setup.GetBaseArea().Top) {
				if(MDUnit.PlacementLayer == GameStaticData.EPlacementLayer.Ground) {
					RemainingStateDuration = GameStaticData.MDMain.Instance.Combat.EvacuationDuration;
					ProjectedPosition = Position;
					State = EUnitState.WaitingForEvac;
				} else {
					ProjectedPosition = Position;
					State = EUnitState.Evacuating;
					Simulation.SceneManager.Evacuate(this);
				}
			}

			if(Position.GetHashCode() != oldHash) {
				OnPositionChanged();
			}
		}

		/// <summary>
		/// Half of this unit's depth along its axis of travel, scaled by the other unit's missing
		/// hitpoints, with a minimum of 1. For example, height 40 gives 20, and the other unit at
		/// 7500 leaves 2500, giving 20·2500/10000 = 5. A unit at full health allows 1.
		/// </summary>
		private int GetAllowedOverlap(CombatEntity _steamrolledUnit) {
			int lineInFront = 0;
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				lineInFront = MDUnit.IntShapeHeight/2;
			} else {
				lineInFront = MDUnit.IntShapeWidth/2;
			}

			int hpPercentRemaining = 10000 - (int)_steamrolledUnit.HitpointsCurrentPercent;
			return System.Math.Max(1, lineInFront * hpPercentRemaining / 10000);
		}

		/// <summary>
		/// Depth of the rectangle intersection along the axis of travel: vertical for offense,
		/// horizontal otherwise, and 0 when the rectangles do not touch.
		/// </summary>
		private int GetOverlap(CombatEntity _steamrolledUnit) {
			if(!CollRectangle.Intersects(_steamrolledUnit.CollRectangle)) {
				return 0;
			}
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				return System.Math.Min(CollRectangle.Bottom, _steamrolledUnit.CollRectangle.Bottom) - System.Math.Max(CollRectangle.Top, _steamrolledUnit.CollRectangle.Top);
			} else {
				return System.Math.Min(CollRectangle.Right, _steamrolledUnit.CollRectangle.Right) - System.Math.Max(CollRectangle.Left, _steamrolledUnit.CollRectangle.Left);
			}
		}

		/// <summary>
		/// Measures how far this unit's center has crossed the argument's shape, scaled so a full
		/// crossing equals GridResolution. With height 80 and resolution 100, a center 20 above the
		/// bottom edge gives 25. DoSteamrolling calls it on the overlapped unit with the
		/// steamroller as the argument.
		/// </summary>
		private int GetCenterOverlap(CombatEntity _steamrolledUnit) {
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				if(Center.Y < _steamrolledUnit.Top || Center.Y > _steamrolledUnit.Bottom) {
					return 0;
				}
				return (_steamrolledUnit.Bottom - Center.Y) * GameStaticData.MDMain.Instance.Combat.GridResolution / _steamrolledUnit.MDUnit.IntShapeHeight;
			} else {
				if(Center.X < _steamrolledUnit.Left || Center.X > _steamrolledUnit.Right) {
					return 0;
				}
				if(MoveDirection.X > 0) {
					return (Center.X - _steamrolledUnit.Left) * GameStaticData.MDMain.Instance.Combat.GridResolution / _steamrolledUnit.MDUnit.IntShapeWidth;
				} else {
					return (_steamrolledUnit.Right - Center.X) * GameStaticData.MDMain.Instance.Combat.GridResolution / _steamrolledUnit.MDUnit.IntShapeWidth;
				}
			}
		}

		/// <summary>
		/// Edge-to-edge gap along the direction of travel, negative when the rectangles overlap.
		/// </summary>
		private long GetDistanceToUnitAhead(CombatEntity _otherUnit) {
			long dist;
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				dist = CollRectangle.Top - _otherUnit.CollRectangle.Bottom;
			} else {
				if(MoveDirection.X < 0) {
					dist = CollRectangle.Left - _otherUnit.CollRectangle.Right;
				} else {
					dist = _otherUnit.CollRectangle.Left - CollRectangle.Right;
				}
			}
			return dist;
		}

		private FixedPointVector2 GetTargetDirectionDefense(out long _targetDistanceX) {
			UpdateDefenseMovementTarget();

			FixedPointVector2 targetPos;
			if(MovementTarget == null) {
				targetPos = StartPosition;
			} else {
				targetPos = new FixedPointVector2(MovementTarget.Position.X, Position.Y);
			}

			// Distance to the target X measured along the current direction, compared from
			// top-left positions. At or past the target (≤ 0), the reversed direction is returned.
			// For example, direction +X, X 500 and target 300 give -200, so (-1,0) is returned.
			_targetDistanceX = (targetPos.X - Position.X) * MoveDirection.X;
			if(_targetDistanceX <= 0) {
				return new FixedPointVector2(-1 * MoveDirection.X, 0);
			} else {
				return MoveDirection;
			}
		}

		/// <summary>
		/// Edge gap from this unit's leading edge. For a unit of neither side every gap stays
		/// long.MaxValue, so they all tie and all are returned.
		/// </summary>
		private List<CombatEntity> GetClosestUnits(List<CombatEntity> _units, out long _closestUnitDistance) {
			List<CombatEntity> closestUnits = new List<CombatEntity>();
			_closestUnitDistance = long.MaxValue;
			foreach(var unit in _units) {
				long dist = long.MaxValue;
				if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
					dist = CollRectangle.Top - unit.CollRectangle.Bottom;
				} else if(MDUnit.Side == GameStaticData.ECombatSide.Defense) {
					if(MoveDirection.X < 0) {
						dist = CollRectangle.Left - unit.CollRectangle.Right;
					} else {
						dist = unit.CollRectangle.Left - CollRectangle.Right;
					}
				}
				if(dist < _closestUnitDistance) {
					closestUnits.Clear();
					closestUnits.Add(unit);
					_closestUnitDistance = dist;
				} else if(dist == _closestUnitDistance) {
					closestUnits.Add(unit);
				}
			}
			return closestUnits;
		}

		private void UpdateDefenseMovementTarget() {
			// A preferred-category attack target is always the movement target as well.
			if(CurrentTarget != null && CurrentTarget.MDUnit.UnitCategory == MDUnit.TargetUnitCategory) {
				MovementTarget = CurrentTarget;
				return;
			}

			// The distance stays 0 unless the kept movement target is of the preferred category,
			// so a non-preferred movement target never fails the range test below.
			long iMovementTargetDistanceSquared = 0;
			long iMaxTargetingDistance = MDUnit.Weapon.IntAttackRangeMax * MDUnit.Weapon.IntAttackRangeMax;
			if(MovementTarget != null && MovementTarget.MDUnit.UnitCategory == MDUnit.TargetUnitCategory) {
				iMovementTargetDistanceSquared = GetDistanceSquared(this, MovementTarget);
			}

			if(Simulation.SceneManager.MovingAttacker.Count == 0) {
				MovementTarget = null;
				return;
			}

			if(MovementTarget != null && !MovementTarget.CanBeAttacked) {
				MovementTarget = null;
			}

			if(MovementTarget == null || iMovementTargetDistanceSquared > iMaxTargetingDistance) {
				// Searches a band the width of the base at this unit's row, widened by the attack
				// range, reaching up by the range and down by the range plus
				// IntMobileDefenseLookDownFields, clamped to the base.
				Rectangle surroundingRect = new Rectangle(0, Position.Y, Simulation.Setup.GetBaseArea().Right, GameStaticData.MDMain.Instance.Combat.GridResolution);

				int iLeft = surroundingRect.Left;
				int iRight = surroundingRect.Right;
				int iMaxTargetingDistanceXY = (int)MDUnit.Weapon.IntAttackRangeMax;
				iLeft = System.Math.Max(0, iLeft - iMaxTargetingDistanceXY);
				iRight = System.Math.Min(surroundingRect.Right, iRight + iMaxTargetingDistanceXY);
				int iTop = System.Math.Max(0, Position.Y - iMaxTargetingDistanceXY);
				int iBottom = System.Math.Min(Simulation.Setup.GetBaseArea().Bottom, Position.Y + iMaxTargetingDistanceXY + GameStaticData.MDMain.Instance.Combat.IntMobileDefenseLookDownFields);
				Rectangle surroundingRectExtended = new Rectangle(iLeft, iTop, iRight - iLeft, iBottom - iTop);
				HashSet<CombatEntity> otherUnits = Simulation.SceneManager.GetUnitsInRect(surroundingRectExtended, s_UnitFilterDefense, default(GameStaticData.EPlacementLayer?));
				if(otherUnits.Count > 0) {
					long iShortestDistance = long.MaxValue;
					long iCurrentDistanceSquared;
					CombatEntity closestTarget = null;
					foreach(CombatEntity unit in otherUnits) {
						if(unit.MDUnit.UnitCategory != MDUnit.TargetUnitCategory) {
							continue;
						}
						// Uses top-left positions and keeps the nearest preferred-category unit.
						iCurrentDistanceSquared = FixedPointVector2.GetDistanceSquared(unit.Position, Position);
						if(iCurrentDistanceSquared < iShortestDistance) {
							closestTarget = unit;
							iShortestDistance = iCurrentDistanceSquared;
						}
					}
					// A new closest unit replaces an existing movement target only when it is
					// within squared attack range.
					if(closestTarget != null && (MovementTarget == null || iShortestDistance < iMaxTargetingDistance)) {
						MovementTarget = closestTarget;
					}
				} else {
					MovementTarget = null;
				}
			}
		}

		internal void DoSteamrolling() {
			bool bIsSteamrolling = false;

			// Units with no steamroll or steamroller damage tables skip contact damage and clear
			// both flags.
			if(MDUnit.SteamrollCategoryDamage.Count == 0 && MDUnit.SteamrollDamage.Count == 0 && MDUnit.SteamrollerCategoryDamage.Count == 0 && MDUnit.SteamrollerDamage.Count == 0) {
				IsSteamrolling = bIsSteamrolling;
				IsDoingSteamrollerDamage = false;
				return;
			}

			var collideWith = Simulation.SceneManager.GetUnitsInRect(CollRectangle, null, MDUnit.PlacementLayer);
			long iSinglePointDamage = 0;
			foreach(var unit in collideWith) {
				//we can not damage our friendly units
				if(unit.MDUnit.Side != MDUnit.Side) {
					if((iSinglePointDamage = MDUnit.GetSteamrollerDamage(Level, unit.MDUnit)) > 0) {
						if(MDUnit.Side == GameStaticData.ECombatSide.Defense) {
							// Steamroller damage is held in hundredths of a hitpoint: scaled by
							// 100, or by 100 plus the defender boost for defense units. It is
							// divided by 100 again when applied.
							iSinglePointDamage *= (100 + Simulation.Setup.DefenderBoostPercent);
						} else {
							iSinglePointDamage *= 100;
						}
						SteamrollerData steamrollerData;
						if(!m_dSteamrollers.TryGetValue(unit.SceneId, out steamrollerData)) {
							// Half of the damage is fixed and half scales with this unit's
							// hitpoint percent: d·(10000 + hp%)/20000. For example, 5000 at 6000
							// (60 %) gives (25,000,000 + 15,000,000)/10000 = 4000. It is computed
							// once per contact and stored.
							long iDamageBasedOnSteamrollerHP = (iSinglePointDamage * 10000L / 2);
							long iDamageBasedOnWallHP = (iSinglePointDamage * HitpointsCurrentPercent / 2);
							iSinglePointDamage = (iDamageBasedOnSteamrollerHP + iDamageBasedOnWallHP) / 10000L;
							steamrollerData = new SteamrollerData() {
								FullDamage = iSinglePointDamage,
								AppliedDamage = 0,
								DamageReceiver = unit
							};
							m_dSteamrollers.Add(unit.SceneId, steamrollerData);
						}
						// The stored damage is released in proportion to how far the other unit's
						// center has crossed this one, minus what was already applied.
						// AppliedDamage records the unscaled amount, so remainders under 100 per
						// step are never applied.
						int iCenterOverlap = unit.GetCenterOverlap(this);
						long fullCurrentSteamrollerDamage = iCenterOverlap * steamrollerData.FullDamage / GameStaticData.MDMain.Instance.Combat.GridResolution;
						long steamrollerOverlapDamage = fullCurrentSteamrollerDamage - steamrollerData.AppliedDamage;

						if(steamrollerOverlapDamage > 0) {
							unit.DoDamage(steamrollerOverlapDamage / 100);
							steamrollerData.AppliedDamage += steamrollerOverlapDamage;
						}

						steamrollerData.LastUpdateStep = Simulation.CombatStep;
					}

					//it is important that steamrollers and steamrolled units can not take damage from each other in one call
					if((iSinglePointDamage = MDUnit.GetSteamrollDamage(Level, unit.MDUnit)) > 0) {
						bIsSteamrolling = true;
						long iDamageBasedOnSteamrollerHP = (iSinglePointDamage * 10000L / 2);
						long iDamageBasedOnWallHP = (iSinglePointDamage * HitpointsCurrentPercent / 2);
						iSinglePointDamage = (iDamageBasedOnSteamrollerHP + iDamageBasedOnWallHP) / 10000L;
						unit.DoDamage(iSinglePointDamage);
					}
				}
			}
			// Contacts not touched this step are settled before the flags are set.
			UpdateSteamrollers();
			IsSteamrolling = bIsSteamrolling;
			IsDoingSteamrollerDamage = (m_dSteamrollers.Count > 0);
		}
		private void UpdateSteamrollers() {
			if(m_dSteamrollers.Count == 0) {
				return;
			}
			// Copies the values first, because entries are removed inside the loop.
			SteamrollerData[] steamrollers = m_dSteamrollers.Values.ToArray();
			foreach(var steamrollerData in steamrollers) {
				if(steamrollerData.LastUpdateStep != Simulation.CombatStep) {
					// A contact that ended this step gets its unapplied remainder at once, if the
					// receiver can still be attacked, and is then forgotten.
					if(steamrollerData.DamageReceiver.CanBeAttacked && steamrollerData.FullDamage - steamrollerData.AppliedDamage > 0) {
						steamrollerData.DamageReceiver.DoDamage((steamrollerData.FullDamage - steamrollerData.AppliedDamage)/100);
					}
					m_dSteamrollers.Remove(steamrollerData.DamageReceiver.SceneId);
				}
			}
		}

		/// <summary>
		/// Damage amounts are in hundredths of a hitpoint. LastUpdateStep tells UpdateSteamrollers
		/// whether the contact was refreshed this step.
		/// </summary>
		private class SteamrollerData {
			public CombatEntity DamageReceiver { get; set; }
			public long FullDamage { get; set; }
			public long AppliedDamage { get; set; }
			public long LastUpdateStep { get; set; }
		}
		
		private long GetStoppingDistance(long _iSpeed) {
			if(_iSpeed <= 0 || MDUnit.IntMovementDeceleration <= 0) {
				return 0;
			}
			// Kinematic v²/(2a); speed 30 with deceleration 5 gives 900/10 = 90. With no
			// deceleration configured it returns 0.
			return (_iSpeed * _iSpeed) / (MDUnit.IntMovementDeceleration * 2);
		}
		private long GetDeceleration(long _iDistanceToStop, long _iTargetSpeed) {
			if(Speed <= 0) {
				return 0;
			}
			if(_iDistanceToStop <= 0) {
				return 0;
			}
			// Computes (Speed² − T²)/(2d), the rate that goes from Speed to T over distance d.
			// Speed 20, T 10, d 15 gives 300/30 = 10.
			return (-1) * ((_iTargetSpeed * _iTargetSpeed) - (Speed * Speed)) / (_iDistanceToStop * 2);
		}
		private long Accelerate() {
			return Accelerate(MDUnit.IntMovementSpeed);
		}
		private long Accelerate(long _speedLimit) {
			long iResult = Speed;
			// The limit never exceeds the unit's own speed. Without an acceleration value the unit
			// jumps to the limit, so speed 7 with limit 10 becomes 10 at once.
			if(_speedLimit > MDUnit.IntMovementSpeed) {
				_speedLimit = MDUnit.IntMovementSpeed;
			}
			if(iResult >= _speedLimit) {
				iResult = _speedLimit;
			} else if(MDUnit.IntMovementAcceleration > 0) {
				iResult = System.Math.Min(_speedLimit, iResult + MDUnit.IntMovementAcceleration);
			} else {
				iResult = _speedLimit;
			}
			return iResult;
		}
		private long Decelerate() {
			return Decelerate(MDUnit.IntMovementDeceleration);
		}
		private long Decelerate(long _iDeceleration) {
			long iResult = Speed;
			// With a configured deceleration, the requested braking is capped by it. Otherwise a
			// non-positive request stops the unit at once, so a unit without deceleration halts in
			// one step.
			if(MDUnit.IntMovementDeceleration > 0) {
				_iDeceleration = System.Math.Min(_iDeceleration, MDUnit.IntMovementDeceleration);
				iResult = System.Math.Max(0, iResult - _iDeceleration);
			} else if(_iDeceleration <= 0) {
				iResult = 0;
			} else { 
				iResult = System.Math.Max(0, iResult - _iDeceleration);
			}
			return iResult;
		}
		public bool Intersects(Rectangle _rect) {
			return CollRectangle.Intersects(_rect);
		}
		internal bool Intersects(Circle _circle) {
			return CollRectangle.Intersects(_circle);
		}
		public bool Intersects(CombatEntity _entity) {
			return Intersects(_entity.CollRectangle);
		}

		private void InitValues() {
			// Loot ratios against starting hitpoints: 1000 hitpoints with 250 loot pays 1 per 4
			// damage, and 3000 loot pays 3 per 1 damage.
			foreach(var lootInfo in LootInfo.Values) {
				lootInfo.AmountPerDispensation = System.Math.Max(1, lootInfo.Available / HitpointsStart);
				lootInfo.DamageToDispense = System.Math.Max(1, HitpointsStart / lootInfo.Available);
			}

			// Without a unit definition or position, nothing below is set, including center
			// offsets and the collision rectangle.
			if(MDUnit == null || Position == null)
				return;
			if(MDUnit.CanMove) {
				if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
					MoveDirection = new FixedPointVector2(0, -1);
				} else {
					MoveDirection = new FixedPointVector2(1, 0);
				}
			}
			UpVector = new FixedPointVector2(0, -1);
			if(MDUnit.Side == GameStaticData.ECombatSide.Offense) {
				DefaultAimingAngle = 0;
			} else {
				// Defense units face down, 180 degrees in the fixed-point angle scale given by
				// ShiftMultiplier. Offense faces up at 0.
				DefaultAimingAngle = 180 * GameStaticData.MDMain.Instance.Globals.Math.ShiftMultiplier;
			}
			AimingAngle = 0;
			ProjectedAimingAngle = 0;
			// Each axis counts as 1 cell, or 2 when the shape is larger than one grid cell.
			// Multi-cell shapes get an extra slot, so 2×2 yields 5 offsets and 2×1 yields 3.
			int offenseUnitWidth = (MDUnit.IntShapeWidth <= GameStaticData.MDMain.Instance.Combat.GridResolution) ? 1 : 2;
			int offenseUnitHeight = (MDUnit.IntShapeHeight <= GameStaticData.MDMain.Instance.Combat.GridResolution) ? 1 : 2;
			int iAmountOfCenterOffsets = offenseUnitWidth * offenseUnitHeight;
			if(iAmountOfCenterOffsets > 1) {
				++iAmountOfCenterOffsets;
			}

			CenterOffsets = new FixedPointVector2[iAmountOfCenterOffsets];
			CenterOffsets[0] = new FixedPointVector2(MDUnit.IntShapeWidth / 2, MDUnit.IntShapeHeight / 2);
			if(iAmountOfCenterOffsets > 1) {
				int iCurrentIndex = 1;
				// The two half-cell sizes are derived crosswise and used crosswise, so X comes
				// from the width and Y from the height. For width 200, height 100 and resolution
				// 100: offsets (100,50), (50,50), (150,50).
				int singleUnitWidth = MDUnit.IntShapeHeight / (offenseUnitHeight * 2);
				int singleUnitHeight = MDUnit.IntShapeWidth / (offenseUnitWidth * 2);
				for(int xDir = 0; xDir < offenseUnitWidth; ++xDir) {
					for(int yDir = 0; yDir < offenseUnitHeight; ++yDir) {
						CenterOffsets[iCurrentIndex++] = new FixedPointVector2(xDir * 2 * singleUnitHeight + singleUnitHeight, yDir * 2 * singleUnitWidth + singleUnitWidth);
					}
				}
			}

			CollRectangle = new Rectangle(Position, MDUnit.IntShapeWidth, MDUnit.IntShapeHeight);

			if(MDUnit.Weapon != null) {
				// Valid targets are the categories the projectile damages; the preferred set holds
				// only TargetUnitCategory. Unarmed units leave both unset.
				ValidTargetCategories = new HashSet<GameStaticData.EUnitCategory>(MDUnit.Weapon.Projectile.Damages.Keys);
				PreferredTargetCategories = new HashSet<GameStaticData.EUnitCategory>();
				PreferredTargetCategories.Add(MDUnit.TargetUnitCategory);
			}

			// Starts at 100 percent, adds any story bonus and, for defense units, the setup's
			// defender boost; DoAttack may multiply it further.
			ProjectileDamagePercent = 100;
			if(StoryModifier != null) {
				ProjectileDamagePercent += StoryModifier.BonusProjectileDamagePercent;
			}
			if(Simulation != null && MDUnit.Side == GameStaticData.ECombatSide.Defense) {
				ProjectileDamagePercent += Simulation.Setup.DefenderBoostPercent;
			}
		}

		private void DoPlayout() {
			if(State == EUnitState.Spawning) {
				RemainingStateDuration -= 1;
				if(RemainingStateDuration <= 0) {
					State = EUnitState.Active;
				}
			}
		}

		/// <summary>
		/// A class, so loops over LootInfo.Values can update these counters in place.
		/// </summary>
		private class LootData {
			public GameStaticData.EResourceType Type;
			public long Available;

			public long AccumulatedDamage;
			public long DamageToDispense;
			public long AmountPerDispensation;
		}

		private FixedPointVector2[] CenterOffsets { get; set; }
		/// <summary>
		/// Set by TurnToTarget or the bomber cell search and read by DoAttack.
		/// </summary>
		private bool IsAimedAtTarget { get; set; }
		/// <summary>
		/// Starts at 0, so the first shot is held back only by the wind-up.
		/// </summary>
		private long NextShotStep { get; set; }
		private int RemainingAttackDelay { get; set; }

		/// <summary>
		/// Side filters passed to scene queries.
		/// </summary>
		private static HashSet<GameStaticData.ECombatSide> s_UnitFilterOffense = new HashSet<GameStaticData.ECombatSide>() { GameStaticData.ECombatSide.Offense };
		private static HashSet<GameStaticData.ECombatSide> s_UnitFilterDefense = new HashSet<GameStaticData.ECombatSide>() { GameStaticData.ECombatSide.Defense, GameStaticData.ECombatSide.Neutral };

		/// <summary>
		/// Called by Frontend.VersionManager on a build switch: the side filters are built again as
		/// the static initializers build them.
		/// </summary>
		public static void VersionChangeReset() {
			VersionChangeInit();
		}

		public static void VersionChangeRestart() {
			VersionChangeInit();
		}

		public static void VersionChangeInit() {
			s_UnitFilterOffense = new HashSet<GameStaticData.ECombatSide>() { GameStaticData.ECombatSide.Offense };
			s_UnitFilterDefense = new HashSet<GameStaticData.ECombatSide>() { GameStaticData.ECombatSide.Defense, GameStaticData.ECombatSide.Neutral };
		}
		
		private FixedPointVector2 StartPosition { get; set; }
		/// <summary>
		/// Recorded by Disable and restored by DoStep when the disable ends.
		/// </summary>
		private EUnitState PreviousState { get; set; }
		private Dictionary<GameStaticData.EResourceType, LootData> LootInfo { get { return m_dLootInfo; } }
		private Dictionary<long, SteamrollerData> Steamrollers { get { return m_dSteamrollers; } }
		private CombatEntity MovementTarget { get; set; }
		/// <summary>
		/// Combat step at which the current target or bomber cell was chosen. It drives the
		/// structure damage ramp.
		/// </summary>
		private long TargetChangeStep { get; set; }
		/// <summary>
		/// Null means the bomber has no cell and will not fire.
		/// </summary>
		private FixedPointVector2 CurrentTargetGrid { get; set; }
	}
}
