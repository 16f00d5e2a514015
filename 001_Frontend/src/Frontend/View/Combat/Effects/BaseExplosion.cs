/*
 * Plays the destruction of a base. It shakes the camera and removes shooting animations from live
 * units. Defense-side units, and every unit still alive in the graveyard collection, die after a
 * delay that grows with their distance from the headquarters, so the deaths ripple outward. A
 * shockwave effect is then started at the headquarters grid node, and this effect disposes itself
 * when that effect's prepare phase ends.
 */
using System.Collections.Generic;
using Frontend.View.Camera;
using System;
using Frontend.View.Combat.VisEntities;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Scene;


namespace Frontend.View.Combat.Effects
{
	public class BaseExplosion : ViewEffect<CombatView>
	{
		private VisEffect m_ShockwaveEffect = null;
		
		public BaseExplosion(CombatView _view, VisEntity _headquarters, IEnumerable<VisEntity> _entities, IEnumerable<VisObject> _entitiesGraveyard)
			: base (_view)
		{
			// Add camera shake
			this.View.Camera.AddDriver(new VisCameraDriverShake(2.0f, 1.25f, 0.04f), float.MinValue);
			
			// Turns a distance into a death delay: a unit 38 units from the headquarters gets 38 ×
			// (1/19) = 2, and one at 19 units gets 1.
			const float distanceToSpeed = 1.0f/(19.0f);
			
			// Making all units die
			foreach (var entity in _entities)
			{
				switch(entity.Type)
				{
					case EEntityType.Unit:
					case EEntityType.Wall:
					{
						var visUnit = entity as VisUnit;
						// Units that are already dying are skipped so their death is not started
						// again. Shooting animations are removed on both sides, but only defense
						// units are made to die here.
						if (visUnit != null && !visUnit.IsDying)
						{
							visUnit.RemoveShootingAnimations();

							if(visUnit.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								var startDelay = Vector3.Distance(entity.PositionWorld, _headquarters.PositionWorld);
								visUnit.DieDelayed(startDelay * distanceToSpeed);
							}
						}
						break;
					}

					case EEntityType.UnitFormation:
					{
						// Formations have no IsDying check, so any defense formation gets
						// DieDelayed.
						var visUnit = entity as VisUnitFormation;
						if (visUnit != null)
						{
							visUnit.RemoveShootingAnimations();
						
							if(visUnit.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								var startDelay = Vector3.Distance(entity.PositionWorld, _headquarters.PositionWorld);
								visUnit.DieDelayed(startDelay * distanceToSpeed);
							}
						}
						break;
					}
				}
			}

			// Graveyard entries are not filtered by side. Each one is cast to VisEntity, and
			// disposed or dying ones are skipped.
			foreach (var visUnit_ in _entitiesGraveyard)
			{
				VisEntity visEntity = visUnit_ as VisEntity;
				switch(visEntity.Type)
				{
					case EEntityType.Unit:
					case EEntityType.Wall:
					{
						var visUnit = visEntity as VisUnit;
						if (!visUnit.IsDying && !visUnit.IsDisposed)
						{
							var startDelay = Vector3.Distance(visEntity.PositionWorld, _headquarters.PositionWorld);
							visUnit.DieDelayed(startDelay * distanceToSpeed);
						}
						break;
					}
					
					case EEntityType.UnitFormation:
					{
						var visUnit = visEntity as VisUnitFormation;
						if (!visUnit.IsDying && !visUnit.IsDisposed)
						{
							var startDelay = Vector3.Distance(visEntity.PositionWorld, _headquarters.PositionWorld);
							visUnit.DieDelayed(startDelay * distanceToSpeed);
						}
						break;
					}
				}
			}
			
			// Initialize effect
			m_ShockwaveEffect = new VisEffect(this.View.Scene, this.View.SoundScene, 
				MDMain.Instance.Combat.Effects.Shockwave,
				new List<Node>{_headquarters.GridNode}, 0, false);
			// The completion callback disposes this effect, which in turn disposes the shockwave
			// through Dispose below.
			m_ShockwaveEffect.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, (bool _bIsRollback) => { Dispose(); });
			
			// Adapt combat UI depending on mode
			switch(this.View.CombatMode)
			{
				case ECombatMode.Attack:
					this.View.UI.HideCombatUI();
					break;
				// Replay keeps the combat UI visible; only Attack and Spectate hide it.
				case ECombatMode.Replay:
					break;
				case ECombatMode.Spectate:
					this.View.UI.HideCombatUI();
					break;
				default:
					break;
			}

			Application.Instance.MainUI.UpdateMainWindow();
		}
		
		public override void Dispose()
		{
			// Clearing the field makes a second Dispose call skip the shockwave.
			if (m_ShockwaveEffect != null)
			{
				m_ShockwaveEffect.Dispose();
				m_ShockwaveEffect = null;
			}
			
			base.Dispose();
		}
	}
}
