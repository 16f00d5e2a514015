/*
 * Shows one combat projectile flying from a source unit to its target. The constructor can hang a
 * weapon projectile mesh on a locator of the source unit's mesh. Start then builds a source node
 * at that locator and a target node: a fixed world point for splash shots, or a jittered offset
 * from the nearest impact node for targeted shots. It creates the projectile effect between the
 * two nodes. OnNextFrame turns the combat controller's current step into progress, which the
 * effect's perform phase reads through GetProgress. When that phase ends, the impact effect and
 * hit animation play and the projectile disposes itself; Start disposes at once if it produced no
 * target node or no effect name.
 */
using System;
using System.Collections.Generic;
using Frontend.View.Combat.VisEntities;
using SyraLin.Base;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SimulationShared.Combat;
using SimulationShared.Combat.Math;
using GameStaticData;

namespace Frontend.View.Combat.VisEntities
{
	public class VisProjectile : VisEntity
	{
		/// <summary>
		/// Progress handed to the effect through GetProgress. It stays 0 until OnNextFrame sees a
		/// positive elapsed step.
		/// </summary>
		private float m_Progress;
		/// <summary>
		/// Combat step at which the flight begins. It is fractional when Start gets a time offset.
		/// </summary>
		private float m_StartStep;
		/// <summary>
		/// Flight length in combat steps, taken from the simulation's start and end steps.
		/// </summary>
		private float m_Duration;
		//Source
		private CombatProjectile m_CombatProjectile;
		private VisEffect m_ProjectileEffect;
		private VisUnit m_SourceUnit;
		
		//Target
		private VisEntity m_TargetEntity;
		private MDUnit m_TargetMDUnit;
		private string m_sImpactEffect;
		/// <summary>
		/// Set once the effect has played, so OnNextFrame does not play it again.
		/// </summary>
		private bool m_bProjectilesPlayed = false;
		private SyraLin.Scene.Node m_SourceNode;
		
		private SyraLin.Scene.Node m_TargetNode;
		private SyraLin.Scene.Node m_TargetNodeLocator;
		/// <summary>
		/// Kept so OnTargetEntityDisposed can pin the target node in world space after the target
		/// is gone.
		/// </summary>
		private INodeLink m_TargetNodeLocatorLink;
		
		/// <summary>
		/// Locator index on the source unit's mesh, used for the mesh parent, the source node and
		/// the muzzle flash.
		/// </summary>
		private uint m_Locator;
		
		private VisMesh<CombatView> m_Mesh;
		
		public VisProjectile(CombatView _view, VisUnit _visUnit, uint _locator) : base (EEntityType.Projectile, _view)
		{
			m_SourceUnit = _visUnit;
			m_Locator = _locator;
			
			// The mesh is only created when the weapon data defines a projectile; otherwise the
			// effect gets a null mesh node.
			if(m_SourceUnit.MDMeshInfoCombat.Weapon.Projectile != null)
			{
				m_Mesh = new VisMesh<CombatView>(_view, Vector3.Zero);
				m_Mesh.GridNode.ReparentNode(new LocatorNodeLink(m_SourceUnit.MeshNode, m_Locator));
				m_Mesh.SetMesh(m_SourceUnit.MDMeshInfoCombat.Weapon.Projectile.Mesh, 0);
			}
		}

		public void Start(CombatProjectile _combatProjectile, float _startTimeOffset = 0.0f)
		{
			m_CombatProjectile = _combatProjectile;
			// The offset in seconds becomes steps. Example: a 0.15 s offset at 0.05 s per step
			// with StartStep 10 gives 13.
			m_StartStep = _combatProjectile.StartStep + (float)(_startTimeOffset / MDMain.Instance.Combat.SecondsPerStep);
			m_Duration = _combatProjectile.EndStep - _combatProjectile.StartStep;
			
			m_TargetNode = null;
			
			string	sProjectileEffect = "";
			switch (_combatProjectile.Type)
			{
				case EProjectileType.Splash:
				{
					var splash = _combatProjectile as SplashProjectile;

					// Splash shots use a standalone node at the converted target position, and no
					// entity is tracked.
					m_TargetNode = new SyraLin.Draw.Node(View.Scene, null, true);
					m_TargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(View.ConvertSimulationPositionToWorldPosition(splash.TargetPosition))));

					sProjectileEffect = m_SourceUnit.MDMeshInfoCombat.Weapon.ProjectileEffect;
					m_sImpactEffect = m_SourceUnit.MDMeshInfoCombat.Weapon.ImpactEffect;
				}
				break;

