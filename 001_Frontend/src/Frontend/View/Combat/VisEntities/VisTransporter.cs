/*
 * Draws the evacuation transporter, an entity built from a world position rather than a combat
 * entity. The constructor sets the position, zeroes pickup progress and builds the visuals at
 * once. Those visuals are the mesh for the attacker asset type, a looping rotor effect on each
 * rotor locator, and an animation blend tree. The tree is built now, or once the skeleton
 * animation has loaded. Pickup animation is driven by the public AnimationPickupProgress, which
 * the tree reads through GetPickupProgress instead of a timer.
 */
using System.Collections.Generic;
using GameStaticData;
using SyraLin.Control;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Skeletalanimation;
using SyraLin.Sound;
using SimulationShared;
using SimulationShared.Combat;


namespace Frontend.View.Combat.VisEntities
{
	public class VisTransporter : VisEntity
	{
		private ComplexAnimationBlendTreeNode m_AnimationLanding;
		private ControllerAnimationBlendTreeNode m_AnimationPickup ;


		public float AnimationPickupProgress{get;set;}
		/// <summary>
		/// Filled with one effect per rotor locator by InitVisuals and disposed by DisposeVisuals.
		/// </summary>
		public List<VisEffect> m_RotorEffects=new List<VisEffect>();


		public VisTransporter(CombatView _view, Vector3 _worldPosition) : base(EEntityType.EvacuationTransporter, _view)
		{
			PositionWorld=_worldPosition;
			AnimationPickupProgress=0;
			InitVisuals();
		}
		public override void InitVisuals()
		{
			base.InitVisuals();

			MDMeshInfo _mdMesh;
			if(MDMain.Instance.Combat.EvacuationTransporter.TryGetMeshByAssetType(View.AssetTypeAttacker,EMeshState.Default,out _mdMesh))
			{
				SetMesh(_mdMesh);
			}
			if(SkeletonAnimationAction!=null)
			{
				if(SkeletonAnimationAction.IsReady)
				{
					CreateAnimationBlendTree();
				}
				else
				{
					// The blend tree needs loaded animation data, so when it is not ready,
					// building it waits for the load event.
					SkeletonAnimationAction.OnAnimationLoaded+=( _s, _e)=>
					{
						CreateAnimationBlendTree();
					};
				}
			}
			if(MDMeshInfo.Locators.Rotors.Count>0)
			{
				VisEffect _rotorEffect;
				foreach(uint rotor in MDMeshInfo.Locators.Rotors)
				{	
					_rotorEffect=new VisEffect(View.Scene,View.SoundScene,MDMain.Instance.Combat.Effects.RotorBanana,new LocatorNodeLink(MeshNode, rotor),false,0,false);
					_rotorEffect.SchedulePhase(CRCs.Effect.PhasePrepare,int.MaxValue,0,0);
					m_RotorEffects.Add(_rotorEffect);
				}
			}
		}
		public override void DisposeVisuals()
		{
			if(m_RotorEffects!=null)
			{
				foreach(VisEffect rotor in m_RotorEffects)
				{
					rotor.Dispose();
				}
			}
			// The list is nulled after its effects are disposed, and the null check above lets a
			// second call skip the loop.
			m_RotorEffects=null;

			base.DisposeVisuals();
		}

		private float  GetPickupProgress()
		{
			return AnimationPickupProgress;
		}

		private void CreateAnimationBlendTree()
		{
			TimedAnimationBlendTreeNode _idle=new TimedAnimationBlendTreeNode(SkeletonAnimationData,CRCs.Animation.Move,View.Scene.Timer,View.Scene.Timer.GetTime());
			TimedAnimationBlendTreeNode _attack=new TimedAnimationBlendTreeNode(SkeletonAnimationData,CRCs.Animation.AttackRef,View.Scene.Timer,View.Scene.Timer.GetTime());
			// Unlike the timed nodes, this node takes its position from the GetPickupProgress
			// delegate, so it follows AnimationPickupProgress as callers set it.
			m_AnimationPickup=new ControllerAnimationBlendTreeNode(SkeletonAnimationData, CRCs.Animation.Pickup, GetPickupProgress);
			m_AnimationLanding=new ComplexAnimationBlendTreeNode(SkeletonAnimationData,CRCs.Animation.Landing,View.Scene.Timer);
			// The nodes are combined in nested pairs: attack with (move with (landing with
			// pickup)); the root is set on the animation action.
			MultiplyBlendTreeNode _landing=new MultiplyBlendTreeNode(m_AnimationLanding, m_AnimationPickup);
			MultiplyBlendTreeNode _idleLanding=new MultiplyBlendTreeNode(_idle, _landing);
			MultiplyBlendTreeNode _blendTree=new MultiplyBlendTreeNode(_attack, _idleLanding);
			SkeletonAnimationAction.SetBlendTree(_blendTree);
		}
	}
}
