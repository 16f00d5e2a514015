/*
 * Plays an impact effect on a target unit, looping at random spots around the target's point
 * nearest to its attacker. It tears itself down as soon as either unit starts dying or is
 * disposed, or the attacker's firing state changes. The constructor picks the impact node and
 * schedules two delayed starts, and OnNextFrame advances those timers. Each start builds one
 * VisEffect that moves itself to a new spot every time its prepare phase ends. Dispose unhooks
 * every event, returns sort orders to the shared pool and removes the impact node.
 */
using System;
using System.Collections.Generic;
using Frontend.View.Combat.VisEntities;
using SyraLin.Base;
using SyraLin.Scene;
using SyraLin.Util;
using SyraLin.Math;

namespace Frontend.View.Combat.Effects.Impacts
{
    public class LoopedImpactEffect : ViewEffect<CombatView>
    {
        SortOrderPool m_SortOrderPool;
        VisUnit m_SourceUnit;

        VisUnit m_TargetUnit;
        
        Node m_ImpactEffectNode;
        
        /// <summary>
        /// Running looped effects; each holds a sort order taken from m_SortOrderPool that Dispose
        /// hands back.
        /// </summary>
        List<VisEffect> m_Effects = new List<VisEffect>();

        /// <summary>
        /// Pending starts for the looped effects, dropped by OnNextFrame once their Update reports
        /// false.
        /// </summary>
        List<DelayedAction> m_Delayed = new List<DelayedAction>();

        public LoopedImpactEffect(CombatView _view, SortOrderPool _pool, String _sImpactEffect, VisUnit _sourceUnit, VisUnit _targetUnit) : base(_view)
        {
            m_SortOrderPool = _pool;

            m_SourceUnit = _sourceUnit;
            m_SourceUnit.Dying += OnUnitDying;
            m_SourceUnit.Disposed += OnUnitDisposed;
            m_SourceUnit.CombatEntity.IsFiringChanged += OnSourceCombatEntityIsFiringChanged;
            m_TargetUnit = _targetUnit;
            m_TargetUnit.Dying += OnUnitDying;
            m_TargetUnit.Disposed += OnUnitDisposed;

            INodeLink linkToNode;
            // The impact node chosen is the one on the target closest to the source's world
            // position, so the effects sit on the side toward the attacker.
            m_ImpactEffectNode = m_TargetUnit.GetNearestImpactNode(m_SourceUnit.PositionWorld, out linkToNode);

            for (int i = 0; i < 2; ++i)
            {
                ITimer timer = View.Scene.Timer;
                // Each of the two starts gets its own random delay in [0, 1), so the two loops
                // begin out of step.
                float fDelay = (float)m_TargetUnit.RND.NextDouble() * 1f;
                DelayedAction d = new DelayedAction(timer, fDelay, () => CreateImpactLoopEffect(m_ImpactEffectNode, _sImpactEffect));

                m_Delayed.Add(d);
            }                       
        }
        
        /// <summary>
        /// Can run from any of the unit event handlers, so each block checks for null and leaves
        /// its field null, and a later call skips it.
        /// </summary>
        public override void Dispose()
        {
            if (m_SourceUnit != null)
            {
                if (m_SourceUnit.CombatEntity != null)
                {
                    m_SourceUnit.CombatEntity.IsFiringChanged -= OnSourceCombatEntityIsFiringChanged;
                }
                m_SourceUnit.Dying -= OnUnitDying;
                m_SourceUnit.Disposed -= OnUnitDisposed;
                m_SourceUnit = null;
            }

            if (m_TargetUnit != null)
            {
                m_TargetUnit.Dying -= OnUnitDying;   
                m_TargetUnit.Disposed -= OnUnitDisposed;
                m_TargetUnit = null;
            }

            if (m_Effects != null)
            {
                foreach (VisEffect effect in m_Effects)
                {
                    // Each effect's sort order is returned to the pool so later effects can reuse
                    // it.
                    m_SortOrderPool.ReleaseSortOrder(effect.BaseSortOrder);
                    effect.Dispose();
                }

                m_Effects = null;
            }

            m_SortOrderPool = null;


            if (m_Delayed != null)
            {
                foreach (DelayedAction action in m_Delayed)
                {
                    action.Dispose();
                }

                m_Delayed = null;
            }

            if (m_ImpactEffectNode != null)
            {
                m_ImpactEffectNode.RemoveFromScene();
                m_ImpactEffectNode = null;
            }

            base.Dispose();
        }

        public override void OnNextFrame(float _delta)
        {
            base.OnNextFrame(_delta);

            // Walks backwards so RemoveAt does not shift entries not yet visited.
            for (int i = m_Delayed.Count - 1; i >= 0; --i)
            {
                if (m_Delayed[i].Update() == false)
                {
                    m_Delayed.RemoveAt(i);
                }
            }
        }

        void OnUnitDying(VisUnit _unit)
        {
            Dispose();
        }

        void OnUnitDisposed(VisObject _param)
        {
            Dispose();
        }

        void OnSourceCombatEntityIsFiringChanged(SimulationShared.Combat.CombatEntity _entity)
        {
            Dispose();
        }

        void CreateImpactLoopEffect(Node _rootNode, string _impactEffect)
        {
            // A delayed start can fire after a unit event has disposed this effect; returning here
            // stops it from building an effect that nothing would release.
            if (IsDisposed == true)
                return;

            // Each effect gets its own child node linked to the impact node, so RePosition can
            // move it locally without moving the impact node or the other loop.
            SyraLin.Draw.Node effectBaseNode = new SyraLin.Draw.Node(View.Scene, new DefaultNodeLink(m_ImpactEffectNode), true);

            VisEffect effect = new VisEffect(View.Scene, View.SoundScene, _impactEffect, new List<Node> { effectBaseNode }, m_SortOrderPool.GetNextFreeSortOrder(), false);
         

            RePosition(effect, effectBaseNode);

            m_Effects.Add(effect);
        }

        /// <summary>
        /// Moves the effect's node to a random offset and plays the prepare phase; its completion
        /// callback calls RePosition again, which forms the loop, and the IsDisposed check ends it.
        /// </summary>
        void RePosition(VisEffect _effect, Node _sourceNode)
        {               

            if (IsDisposed == true)
                return;

            // Each axis offset is NextDouble() * 2 - 1, in [-1, 1), scaled by a fifth of the grid
            // resolution: with a resolution of 10 the node lands within 2 units of the impact node
            // on every axis.
            Vector3 point = new Vector3((float)(m_TargetUnit.RND.NextDouble() * 2 - 1), (float)(m_TargetUnit.RND.NextDouble() * 2 - 1), (float)(m_TargetUnit.RND.NextDouble() * 2 - 1)) * View.GridResolution / 5f;
            _sourceNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(point)));

            _effect.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, delegate(bool _bIsRollback)
                {
                    RePosition(_effect, _sourceNode);
                });
        }
        
    }
}
