/*
 * Groups several VisUnit visuals that together stand for one simulation CombatEntity. It
 * subscribes to the entity's hitpoint, state, firing, speed and loot events and passes the results
 * on to each member. For infantry, the constructor builds one VisUnitInfantry per formation offset
 * and keeps the formation's own position in step with the first member. It also attaches a
 * movement sound whose Speed parameter follows the entity's speed ratio. On firing, one member
 * attacks at once and the rest are staggered by random offsets, which OnNextFrame plays out and
 * GetProjectileBurst passes to projectiles. A death scheduled by DieDelayed runs from OnNextFrame
 * together with any loot held back, and the formation disposes itself once its last member is
 * disposed.
 */
using Frontend.Sound;
using Frontend.View.Combat.Effects;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Sound;
using SimulationShared.Combat;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.View.Combat.VisEntities
{
	public class VisUnitFormation : VisEntity
	{
		/// <summary>
		/// Firing state for one member: whether its attack animation has played in the current
		/// round, and how long after m_FiringStartTime it should play.
		/// </summary>
		private class FormationUnitInfo
		{
			public VisUnit VisUnit;
			public bool AttackAnimationPlayed;
			public float TimeOffset;

			public FormationUnitInfo(VisUnit _unit)
			{
				this.VisUnit = _unit;
			}
		}

		/// <summary>
		/// Filled only for the Infantry category. For other categories the list stays empty, so the
		/// per-member loops do nothing and IsDying is true.
		/// </summary>
		private List<VisUnitFormation.FormationUnitInfo> m_Units = new List<VisUnitFormation.FormationUnitInfo>();

		private SimulationShared.Combat.CombatEntity m_CombatEntity;

		/// <summary>
		/// Scene time at which a delayed death should run. It starts at 0 and is set to -1 after
		/// running; OnNextFrame's "&gt; 0" check treats both values as nothing pending.
		/// </summary>
		private float m_ExecuteDie;

		/// <summary>
		/// Loot effect held back by OnLootDispended while the headquarters is destroyed;
		/// OnNextFrame runs it right after a delayed death fires.
		/// </summary>
		private Action m_ExecuteLoot;

		/// <summary>
		/// Scene time of the last OnFiring; -1 means no staggered attack round is pending.
		/// </summary>
		private float m_FiringStartTime = -1f;

		private VisEffect m_EffectHeal;

		protected VisEffect m_EffectBuffed;

		private SyraLin.Sound.Node m_MoveSoundNode;

		/// <summary>
		/// Sound parameter driven by OnSpeedChanged. It is forced to 0 when the node loads, when
		/// the unit is temporarily disabled, and when the node is disposed.
		/// </summary>
		private readonly string s_SpeedParameterName = "Speed";

		public SimulationShared.Combat.CombatEntity CombatEntity
		{
			get
			{
				return this.m_CombatEntity;
			}
		}

		public GameStaticData.MDUnit MDUnit
		{
			get
			{
				return this.m_CombatEntity.MDUnit;
			}
		}

		/// <summary>
		/// Only the listed infantry-versus-infantry types give false; any other type, listed or
		/// not, gives true.
		/// </summary>
		public bool IsMaleUnit
		{
			get
			{
				GameStaticData.EUnitType type = this.MDUnit.Type;
				bool result;
				switch (type)
				{
				case GameStaticData.EUnitType.OFFInfVsInf:
				case GameStaticData.EUnitType.DEFInfVsInfStationary:
				case GameStaticData.EUnitType.DEFInfVsInfMobile:
				case GameStaticData.EUnitType.DEFInfVsInfStationaryBasic:
				case GameStaticData.EUnitType.DEFInfVsInfMobileBasic:
					result = false;
					break;
				default:
					result = true;
					break;
				}
				return result;
			}
		}

		/// <summary>
		/// True only when every member is dying; the AND starts from true, so an empty formation
		/// also reports true.
		/// </summary>
		public bool IsDying
		{
			get
			{
				bool result = true;
				foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
				{
					result &= current.VisUnit.IsDying;
				}
				return result;
			}
		}

		public VisUnitFormation(CombatView _view, SimulationShared.Combat.CombatEntity _combatEntity) : base(EEntityType.UnitFormation, _view)
		{
			// Offsets are in grid units and are scaled by GridResolution when each member is
			// placed.
			List<Vector3> formationOffsets = _combatEntity.MDUnit.Visuals.GetFormationOffsets((float)_combatEntity.MDUnit.ShapeWidth, (float)_combatEntity.MDUnit.ShapeHeight);
			// A ShapeWidth of 2 picks Square_2x2 and a width of 1 picks Square_1x1; AddHealEffect
			// uses this Shape to look up the heal effect.
			if ((double)_combatEntity.MDUnit.ShapeWidth > 1.0)
			{
				this.Shape = GameStaticData.EBuildingShape.Square_2x2;
			}
			else
			{
				this.Shape = GameStaticData.EBuildingShape.Square_1x1;
			}
			GameStaticData.EUnitCategory unitCategory = _combatEntity.MDUnit.UnitCategory;
			if (unitCategory == GameStaticData.EUnitCategory.Infantry)
			{
				int i;
				for (i = 0; i < formationOffsets.Count; i++)
				{
					VisUnitInfantry visUnitInfantry = new VisUnitInfantry(_view, _combatEntity, formationOffsets[i] * this.View.GridResolution, true);
					visUnitInfantry.Disposed += new Changed<VisObject>(this.OnUnitDisposed);
					// Shifts each member's seed by i*1000 (0, 1000, 2000, ...), so members that
					// start from the same seed end up with distinct ones.
					visUnitInfantry.RandomSeed += (uint)(i * 1000);
					this.m_Units.Add(new VisUnitFormation.FormationUnitInfo(visUnitInfantry));
				}
				if (this.m_Units.Count > 0)
				{
					// The movement sound is only built when the configured name resolves to a
					// valid identifier. Otherwise m_MoveSoundNode stays null and SpeedChanged is
					// never subscribed.
					Identifier identifier = Frontend.Sound.AudioEvents.GetIdentifier(_combatEntity.MDUnit.Visuals.MovementSound);
					if (identifier != Identifier.Invalid)
					{
						this.m_MoveSoundNode = new SyraLin.Sound.Node(this.View.SoundScene, new DefaultNodeLink(this.GridNode), SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.Release);
						// Once loaded, the node starts with Speed 0; the real value arrives with
						// the first SpeedChanged or an Active state.
						this.m_MoveSoundNode.Load(identifier, new SyraLin.Sound.Node.NodeCallback(delegate(SyraLin.Sound.Node _node)
						{
							_node.SetParameter(this.s_SpeedParameterName, 0f);
							_node.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);
						}), SyraLin.Sound.Node.ELoadBehavior.Replace);
						this.GridNode.AddAction(this.m_MoveSoundNode);
						_combatEntity.SpeedChanged += new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnSpeedChanged);
					}
					// Only the first member's movement is tracked; OnUnitPositionWorldChanged
					// derives the formation position from it.
					this.m_Units[0].VisUnit.PositionWorldChanged += new Changed(this.OnUnitPositionWorldChanged);
				}
			}
			// The handlers called below read m_CombatEntity, so it must be assigned before the
			// initial OnHitpointsChanged and OnStateChanged calls.
			this.m_CombatEntity = _combatEntity;
			this.m_CombatEntity.HitpointsChanged += new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnHitpointsChanged);
			this.m_CombatEntity.StateChanged += new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnStateChanged);
			this.m_CombatEntity.Firing += new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnFiring);
			// Loot events are subscribed only in attack mode; DisposeVisuals repeats the same
			// check when unsubscribing.
			if (this.View.CombatMode == ECombatMode.Attack)
			{
				this.m_CombatEntity.LootDispended += new SimulationShared.Combat.CombatEntity.EntityLootDispensationHandler(this.OnLootDispended);
				this.m_CombatEntity.DestructionRewardDispended += new SimulationShared.Combat.CombatEntity.EntityLootDispensationHandler(this.OnDestructionRewardDispended);
			}
			// For either side, pushes the starting health ratio to the UI; any other side gets no
			// initial update.
			switch (_combatEntity.MDUnit.Side)
			{
			case GameStaticData.ECombatSide.Offense:
				this.OnHitpointsChanged(this.m_CombatEntity);
				break;
			case GameStaticData.ECombatSide.Defense:
				this.OnHitpointsChanged(this.m_CombatEntity);
				break;
			}
			this.SetPosition(this.View.ConvertSimulationPositionToWorldPosition(this.m_CombatEntity.Center));
			// Applies the entity's current state once, so an entity that is already evacuating or
			// destroyed is handled at creation.
			this.OnStateChanged(this.m_CombatEntity);
			if (this.View.CurrentBuffedUnits.Contains(this.m_CombatEntity.MDUnit.Id))
			{
				this.AddBuffedEffect();
			}
		}

		private void OnSpeedChanged(SimulationShared.Combat.CombatEntity _entity)
		{
			// Ratio of current to configured speed, e.g. Speed 50 with IntMovementSpeed 100 gives
			// 0.5. This handler is only subscribed when m_MoveSoundNode was created.
			float param = (float)_entity.Speed / (float)_entity.MDUnit.IntMovementSpeed;
			this.m_MoveSoundNode.SetParameter(this.s_SpeedParameterName, param);
		}

		/// <summary>
		/// The entity's events are released and the entity is cleared first, so DisposeVisuals
		/// called later skips unsubscribing from its events.
		/// </summary>
		public override void Dispose()
		{
			// The loot handlers are removed regardless of combat mode; removing a handler that was
			// never added has no effect on a C# event.
			if (this.m_CombatEntity != null)
			{
				this.m_CombatEntity.HitpointsChanged -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnHitpointsChanged);
				this.m_CombatEntity.StateChanged -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnStateChanged);
				this.m_CombatEntity.Firing -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnFiring);
				this.m_CombatEntity.SpeedChanged -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnSpeedChanged);
				this.m_CombatEntity.LootDispended -= new SimulationShared.Combat.CombatEntity.EntityLootDispensationHandler(this.OnLootDispended);
				this.m_CombatEntity.DestructionRewardDispended -= new SimulationShared.Combat.CombatEntity.EntityLootDispensationHandler(this.OnDestructionRewardDispended);
			}
			this.m_CombatEntity = null;
			this.DisposeMoveSoundNode();
			// Each member's handlers are removed before it is disposed. This keeps OnUnitDisposed
			// from firing back and removing entries from m_Units while this loop enumerates it.
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				current.VisUnit.Disposed -= new Changed<VisObject>(this.OnUnitDisposed);
				current.VisUnit.PositionWorldChanged -= new Changed(this.OnUnitPositionWorldChanged);
				current.VisUnit.Dispose();
			}
			this.m_Units.Clear();
			base.Dispose();
		}

		/// <summary>
		/// Detaches the node, zeroes its speed and stops it immediately, then nulls it so later
		/// calls from Dispose or StopAllSounds do nothing.
		/// </summary>
		private void DisposeMoveSoundNode()
		{
			if (this.m_MoveSoundNode != null)
			{
				this.GridNode.RemoveAction(this.m_MoveSoundNode);
				this.m_MoveSoundNode.SetParameter(this.s_SpeedParameterName, 0f);
				this.m_MoveSoundNode.Stop(SyraLin.Sound.Node.EStopMode.Immediate);
				this.m_MoveSoundNode.Dispose(true);
				this.m_MoveSoundNode = null;
			}
		}

		/// <summary>
		/// Skips unsubscribing when Dispose has already cleared m_CombatEntity. It then releases
		/// the HUD and the heal and buff effects, and lets each member release its own visuals.
		/// </summary>
		public override void DisposeVisuals()
		{
			if (this.m_CombatEntity != null)
			{
				this.m_CombatEntity.HitpointsChanged -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnHitpointsChanged);
				this.m_CombatEntity.StateChanged -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnStateChanged);
				this.m_CombatEntity.Firing -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnFiring);
				this.m_CombatEntity.SpeedChanged -= new SimulationShared.Combat.CombatEntity.EntityChangeHandler(this.OnSpeedChanged);
				if (this.View.CombatMode == ECombatMode.Attack)
				{
					this.m_CombatEntity.LootDispended -= new SimulationShared.Combat.CombatEntity.EntityLootDispensationHandler(this.OnLootDispended);
					this.m_CombatEntity.DestructionRewardDispended -= new SimulationShared.Combat.CombatEntity.EntityLootDispensationHandler(this.OnDestructionRewardDispended);
				}
			}
			this.View.UI.DisposeCombatEntityHUD(this);
			if (this.m_EffectHeal != null)
			{
				this.m_EffectHeal.Dispose();
			}
			this.m_EffectHeal = null;
			if (this.m_EffectBuffed != null)
			{
				this.m_EffectBuffed.Dispose();
			}
			this.m_EffectBuffed = null;
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				current.VisUnit.DisposeVisuals();
			}
			base.DisposeVisuals();
		}

		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame(_deltaTime);
			// The offset passed to Die is how late the check runs, e.g. a death scheduled for 10.0
			// and seen at 10.03 gives -0.03.
			if (this.m_ExecuteDie > 0f && this.m_ExecuteDie < this.View.Scene.Timer.Time)
			{
				this.Die(this.m_ExecuteDie - this.View.Scene.Timer.Time);
				this.m_ExecuteDie = -1f;
				if (this.m_ExecuteLoot != null)
				{
					this.m_ExecuteLoot();
				}
			}
			// After destruction, members are no longer ticked from here and no staggered attacks
			// play.
			if (this.CombatEntity.State == SimulationShared.Combat.CombatEntity.EUnitState.Destroyed)
			{
				return;
			}
			bool allAttacksPlayed = true;
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				current.VisUnit.OnNextFrame(_deltaTime);
				// A member plays its attack once scene time reaches start plus its offset, e.g. a
				// start of 5.0 with an offset of 0.1 plays on the first frame at or after 5.1.
				if (this.m_FiringStartTime > 0f)
				{
					// The flag is read before it may be set this frame. The round therefore ends
					// on the frame after the last member plays.
					allAttacksPlayed &= current.AttackAnimationPlayed;
					if (!current.AttackAnimationPlayed && this.m_FiringStartTime + current.TimeOffset <= this.View.Scene.Timer.Time)
					{
						current.VisUnit.PlayAttackAnimationOnce();
						current.AttackAnimationPlayed = true;
					}
				}
			}
			// While no round is pending this stays true and simply rewrites -1 each frame.
			if (allAttacksPlayed)
			{
				this.m_FiringStartTime = -1f;
			}
		}

		public override void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				current.VisUnit.OnUIUpdateTick();
			}
		}

		private void OnUnitPositionWorldChanged()
		{
			if (this.m_Units.Count > 0)
			{
				// Removes the first member's own offset to recover the formation origin.
				this.SetPosition(this.m_Units[0].VisUnit.PositionWorld - this.m_Units[0].VisUnit.PositionWorldOffset);
			}
		}

		/// <summary>
		/// Ignored while the formation is itself disposing. Otherwise the member is dropped, and
		/// the formation disposes itself when none are left.
		/// </summary>
		private void OnUnitDisposed(VisObject _entity)
		{
			if (this.IsDisposed)
			{
				return;
			}
			if (_entity is VisUnit)
			{
				_entity.Disposed -= new Changed<VisObject>(this.OnUnitDisposed);
				_entity.PositionWorldChanged -= new Changed(this.OnUnitPositionWorldChanged);
				// FirstOrDefault gives null if the member is not in the list; List.Remove(null)
				// then just returns false.
				VisUnitFormation.FormationUnitInfo item = this.m_Units.FirstOrDefault((VisUnitFormation.FormationUnitInfo u) => u.VisUnit == _entity);
				this.m_Units.Remove(item);
			}
			if (this.m_Units.Count == 0)
			{
				this.Dispose();
			}
		}

		protected void OnHitpointsChanged(SimulationShared.Combat.CombatEntity _entity)
		{
			switch (this.m_CombatEntity.MDUnit.Side)
			{
			case GameStaticData.ECombatSide.Defense:
			case GameStaticData.ECombatSide.Offense:
			{
				// For example, 30 of 120 hitpoints gives 0.25.
				float ratio = (float)this.m_CombatEntity.HitpointsCurrent / (float)this.m_CombatEntity.HitpointsMax;
				this.View.UI.UpdateBuildingHealthRatio(this, ratio);
				break;
			}
			}
		}

		protected void OnStateChanged(SimulationShared.Combat.CombatEntity _entity)
		{
			// Sound: evacuation or destruction keys the sound off, a temporary disable mutes it
			// via speed 0, and Active restores the current speed.
			if (this.m_MoveSoundNode != null)
			{
				if (_entity.State == SimulationShared.Combat.CombatEntity.EUnitState.WaitingForEvac || _entity.State == SimulationShared.Combat.CombatEntity.EUnitState.Destroyed)
				{
					this.m_MoveSoundNode.Stop(SyraLin.Sound.Node.EStopMode.KeyOff);
				}
				else if (_entity.State == SimulationShared.Combat.CombatEntity.EUnitState.TemporaryDisabled)
				{
					this.m_MoveSoundNode.SetParameter(this.s_SpeedParameterName, 0f);
				}
				else if (_entity.State == SimulationShared.Combat.CombatEntity.EUnitState.Active)
				{
					this.OnSpeedChanged(this.CombatEntity);
				}
			}
			// Ground units request evacuation while waiting and are disposed with an impact effect
			// when evacuating. Air units instead get one evacuation effect per member and are not
			// disposed here.
			switch (_entity.State)
			{
			case SimulationShared.Combat.CombatEntity.EUnitState.WaitingForEvac:
				if (this.CombatEntity.MDUnit.PlacementLayer == GameStaticData.EPlacementLayer.Ground)
				{
					this.View.RequestEvacuationOfUnit(this);
				}
				break;
			case SimulationShared.Combat.CombatEntity.EUnitState.Evacuating:
				if (this.CombatEntity.MDUnit.PlacementLayer == GameStaticData.EPlacementLayer.Ground)
				{
					this.View.AddImpactEffect(GameStaticData.MDMain.Instance.Combat.Effects.Evacuation, this.PositionWorld);
					if (!this.IsDisposed)
					{
						this.Dispose();
					}
				}
				else if (this.CombatEntity.MDUnit.PlacementLayer == GameStaticData.EPlacementLayer.LowAir)
				{
					foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
					{
						this.View.AddViewEffect(new EvacuationAirLowEffect(this.View, current.VisUnit), 0f);
					}
				}
				else if (this.CombatEntity.MDUnit.PlacementLayer == GameStaticData.EPlacementLayer.HighAir)
				{
					foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
					{
						this.View.AddViewEffect(new EvacuationAirHighEffect(this.View, current.VisUnit), 0f);
					}
				}
				break;
			// Offense units die immediately. Defense units die here only while the headquarters
			// stands; otherwise Die is not called from this handler.
			case SimulationShared.Combat.CombatEntity.EUnitState.Destroyed:
				this.View.UI.DisposeCombatEntityHUD(this);
				this.View.BurryEntity(this);
				if (this.CombatEntity.MDUnit.Side == GameStaticData.ECombatSide.Offense)
				{
					this.Die(0f);
				}
				else if (!this.View.IsHeadquartersDestroyed)
				{
					this.Die(0f);
				}
				break;
			}
		}

		private void OnFiring(SimulationShared.Combat.CombatEntity _combatEntity)
		{
			// One randomly chosen member attacks at once; the others wait a random share of a
			// quarter of SecondPerShot. For example, a draw of 0.5 with 1.2 s per shot gives 0.15
			// s.
			int firstFiringIndex = this.View.RND.Next(this.m_Units.Count);
			for (int i = 0; i < this.m_Units.Count; i++)
			{
				VisUnitFormation.FormationUnitInfo formationUnitInfo = this.m_Units[i];
				if (i == firstFiringIndex)
				{
					formationUnitInfo.TimeOffset = 0f;
					formationUnitInfo.AttackAnimationPlayed = true;
					formationUnitInfo.VisUnit.PlayAttackAnimationOnce();
				}
				else
				{
					formationUnitInfo.TimeOffset = (float)(formationUnitInfo.VisUnit.RND.NextDouble() * (formationUnitInfo.VisUnit.CombatEntity.MDUnit.Weapon.SecondPerShot / 4.0));
					formationUnitInfo.AttackAnimationPlayed = false;
				}
			}
			// Starting the round here lets OnNextFrame play the remaining members as their offsets
			// elapse.
			this.m_FiringStartTime = this.View.Scene.Timer.Time;
		}

		private void OnDestructionRewardDispended(SimulationShared.Combat.CombatEntity _entity, GameStaticData.EResourceType _resourceType, long _amount)
		{
			// The destruction reward is only shown while the headquarters stands; otherwise it is
			// dropped, unlike ordinary loot.
			if (!this.View.IsHeadquartersDestroyed)
			{
				this.View.AddLootEffect(_resourceType, this.PositionWorld, _amount);
			}
		}

		private void OnLootDispended(SimulationShared.Combat.CombatEntity _entity, GameStaticData.EResourceType _resourceType, long _amount)
		{
			if (!this.View.IsHeadquartersDestroyed)
			{
				this.View.AddLootEffect(_resourceType, this.PositionWorld, _amount);
			}
			else
			{
				// Held until the delayed death runs; a later deferred loot replaces this one.
				this.m_ExecuteLoot = delegate
				{
					this.View.AddLootEffect(_resourceType, this.PositionWorld, _amount);
				};
			}
		}

		/// <summary>
		/// Returns null when the formation has no members.
		/// </summary>
		public VisUnit GetNearestUnit(Vector3 _sourcePosition)
		{
			VisUnit result = null;
			float nearestDistanceSquared = float.MaxValue;
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				float distanceSquared = Vector3.DistanceSquared(_sourcePosition, current.VisUnit.PositionWorld);
				if (distanceSquared < nearestDistanceSquared)
				{
					nearestDistanceSquared = distanceSquared;
					result = current.VisUnit;
				}
			}
			return result;
		}

		public void RemoveShootingAnimations()
		{
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				current.VisUnit.RemoveShootingAnimations();
			}
		}

		public void StopAllSounds()
		{
			this.DisposeMoveSoundNode();
		}

		public List<VisProjectile> GetProjectileBurst(SimulationShared.Combat.CombatProjectile _combatProjectile)
		{
			List<VisProjectile> list = new List<VisProjectile>();
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				List<VisProjectile> projectileBurst = current.VisUnit.GetProjectileBurst();
				foreach (VisProjectile projectile in projectileBurst)
				{
					// Each projectile is started with its member's TimeOffset, so the shots line
					// up with the staggered attack animations.
					projectile.Start(_combatProjectile, current.TimeOffset);
					list.Add(projectile);
				}
			}
			return list;
		}

		/// <summary>
		/// OnNextFrame runs Die on the first frame after this scene time passes.
		/// </summary>
		public void DieDelayed(float _delay)
		{
			this.m_ExecuteDie = this.View.Scene.Timer.Time + _delay;
		}

		/// <summary>
		/// Members already dying are skipped; the die effect is only added when one is configured.
		/// </summary>
		private void Die(float _timeOffset = 0f)
		{
			this.View.UI.DisposeCombatEntityHUD(this);
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				if (!current.VisUnit.IsDying)
				{
					current.VisUnit.Die(_timeOffset);
				}
			}
			if (this.CombatEntity.MDUnit.Visuals.Effects != null && !string.IsNullOrEmpty(this.CombatEntity.MDUnit.Visuals.Effects.DieEffect))
			{
				this.View.AddImpactEffect(this.CombatEntity.MDUnit.Visuals.Effects.DieEffect, this.PositionWorld);
			}
		}

		/// <summary>
		/// At most one buff effect exists at a time. It is attached to Node, and its empty
		/// completion callback leaves it alive until DisposeVisuals.
		/// </summary>
		public void AddBuffedEffect()
		{
			if (this.m_EffectBuffed == null)
			{
				this.m_EffectBuffed = new VisEffect(this.View.Scene, this.View.SoundScene, this.m_CombatEntity.MDUnit.Visuals.Effects.BuffedEffect, new List<SyraLin.Scene.Node>
				{
					this.Node
				}, this.GetSortOrderBaseEffect(ECombatEffectSortOrder.Explosion), false);
				this.m_EffectBuffed.PlayPhase(CRCs.Effect.PhasePrepare, 0f, 0f, delegate(bool _bIsRollback)
				{
				});
			}
		}

		/// <summary>
		/// At most one heal effect plays at a time. It is chosen by Shape, attached to GridNode,
		/// and disposes itself on completion so a later call can play it again.
		/// </summary>
		public void AddHealEffect()
		{
			if (this.m_EffectHeal == null)
			{
				GameStaticData.MDCombatShapeEffects shapeEffects = GameStaticData.MDMain.Instance.Combat.EffectsShape.GetByKey(this.Shape);
				this.m_EffectHeal = new VisEffect(this.View.Scene, this.View.SoundScene, shapeEffects.Heal, new List<SyraLin.Scene.Node>
				{
					this.GridNode
				}, this.GetSortOrderBaseEffect(ECombatEffectSortOrder.Explosion), false);
				this.m_EffectHeal.PlayPhase(CRCs.Effect.PhasePrepare, 0f, 0f, delegate(bool _bIsRollback)
				{
					this.m_EffectHeal.Dispose();
					this.m_EffectHeal = null;
				});
			}
		}

		public void PlayHitAnimationOnce()
		{
			foreach (VisUnitFormation.FormationUnitInfo current in this.m_Units)
			{
				current.VisUnit.PlayHitAnimationOnce();
			}
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