				case EProjectileType.Targeted:
				{
					var targeted = _combatProjectile as TargetedProjectile;
					m_TargetEntity = View.GetEntityById(targeted.Target.SceneId);
					m_TargetMDUnit = targeted.Target.MDUnit;

					// Lets the projectile keep its target node if the target vanishes mid-flight.
					// The handler, or Dispose, unsubscribes.
					m_TargetEntity.Disposed += OnTargetEntityDisposed;
					sProjectileEffect = m_SourceUnit.MDMeshInfoCombat.Weapon.ProjectileEffect;
					m_sImpactEffect = m_SourceUnit.MDMeshInfoCombat.Weapon.ImpactEffect;

					switch (m_TargetEntity.Type)
					{
						case EEntityType.Unit:
						case EEntityType.Wall:
							// Units and walls pick the impact node nearest to the source. The hit
							// flag records whether the target's category matches the source's
							// preferred target category.
							m_TargetNodeLocator = (m_TargetEntity as VisUnit).GetNearestImpactNode(m_SourceUnit.PositionWorld, out m_TargetNodeLocatorLink);
							(m_TargetEntity as VisUnit).SetIsHitbyPreferredTarget(m_CombatProjectile.Source.MDUnit.TargetUnitCategory == targeted.Target.MDUnit.UnitCategory);
							break;

						case EEntityType.UnitFormation:
							// A formation first resolves its unit nearest to the source, then uses
							// that unit's impact node.
							VisUnit unitFormation = (m_TargetEntity as VisUnitFormation).GetNearestUnit(m_SourceUnit.PositionWorld);
							m_TargetNodeLocator = unitFormation.GetNearestImpactNode(m_SourceUnit.PositionWorld, out m_TargetNodeLocatorLink);
							unitFormation.SetIsHitbyPreferredTarget(m_CombatProjectile.Source.MDUnit.TargetUnitCategory == targeted.Target.MDUnit.UnitCategory);
							break;
					}
					// Without an impact node, m_TargetNode stays null and Start disposes below.
					if (m_TargetNodeLocator != null)
					{
						// Random jitter within ±0.25 on X and Z and ±0.1 on Y, drawn from the
						// source unit's RND, so hits spread around the impact node.
						Vector3 v = new Vector3(0.25f, 0.1f, 0.25f) * new Vector3((float)(m_SourceUnit.RND.NextDouble() * 2.0f - 1.0f), (float)(m_SourceUnit.RND.NextDouble() * 2.0f - 1.0f), (float)(m_SourceUnit.RND.NextDouble() * 2.0f - 1.0f));
						m_TargetNode = new SyraLin.Draw.Node(View.Scene, new DefaultNodeLink(m_TargetNodeLocator), true);
						m_TargetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(v)));
					}
				}
				break;
			}

			if (m_TargetNode != null && !String.IsNullOrEmpty(sProjectileEffect))
			{
				m_SourceNode = new SyraLin.Draw.Node(View.Scene, null, true);
				m_SourceNode.SetWorldCoordinates(new LocatorNodeLink(m_SourceUnit.MeshNode, m_Locator));
				
				SyraLin.Scene.Node projectileMeshNode = null;
				if(m_Mesh != null)
				{
					projectileMeshNode = m_Mesh.GridNode;
					// The mesh is detached from the source locator so the effect can move it as
					// the projectile node.
					projectileMeshNode.ReparentNode(null);
				}

				// Node order is source, target, then the projectile mesh, which may be null. The
				// sort order taken from the pool is handed back on impact and in Dispose.
				m_ProjectileEffect = new VisEffect(View.Scene, View.SoundScene, sProjectileEffect, 
				                                   new List<SyraLin.Scene.Node> { m_SourceNode, m_TargetNode, projectileMeshNode }, 
				                                   View.ProjectileSortOrderPool.GetNextFreeSortOrder(), false);
				m_ProjectileEffect.SetEffectParameter(CRCs.SoundNode, Crc32.FromString("Id"), VisEffect.EParameterType.SoundIdentifier, Frontend.Sound.AudioEvents.GetIdentifier(m_SourceUnit.MDMeshInfoCombat.Weapon.ProjectileSound));
				// A nonzero offset defers playing to OnNextFrame, once progress becomes positive.
				if (_startTimeOffset == 0.0f)
				{
					PlayEffect(m_ProjectileEffect);
					m_bProjectilesPlayed = true;
				}
			}
			else
			{
				// There is nothing to show: either no target node or no effect name.
				Dispose();
			}
		}
		
		public override void Dispose()
		{
			if (m_Mesh != null)
			{
				m_Mesh.Dispose();
				m_Mesh = null;
			}
			
			if (m_ProjectileEffect != null)
			{
				View.ProjectileSortOrderPool.ReleaseSortOrder(m_ProjectileEffect.BaseSortOrder);
				
				m_ProjectileEffect.Dispose();
				m_ProjectileEffect = null;
			}

			if (m_SourceNode != null)
			{
				m_SourceNode.RemoveFromScene();
				m_SourceNode = null;
			}

			if (m_TargetNode != null)
			{
				m_TargetNode.RemoveFromScene();
				m_TargetNode = null;
			}
			
			if (m_TargetNodeLocator != null)
			{
				m_TargetNodeLocator.RemoveFromScene();
				m_TargetNodeLocator = null;
			}
			
			m_SourceUnit = null;

			if (m_TargetEntity != null)
			{
				m_TargetEntity.Disposed -= OnTargetEntityDisposed;
				m_TargetEntity = null;
			}
			m_TargetEntity = null;
			m_CombatProjectile = null;

			base.Dispose();
		}
		
		/// <summary>
		/// Example: step 12, delta 0.5, start 10 and duration 4 give a clamped 2.5, so m_Progress
		/// becomes 2.5 / 4 = 0.625.
		/// </summary>
		public override void OnNextFrame(float _deltaTime)
		{
			float progress = MathTools.Clamp(View.CombatController.CurrentCombatStep + _deltaTime - m_StartStep, 0.0f, m_Duration);
			if (progress > 0.0f)
			{
				if (!m_bProjectilesPlayed) 
				{
					PlayEffect(m_ProjectileEffect);
					m_bProjectilesPlayed = true;
				}
				m_Progress = Math.Min(progress / m_Duration, m_Duration);
			}
		}
		
		private void PlayEffect(VisEffect _effect)
		{
  			// Muzzle flash at the same locator the projectile starts from.
  			m_SourceUnit.AddMuzzleFlashEffect(m_TargetMDUnit, m_Locator);
			
			// The perform phase follows GetProgress. The completion callback checks IsDisposed
			// because the projectile may already have been disposed.
			_effect.SchedulePhaseControlled(CRCs.Effect.PhasePerform, GetProgress, 1, 0.0f, 0.0f, _bIsRollback =>
			{
				if (!IsDisposed)
				{
					View.ProjectileSortOrderPool.ReleaseSortOrder(_effect.BaseSortOrder);
					View.AddProjectileImpactEffect(m_sImpactEffect, m_TargetNode);
					
					// The target's hit animation plays only if the target is still alive;
					// m_TargetEntity is null after the target is disposed.
					if (m_TargetEntity is VisUnit)
					{
						(m_TargetEntity as VisUnit).PlayHitAnimationOnce();
					}
					else if (m_TargetEntity is VisUnitFormation)
					{
						(m_TargetEntity as VisUnitFormation).PlayHitAnimationOnce();
					}
					
					// These are cleared before Dispose so the node just handed to the impact
					// effect is not removed from the scene.
					m_TargetNode = null;
					m_TargetNodeLocator = null;
						
					Dispose();
				}
			});
		}
		
		private float GetProgress()
		{
			return m_Progress;
		}

		/// <summary>
		/// Detaches the target node and places it from the stored locator link, so the projectile
		/// still has a landing point.
		/// </summary>
		private void OnTargetEntityDisposed(VisObject _param)
		{
			m_TargetEntity.Disposed -= OnTargetEntityDisposed;
			
			if (m_TargetNodeLocatorLink != null)
			{
				m_TargetNode.ReparentNode(null);
				m_TargetNode.SetWorldCoordinates(m_TargetNodeLocatorLink);
			}
			m_TargetEntity = null;
		}
	}
}
