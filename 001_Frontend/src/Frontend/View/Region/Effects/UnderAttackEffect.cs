/*
 * Shows that a region entity is under attack using an optional static looping effect on the given
 * node, several impact effects that loop at random offsets around that node, and a distant-combat
 * sound tied to the node. Delayed actions start the impacts after random delays below one second
 * so they do not fire in step, and OnNextFrame pumps these actions and drops the finished ones.
 * Each impact plays its prepare phase and, on completion, moves to a new random offset and plays
 * again until the effect is disposed. The sound's cameraZoom parameter is refreshed every frame.
 */
using SyraLin.Base;
using SyraLin.Draw;
using SyraLin.Scene;
using SyraLin.Math;
using System.Collections.Generic;
using Frontend.Sound;
using System;
using SyraLin.Sound;

namespace Frontend.View.Region.Effects
{
	public class UnderAttackEffect : ViewEffect<RegionView>
	{
		private VisEffect m_UnderAttack;
		private List<DelayedAction> m_Delayed = new List<DelayedAction>();
		private List<VisEffect> m_Impacts = new List<VisEffect>();
		private System.Random m_RND;

		private SyraLin.Sound.Node m_DistantCombatSoundNode;

		public UnderAttackEffect(RegionView _view, string _staticEffect, SyraLin.Scene.Node _node, int _amountOfParallelImpacts = 4) : base(_view)
		{
			if(!string.IsNullOrEmpty(_staticEffect))
			{
				m_UnderAttack = new VisEffect(View.Scene, View.SoundScene, _staticEffect, _node, 0, false);
				m_UnderAttack.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f);
			}

			m_RND = new System.Random(); 

			for(int i =0; i< _amountOfParallelImpacts; i++)
			{
				ITimer t = View.Scene.Timer;
				// Each impact gets its own delay between 0 and 1, so the loops start out of step.
				float delay = (float)m_RND.NextDouble() * 1.0f;
				DelayedAction d = new DelayedAction(t, delay, () =>
				{
					// Runs later from DelayedAction.Update, possibly after disposal, which is why
					// CreateImpactLoopEffect checks IsDisposed.
					CreateImpactLoopEffect(_node, GameStaticData.MDMain.Instance.Region.Effects.UnderAttackImpacts);
				});
				m_Delayed.Add(d);
			}

			m_DistantCombatSoundNode = new SyraLin.Sound.Node(View.SoundScene, new DefaultNodeLink(_node), SyraLin.Sound.Node.EStopMode.AllowFadeout, SyraLin.Sound.Node.EStoppedBehavior.DoNothing);
			m_DistantCombatSoundNode.Load(AudioEvents.env_combat_distant, n => n.Start(SyraLin.Sound.Node.EStartMode.DoNothingIfStarted), SyraLin.Sound.Node.ELoadBehavior.DontReplace);
            _node.AddAction(m_DistantCombatSoundNode);
		}

		public override void Dispose()
		{			
			if(m_Impacts != null)
			{
				foreach(VisEffect effect in m_Impacts)
				{
					effect.Dispose();
				}
				m_Impacts = null;
			}

			if(m_Delayed != null)
			{
				foreach(var t in m_Delayed)
				{
					t.Dispose();
				}
				
				m_Delayed = null;
			}

			if(m_UnderAttack != null)
			{
				m_UnderAttack.Dispose();
				m_UnderAttack = null;
			}

			if (m_DistantCombatSoundNode != null)
			{
				m_DistantCombatSoundNode.Stop();
				m_DistantCombatSoundNode = null;
			}

			base.Dispose();
		}

		public override void OnNextFrame(float _delta)
		{
			base.OnNextFrame(_delta);
		
			// Walks backwards so that RemoveAt does not skip the entry that follows; an action
			// whose Update returns false is dropped.
			for(int i = m_Delayed.Count -1; i >= 0; --i)
			{
				if(!m_Delayed[i].Update())
				{
					m_Delayed.RemoveAt(i);
				}
			}

			// The parameter is 1 minus the camera zoom factor.
			m_DistantCombatSoundNode.SetParameter("cameraZoom", 1.0f - View.Camera.ZoomFactor);
		}

		private void CreateImpactLoopEffect(SyraLin.Scene.Node _rootNode, string _impactEffect)
		{
			if(IsDisposed)
			{
				return;
			}

			// Each impact gets its own child node under the root, so it can be offset without
			// moving the root or the other impacts.
			SyraLin.Draw.Node dummy = new SyraLin.Draw.Node(View.Scene, new DefaultNodeLink(_rootNode), true);
			VisEffect v = new VisEffect(View.Scene, View.SoundScene, _impactEffect, new List<SyraLin.Scene.Node>(){dummy}, 0, false);
			RePosition(v, dummy);
			
			m_Impacts.Add(v);
		}
		
		private void RePosition(VisEffect _effect, SyraLin.Scene.Node _sourceNode)
		{
			if(IsDisposed)
			{
				return;
			}

			// Each axis is offset by up to half a grid cell either way; with a resolution of 10
			// the offset lies between -5 and 5.
			Vector3 v = new Vector3((float)(m_RND.NextDouble() * 2.0 - 1.0), (float)(m_RND.NextDouble() * 2.0 - 1.0), (float)(m_RND.NextDouble() * 2.0 - 1.0)) * View.GridResolution / 2.0f;

			_sourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(v)));
			// The completion callback calls RePosition again, which keeps the impact looping; the
			// IsDisposed check above ends the chain.
			_effect.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0.0f, isRollback =>
			{
				RePosition(_effect, _sourceNode);
			});
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
