/*
 * Plays a one-shot visual effect on a target node or on a source and target pair, taking a sort
 * order from a shared pool. Start schedules the prepare phase, and its callback disposes this
 * effect. Dispose then returns the sort order to the pool, disposes the visual effect and removes
 * the nodes from the scene, which this effect owns.
 */
using GameStaticData;
using SyraLin.Scene;
using System.Collections.Generic;
using Math = System.Math;
using System;
using Frontend.View.Combat.VisEntities;

namespace Frontend.View.Combat.Effects.Impacts
{
	public class ImpactEffect : ViewEffect<CombatView>
	{
		private SortOrderPool m_SortOrderPool = null;
		
		private VisEffect m_Effect;
		
		private Node m_TargetNode;
		private Node m_SourceNode;
		
		public ImpactEffect(CombatView _view, SortOrderPool _pool, string _impactEffect, Node _targetNode)
			: base(_view)
		{
			m_SortOrderPool = _pool;
			m_TargetNode = _targetNode;
			
			m_Effect = new VisEffect(this.View.Scene, this.View.SoundScene, _impactEffect, new List<Node>{_targetNode}, m_SortOrderPool.GetNextFreeSortOrder(), false);
		}
		
		public ImpactEffect(CombatView _view, SortOrderPool _pool, string _impactEffect, Node _sourceNode, Node _targetNode)
			: base(_view)
		{
			m_SortOrderPool = _pool;
			m_SourceNode = _sourceNode;
			m_TargetNode = _targetNode;
			
			m_Effect = new VisEffect(this.View.Scene, this.View.SoundScene, _impactEffect, new List<Node>{_sourceNode, _targetNode}, m_SortOrderPool.GetNextFreeSortOrder(), false);
		}
		
		public override void Dispose()
		{
			if (m_Effect != null)
			{
				// The sort order is released before the effect is disposed, while BaseSortOrder
				// can still be read. Clearing the pool reference means a later Dispose cannot
				// release it again.
				if (m_SortOrderPool != null) {
					m_SortOrderPool.ReleaseSortOrder(m_Effect.BaseSortOrder);
					m_SortOrderPool = null;
				}
				
				m_Effect.Dispose();
				m_Effect = null;
			}
			
			if (m_TargetNode != null)
			{
				m_TargetNode.RemoveFromScene();
				m_TargetNode = null;
			}
			
			if (m_SourceNode != null)
			{
				m_SourceNode.RemoveFromScene();
				m_SourceNode = null;
			}
			
			base.Dispose ();
		}
		
		public override void Start()
		{
			base.Start();
			m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0, 0, (bool _bIsRollback) => { Dispose(); });
		}
	}
}
