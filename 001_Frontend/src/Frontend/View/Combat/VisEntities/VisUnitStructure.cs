/*
 * Visual for a building-type unit. For BLDSpeedupProduction, InitVisuals places a randomly chosen
 * speed-up field (mesh, effect and decal) that follows the building's position. Below 30%
 * hitpoints, hitpoint changes randomly spawn small explosions at impact locators. Death leaves a
 * ruin and plays an explosion, then disposes the building when that explosion finishes. Hits add a
 * shake effect, and destruction shakes the camera while the headquarters stands. DisposeVisuals
 * releases every effect, returns the explosion's sort order to the view's pool and reattaches any
 * resource found at the same position.
 */
using Frontend.View.Camera;
using Frontend.View.Combat.Effects;
using Frontend.View.TerrainDecalSystem;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Scene;
using SimulationShared.Combat;
using System;
using System.Collections.Generic;

namespace Frontend.View.Combat.VisEntities
{
	public class VisUnitStructure : VisUnit
	{
		/// <summary>
		/// Keyed by impact locator index, so each locator has at most one small explosion at a
		/// time.
		/// </summary>
		private Dictionary<int, VisEffect> m_SmallExplosions = new Dictionary<int, VisEffect>();

		private VisEffect m_ExplosionEffect;

		private UnitShake m_ShakeEffect;

		private VisEffect m_ResourceFieldEffect;

		private TerrainDecal m_ResourceFieldDecal;

		private VisMesh<CombatView> m_ResourceFieldMesh;

		public VisUnitStructure(CombatView _view, SimulationShared.Combat.CombatEntity _combatEntity) : base(_view, _combatEntity, Vector3.Zero, false)
		{
		}

		public override void InitVisuals()
		{
			base.InitVisuals();
			this.PositionWorldChanged += new Changed(this.OnPositionWorldChanged);
			if (this.CombatEntity.MDUnit.Id == GameStaticData.EUnitType.BLDSpeedupProduction)
			{
				// Picks one speed-up field variant at random from the configured list.
				GameStaticData.MDTerrainObject mDTerrainObject = GameStaticData.MDMain.Instance.Base.SpeedupField[this.RNDInt.Next(GameStaticData.MDMain.Instance.Base.SpeedupField.Length)];
				GameStaticData.MDMeshInfo mesh;
				if (mDTerrainObject.Mesh != null && mDTerrainObject.Mesh.TryGetMeshByAssetType(GameStaticData.EAssetType.None, GameStaticData.EMeshState.Default, out mesh))
				{
					this.m_ResourceFieldMesh = new VisMesh<CombatView>(this.View, this.PositionWorld);
					this.m_ResourceFieldMesh.SetMesh(mesh, 0);
				}
				if (!string.IsNullOrEmpty(mDTerrainObject.Effect) && this.m_ResourceFieldEffect == null)
				{
					this.m_ResourceFieldEffect = new VisEffect(this.View.Scene, this.View.SoundScene, mDTerrainObject.Effect, this.Node, 0, false);
					this.m_ResourceFieldEffect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0f, 0f, null);
				}
				if (!string.IsNullOrEmpty(mDTerrainObject.Decal))
				{
					this.m_ResourceFieldDecal = new TerrainDecal(this.View.MainDecalSystem, this.View, this.Node, mDTerrainObject.Decal, TerrainDecalSortOrder.Ground, false);
					this.m_ResourceFieldDecal.SetInstanceData(TerrainDecal.InstanceDataShadow);
				}
			}
		}

		public override void DisposeVisuals()
		{
			this.PositionWorldChanged -= new Changed(this.OnPositionWorldChanged);
			foreach (VisEffect current in this.m_SmallExplosions.Values)
			{
				current.Dispose();
			}
			this.m_SmallExplosions.Clear();
			if (this.m_ExplosionEffect != null)
			{
				// The sort order taken from the pool in Die is given back before the effect is
				// disposed.
				this.View.ExplosionSortOrderPool.ReleaseSortOrder(this.m_ExplosionEffect.BaseSortOrder);
				this.m_ExplosionEffect.Dispose();
				this.m_ExplosionEffect = null;
			}
			// Reattaches any resource found at this building's position as the building's visuals
			// go away.
			VisResource resourceByPosition = this.View.GetResourceByPosition(this.PositionWorld);
			if (resourceByPosition != null)
			{
				resourceByPosition.Attach();
			}
			if (this.m_ShakeEffect != null)
			{
				this.m_ShakeEffect.Dispose();
				this.m_ShakeEffect = null;
			}
			if (this.m_ResourceFieldEffect != null)
			{
				this.m_ResourceFieldEffect.Dispose();
				this.m_ResourceFieldEffect = null;
			}
			if (this.m_ResourceFieldDecal != null)
			{
				this.m_ResourceFieldDecal.Dispose();
				this.m_ResourceFieldDecal = null;
			}
			if (this.m_ResourceFieldMesh != null)
			{
				this.m_ResourceFieldMesh.Dispose();
				this.m_ResourceFieldMesh = null;
			}
			base.DisposeVisuals();
		}

		/// <summary>
		/// Removes the speed-up field visuals before the base death preparation runs.
		/// </summary>
		protected override void PrepareDie()
		{
			if (this.m_ResourceFieldEffect != null)
			{
				this.m_ResourceFieldEffect.Dispose();
				this.m_ResourceFieldEffect = null;
			}
			if (this.m_ResourceFieldDecal != null)
			{
				this.m_ResourceFieldDecal.Dispose();
				this.m_ResourceFieldDecal = null;
			}
			if (this.m_ResourceFieldMesh != null)
			{
				this.m_ResourceFieldMesh.Dispose();
				this.m_ResourceFieldMesh = null;
			}
			base.PrepareDie();
		}

