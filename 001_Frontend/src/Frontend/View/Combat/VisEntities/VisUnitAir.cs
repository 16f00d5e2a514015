/*
 * Visual for air units. It lifts the unit above the grid by placement layer and puts a rotor
 * effect on each rotor locator. A movement sound loop plays on the grid node until the unit waits
 * for evacuation or is destroyed. Low-air units also tilt with speed. Die has its own path only
 * for OFFAirVsVeh: a die animation and/or a die effect with a random phase, with disposal deferred
 * to whichever runs; other types use the base Die. Dispose, StopAllSounds and the dying paths
 * share DisposeMoveSoundNode, which nulls the node so repeated calls do nothing.
 */
using System;
using System.Collections.Generic;

using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Draw;
using SyraLin.Sound;

using SimulationShared.Combat;

using GameStaticData;
using SyraLin.Control;
using Node = SyraLin.Sound.Node;


namespace Frontend.View.Combat.VisEntities
{

	public class VisUnitAir : VisUnit
	{

		/// <summary>
		/// Filled by InitVisuals and cleared, not nulled, by DisposeVisuals, so visuals can be
		/// built again into the same list.
		/// </summary>
		public List<VisEffect> m_RotorEffects=new List<VisEffect>();


		/// <summary>
		/// Rotation at construction; OnSpeedChanged always tilts relative to it, so successive
		/// speed changes do not add up.
		/// </summary>
		private Quaternion m_InitialRotation;

		private Node m_MoveSoundNode;


		public VisUnitAir(CombatView _view, CombatEntity _combatEntity) : base(_view,_combatEntity,Vector3.Zero)
		{
			if(CombatEntity.MDUnit.PlacementLayer==EPlacementLayer.LowAir)
			{
				// Only low-air units subscribe; Dispose tests the same layer, so it unsubscribes
				// exactly when a subscription was made.
				CombatEntity.SpeedChanged+=OnSpeedChanged;
			}
			m_InitialRotation = Rotation;
			Identifier _moveSoundIdentifier= Frontend.Sound.AudioEvents.GetIdentifier(CombatEntity.MDUnit.Visuals.MovementSound);
			if(_moveSoundIdentifier!=Identifier.Invalid)
			{
				m_MoveSoundNode=new SyraLin.Sound.Node(View.SoundScene,new DefaultNodeLink(GridNode),SyraLin.Sound.Node.EStopMode.KeyOff,SyraLin.Sound.Node.EStoppedBehavior.Release);
				// Playback starts in the load callback, once the sound data is available.
				m_MoveSoundNode.Load(_moveSoundIdentifier, (_n)=>
				{
					_n.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);
				});
				GridNode.AddAction(m_MoveSoundNode);
			}
		}
		protected override void OnStateChanged(CombatEntity _entity)
		{
			base.OnStateChanged(_entity);
			if(m_MoveSoundNode!=null)
			{
				if(_entity.State==CombatEntity.EUnitState.WaitingForEvac|| _entity.State==CombatEntity.EUnitState.Destroyed)
				{
					m_MoveSoundNode.Stop(SyraLin.Sound.Node.EStopMode.KeyOff);
				}
			}
		}

		public override void Dispose()
		{
			if(CombatEntity.MDUnit.PlacementLayer==EPlacementLayer.LowAir)
			{
				CombatEntity.SpeedChanged-=OnSpeedChanged;
			}
			DisposeMoveSoundNode();

			base.Dispose();
		}

		private void DisposeMoveSoundNode()
		{
			if(m_MoveSoundNode!=null)
			{
				GridNode.RemoveAction(m_MoveSoundNode);
				m_MoveSoundNode.Stop(SyraLin.Sound.Node.EStopMode.Immediate);
				m_MoveSoundNode.Dispose(true);
				m_MoveSoundNode=null;
			}
		}

		public override void StopAllSounds()
		{
			base.StopAllSounds();
			DisposeMoveSoundNode();
		}
		public override void DisposeVisuals()
		{
			foreach(VisEffect effect in m_RotorEffects)
			{
				effect.Dispose();
			}
			m_RotorEffects.Clear();

			base.DisposeVisuals();
		}

