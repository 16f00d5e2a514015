/*
 * Shows a heal tactical weapon as a one-shot effect at a world position, followed on request by a
 * separate impact effect there. Play stores the position and creates a node and an effect that
 * uses a sort order from the view's impact pool. When the prepare phase completes, that effect and
 * its sort order are released. PlayImpact reuses the stored position, so it needs Play to have run
 * first.
 */
using System;
using System.Collections.Generic;
using SyraLin.Scene;
using SyraLin.Math;

namespace Frontend.View.Combat.Effects.TacticalWeapons
{
    class TacticalWeaponHealEffect : ITacticalWeaponEffect
    {

        #region MEMBERS

        private VisEffect m_Effect;

        private Vector3 m_TargePosition;
        private Node m_TargetNode;

        private CombatView m_View;

        #endregion
        
        #region INTERFACE METHODS

        public TacticalWeaponHealEffect(CombatView _view)
        {
            m_View = _view;
        }

        /// <summary>
        /// m_Effect is already null if the prepare phase has finished, so only an unfinished effect
        /// is released here.
        /// </summary>
        public void Dispose()
        {
            if (m_Effect != null)
            {       
                m_View.ImpactSortOrderPool.ReleaseSortOrder(m_Effect.BaseSortOrder);
                m_Effect.Dispose();
                m_Effect = null;
            }
            if (m_TargetNode != null)
            {
                m_TargetNode.RemoveFromScene();
                m_TargetNode = null;
            }

            m_View = null;
        }

        public void Play(Vector3 _targetPosition, string _sProjectileEffect)
        {
            m_TargePosition = _targetPosition;
            m_TargetNode = new SyraLin.Draw.Node(m_View.Scene, null, true);
            m_TargetNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_TargePosition)));
            m_Effect = new VisEffect(m_View.Scene, m_View.SoundScene, _sProjectileEffect, new List<Node> { m_TargetNode }, m_View.ImpactSortOrderPool.GetNextFreeSortOrder(), false);

            // The completion releases the sort order and disposes the effect but keeps
            // m_TargetNode until Dispose.
            m_Effect.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, delegate(bool _bIsRollback)
            {       
                m_View.ImpactSortOrderPool.ReleaseSortOrder(m_Effect.BaseSortOrder);
                m_Effect.Dispose();
                m_Effect = null;
            });
        }

        public void PlayImpact(string _sImpactEffect, Action _callback = null)
        {
            // A fresh node at the stored position goes to the view's impact effect and is not
            // tracked here.
            SyraLin.Draw.Node node = new SyraLin.Draw.Node(m_View.Scene, null, true);
            node.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_TargePosition)));
            m_View.AddImpactEffect(_sImpactEffect, node);
        }

        #endregion

        #region PROPERTIES

        public float Progress { private get; set; }

        #endregion
    }
}