		public override void Die(float _timeOffset = 0f)
		{
			this.PrepareDie();
			VisRuin visRuin = new VisRuin(this.View, this.Shape, this.PositionWorld);
			this.View.AddRuin(visRuin);
			foreach (VisEffect current in this.m_SmallExplosions.Values)
			{
				current.Dispose();
			}
			this.m_SmallExplosions.Clear();
			string effectName = "";
			// The nuclear power plant uses its own die effect. Other buildings pick a random
			// explosion for their shape, taking the low variant list once the headquarters is
			// destroyed.
			if (this.CombatEntity.MDUnit.Id == GameStaticData.EUnitType.BLDNuclearPowerPlant)
			{
				effectName = this.CombatEntity.MDUnit.Visuals.Effects.DieEffect;
			}
			else
			{
				GameStaticData.MDCombatShapeEffects shapeEffects = GameStaticData.MDMain.Instance.Combat.EffectsShape.GetByKey(this.Shape);
				string[] explosions = this.View.IsHeadquartersDestroyed ? shapeEffects.ExplosionsLow : shapeEffects.Explosions;
				int explosionIndex = this.RND.Next(0, explosions.Length);
				effectName = explosions[explosionIndex];
			}
			// The sort order is taken from the view's pool and released in DisposeVisuals.
			this.m_ExplosionEffect = new VisEffect(this.View.Scene, this.View.SoundScene, effectName, new List<SyraLin.Scene.Node>
			{
				this.GridNode,
				this.MeshNode
			}, this.View.ExplosionSortOrderPool.GetNextFreeSortOrder(), false);
			// When the explosion phase ends, the building disposes itself unless it is already
			// disposed.
			this.m_ExplosionEffect.PlayPhase(CRCs.Effect.PhasePrepare, 0f, _timeOffset, delegate(bool _bIsRollback)
			{
				if (!this.IsDisposed)
				{
					this.Dispose();
				}
			});
		}

		protected override void OnStateChanged(SimulationShared.Combat.CombatEntity _entity)
		{
			base.OnStateChanged(_entity);
			// The base handler may have cleared CombatEntity, so stop here before reading it.
			if (this.CombatEntity == null)
			{
				return;
			}
			if (this.CombatEntity.State == SimulationShared.Combat.CombatEntity.EUnitState.Destroyed)
			{
				if (!this.View.IsHeadquartersDestroyed)
				{
					this.View.Camera.AddDriver(new VisCameraDriverShake(0.5f, 0.5f, 0.02f), float.MinValue);
				}
			}
		}

		protected override void OnHitpointsChanged(SimulationShared.Combat.CombatEntity _entity)
		{
			base.OnHitpointsChanged(_entity);
			float hitpointRatio = (float)this.CombatEntity.HitpointsCurrent / (float)this.CombatEntity.HitpointsMax;
			// For example, 25 of 100 hitpoints gives 0.25. After that, each change has a 1 in 5
			// chance of an explosion at a random locator that has none.
			if (hitpointRatio < 0.3 && this.CombatEntity.State != SimulationShared.Combat.CombatEntity.EUnitState.Destroyed)
			{
				List<uint> impact = this.MDMeshInfo.Locators.Impact;
				if (impact.Count > 0)
				{
					int idx = this.RNDInt.Next(impact.Count);
					if (this.RNDInt.Next(5) == 0 && !this.m_SmallExplosions.ContainsKey(idx))
					{
						SyraLin.Draw.Node node = new SyraLin.Draw.Node(this.View.Scene, new LocatorNodeLink(this.MeshNode, impact[idx]), true);
						VisEffect effect = new VisEffect(this.View.Scene, this.View.SoundScene, GameStaticData.MDMain.Instance.Combat.Effects.ImpactExplosions[this.RNDInt.Next(GameStaticData.MDMain.Instance.Combat.Effects.ImpactExplosions.Length)], node, 0, false);
						effect.PlayPhase(CRCs.Effect.PhasePrepare, 0f, 0f, delegate(bool _bIsRollback)
						{
							effect.Dispose();
							this.m_SmallExplosions.Remove(idx);
						});
						// The completion callback disposes the effect and frees this locator index
						// for a later explosion.
						this.m_SmallExplosions.Add(idx, effect);
					}
				}
			}
		}

		public override void PlayHitAnimationOnce()
		{
			base.PlayHitAnimationOnce();
			// Only one shake runs at a time; a new one starts after the previous one is disposed.
			if (this.m_ShakeEffect == null || this.m_ShakeEffect.IsDisposed)
			{
				this.m_ShakeEffect = new UnitShake(this.View, this, 0.3f, 0.05f, 0.05f);
				this.View.AddViewEffect(this.m_ShakeEffect, 0f);
			}
		}

		public override void CalculateAssetSetIndex()
		{
			// The nuclear power plant always uses asset set 0, bypassing the base calculation.
			if (this.CombatEntity.MDUnit.Id == GameStaticData.EUnitType.BLDNuclearPowerPlant)
			{
				this.AssetSetIndex = 0;
			}
			else
			{
				base.CalculateAssetSetIndex();
			}
		}

		private void OnPositionWorldChanged()
		{
			if (this.m_ResourceFieldMesh != null)
			{
				this.m_ResourceFieldMesh.PositionWorld = this.PositionWorld;
			}
		}
	}
}