		public override void InitVisuals()
		{
			base.InitVisuals();

			switch(CombatEntity.MDUnit.PlacementLayer)
			{
				// The unit is raised by 1.5 grid resolutions for low air and 2 for high air; any
				// other layer gets no offset.
				case EPlacementLayer.LowAir: PositionWorldOffset += new Vector3(0, 1.5f, 0) * View.GridResolution; break;
				case EPlacementLayer.HighAir: PositionWorldOffset += new Vector3(0, 2, 0) * View.GridResolution; break;
			}
			// Rotor effects need both rotor locators on the mesh and a rotor effect name in the
			// unit data.
			if(MDMeshInfo.Locators.Rotors.Count>0 && (!string.IsNullOrEmpty(CombatEntity.MDUnit.Visuals.Effects.RotorEffect)))
			{
				VisEffect _rotorEffect;
				foreach(uint rotor in MDMeshInfo.Locators.Rotors)
				{
					_rotorEffect=new VisEffect(View.Scene,View.SoundScene,CombatEntity.MDUnit.Visuals.Effects.RotorEffect,new LocatorNodeLink(MeshNode, rotor),false,0,false);
					_rotorEffect.SchedulePhase(CRCs.Effect.PhasePrepare,int.MaxValue,0,0);
					m_RotorEffects.Add(_rotorEffect);
				}
			}


		}
		public override void Die(float _timeOffset=0)
		{
			if(CombatEntity.MDUnit.Id==EUnitType.OFFAirVsVeh)
			{
				// Stays true only when neither a die animation nor a die effect will dispose the
				// unit later; in that case the unit is disposed at once.
				bool _bNodeDispose=true;
				if(CombatEntity.MDUnit.Visuals.UseDieAnimation && SkeletonAnimationAction!=null)
				{
					if(SkeletonAnimationAction.AnimationData!=null)
					{
						// With animation data already present the handler runs directly; otherwise
						// it runs from the load event and unsubscribes itself.
						OnDieAnimationloaded(null,new EventArgs());
					}
					else
					{
						SkeletonAnimationAction.OnAnimationLoaded+=OnDieAnimationloaded;
					}
					_bNodeDispose=false;

				}
				if(m_IsFormationUnit==false && CombatEntity.MDUnit.Visuals.Effects!=null && !string.IsNullOrEmpty(CombatEntity.MDUnit.Visuals.Effects.DieEffect))
				{
					PrepareDie();
					uint[] phase=new uint[]{ CRCs.Effect.PhasePrepare,CRCs.Effect.PhasePerform,CRCs.Effect.PhaseImpact };

					m_EffectDie=new VisEffect(View.Scene,View.SoundScene,CombatEntity.MDUnit.Visuals.Effects.DieEffect,
					                          new List<SyraLin.Scene.Node>(){Node,MeshNode},View.ExplosionSortOrderPool.GetNextFreeSortOrder(),false);
					// Next(3) indexes the three-entry phase array to pick one phase; when it ends,
					// the sort order goes back to the pool and the unit is disposed if it is not
					// already.
					m_EffectDie.PlayPhase(phase[RNDInt.Next(3)], 0, _timeOffset, delegate(bool _bIsRollback)
					{ 
						View.ExplosionSortOrderPool.ReleaseSortOrder(m_EffectDie.BaseSortOrder);
						if(!IsDisposed)
						{
							Dispose();
						}
					});
					_bNodeDispose=false;
				}
				if(_bNodeDispose)
				{
					Dispose();
				}
				IsDying=true;
			}
			else
			{
				base.Die(_timeOffset);
			}
		}

		private void OnDieAnimationloaded(object sender, EventArgs e)
		{
			SkeletonAnimationAction.OnAnimationLoaded-=OnDieAnimationloaded;
			// A die animation is picked at random; the event node wraps the play-once node, and
			// its scene event disposes the unit unless it is already disposed.
			int dieAnimationID=m_RNDInt.Next(CRCs.Animation.Die.Count);
			PrepareDie();
			SyraLin.Skeletalanimation.PlayOnceAnimationBlendTreeNode _play=new SyraLin.Skeletalanimation.PlayOnceAnimationBlendTreeNode(SkeletonAnimationAction.AnimationData,CRCs.Animation.Die[dieAnimationID],m_AnimationTimer,m_AnimationTimer.GetTime());
			SyraLin.Skeletalanimation.AnimationEventBlendTreeNode _event=new SyraLin.Skeletalanimation.AnimationEventBlendTreeNode(_play,1, (MeshNode as AnimatedMeshNode).CreateAnimationSceneEvent(()=>
		    {
                if(!IsDisposed)
                {
                    Dispose();
                }
            }),true);
			SkeletonAnimationAction.SetBlendTree(_event);
		}

		private void OnSpeedChanged(CombatEntity _entity)
		{
			// moveFactor is current speed over configured speed; for example, speed 50 of 100
			// gives 0.5 and a tilt of -7.5 degrees about X, and full speed gives -15 degrees.
			float moveFactor=((float)CombatEntity.Speed) / CombatEntity.MDUnit.IntMovementSpeed;
			//Ideally this rotation would happen around center of mass, but the unit has an initial rotation and it is easier here to rotate
			//just the X coordinate since the unit does not pitch
			Rotation = m_InitialRotation * Quaternion.FromRotationX( MathTools.DegreesToRadians( moveFactor * -15.0f ) );
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
