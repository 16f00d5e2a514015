/*
 * Visual for infantry units. Non-formation units with a movement sound get a loop on the grid
 * node. Its Speed parameter follows the entity's speed as a fraction of its configured speed, and
 * state changes stop it, zero it or restore it. Destruction plays a death sound with a Gender
 * parameter taken from IsMaleUnit. Die combines an optional die animation, which ends by adding an
 * infantry die view effect, with an optional die effect, and disposes directly only when neither
 * applies.
 */
using System;

using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Draw;
using SyraLin.Sound;

using SimulationShared.Combat;

using GameStaticData;
using Node = SyraLin.Sound.Node;


namespace Frontend.View.Combat.VisEntities
{

	public class VisUnitInfantry : VisUnit
	{

		/// <summary>
		/// Created only for non-formation units whose movement sound has a valid identifier; each
		/// user checks it for null.
		/// </summary>
		private Node m_MoveSoundNode;

		/// <summary>
		/// The loop's speed parameter; it is set to 0 on load, on a temporary disable and on
		/// disposal.
		/// </summary>
		private readonly string s_SpeedParameterName="Speed";

		public VisUnitInfantry(CombatView _view,CombatEntity _combatEntity, Vector3 _positionWorldOffset, bool _bIsFormationUnit=false)
			: base(_view,_combatEntity,_positionWorldOffset, _bIsFormationUnit)
		{
			if(!_bIsFormationUnit)
			{
				Identifier _moveSoundIdentifier= Frontend.Sound.AudioEvents.GetIdentifier(CombatEntity.MDUnit.Visuals.MovementSound);
				if(_moveSoundIdentifier!=Identifier.Invalid)
				{
					m_MoveSoundNode=new SyraLin.Sound.Node(View.SoundScene,new DefaultNodeLink(GridNode),SyraLin.Sound.Node.EStopMode.KeyOff,SyraLin.Sound.Node.EStoppedBehavior.Release);
					m_MoveSoundNode.Load(_moveSoundIdentifier, (_n)=>
					{
						//Always init any loop with 0 to avoid a sudden spike in the beginning (eg initial engine acceleration noise for vehicle)
						_n.SetParameter(s_SpeedParameterName,0);
						_n.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);
					});
					GridNode.AddAction(m_MoveSoundNode);
					// Subscribed only when the sound node exists; Dispose unsubscribes in every
					// case, and removing a handler that was never added is a no-op for C# events.
					CombatEntity.SpeedChanged+=OnSpeedChanged;
				}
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
				else if(_entity.State==CombatEntity.EUnitState.TemporaryDisabled)
				{
					m_MoveSoundNode.SetParameter(s_SpeedParameterName,0);
				}
				else if(_entity.State==CombatEntity.EUnitState.Active)
				{
					// A return to Active restores the real speed after a temporary disable set it
					// to 0.
					OnSpeedChanged(CombatEntity);
				}
			}
			if(_entity.State==CombatEntity.EUnitState.Destroyed)
			{
				float _gender= 0;
				if(IsMaleUnit==true)
				{
					// Gender is sent as 1 for male units and 0 otherwise.
					_gender= 1;
				}
				Application.Instance.PlaySoundOnce(Frontend.Sound.AudioEvents.inf_die, PositionWorld, new System.Collections.Generic.Dictionary<string, float>  {{"Gender" ,_gender}});
			}
		}

		public bool IsMaleUnit
		{
			get
			{
				// The five listed types return false; every other unit type counts as male.
				switch(MDUnit.Type)
				{
					case EUnitType.OFFInfVsInf:
					case EUnitType.DEFInfVsInfStationary:
					case EUnitType.DEFInfVsInfMobile:
					case EUnitType.DEFInfVsInfStationaryBasic:
					case EUnitType.DEFInfVsInfMobileBasic:	return false;
				}
				return true;
			}
		}

		public override void Dispose()
		{
			if(CombatEntity!=null)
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
				m_MoveSoundNode.SetParameter(s_SpeedParameterName,0);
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

		private void OnSpeedChanged(CombatEntity _entity)
		{
			if(m_MoveSoundNode==null)
			{
				return;
			}
			// For example, Speed 30 with an IntMovementSpeed of 60 sends 0.5 to the loop.
			float moveFactor=((float)_entity.Speed) / _entity.MDUnit.IntMovementSpeed;
			m_MoveSoundNode.SetParameter(s_SpeedParameterName,moveFactor);
		}
		public override void Die(float _timeOffset=0)
		{
			bool _bNodeDispose=true;
			if(CombatEntity.MDUnit.Visuals.UseDieAnimation && SkeletonAnimationAction!=null)
			{
				if(SkeletonAnimationAction.AnimationData!=null)
				{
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

				m_EffectDie=new VisEffect(View.Scene,View.SoundScene,CombatEntity.MDUnit.Visuals.Effects.DieEffect,
				                          new System.Collections.Generic.List<SyraLin.Scene.Node>(){GridNode,MeshNode},View.ExplosionSortOrderPool.GetNextFreeSortOrder(),false);
				m_EffectDie.PlayPhase(CRCs.Effect.PhasePrepare, 0, _timeOffset, delegate(bool _bIsRollback)
				{ 
					View.ExplosionSortOrderPool.ReleaseSortOrder(m_EffectDie.BaseSortOrder);
					// When a die animation is used, the animation's end handles the unit, so this
					// callback disposes only when there is no animation.
					if(!CombatEntity.MDUnit.Visuals.UseDieAnimation || SkeletonAnimationAction==null)
					{
						if(!IsDisposed)
						{
							Dispose();
						}
					}
				});
			    _bNodeDispose=false;
			}
			// Disposes immediately only when neither the animation nor the effect took over the
			// unit's end.
			if(_bNodeDispose && !IsDisposed)
			{
				Dispose();
			}
			IsDying=true;
		}
		private void OnDieAnimationloaded(object sender, EventArgs e)
		{
			SkeletonAnimationAction.OnAnimationLoaded-=OnDieAnimationloaded;
			int dieAnimationID=m_RNDInt.Next(CRCs.Animation.Die.Count);
			PrepareDie();
			SyraLin.Skeletalanimation.PlayOnceAnimationBlendTreeNode _play=new SyraLin.Skeletalanimation.PlayOnceAnimationBlendTreeNode(SkeletonAnimationAction.AnimationData,CRCs.Animation.Die[dieAnimationID],m_AnimationTimer,m_AnimationTimer.GetTime());
			SyraLin.Skeletalanimation.AnimationEventBlendTreeNode _event=new SyraLin.Skeletalanimation.AnimationEventBlendTreeNode(_play,1, (MeshNode as AnimatedMeshNode).CreateAnimationSceneEvent(()=>
		    {
                 // At the animation event the unit is handed to a UnitInfantryDie view effect
                 // instead of being disposed here.
                 View.AddViewEffect(new Frontend.View.Combat.Effects.UnitInfantryDie(View,this,2,View.GridResolution.Y));
            }),true);
			SkeletonAnimationAction.SetBlendTree(_event);
		}
	}
}
