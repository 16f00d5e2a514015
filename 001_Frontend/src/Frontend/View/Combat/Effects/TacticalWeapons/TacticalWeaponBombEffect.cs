/*
 * Flies bomb projectiles from beside the camera to a target point and then plays their impact.
 * Each Play call builds a start node, a target node and a VisEffect, whose perform phase advances
 * by a Progress value set from outside. PlayImpact starts each projectile's impact phase and adds
 * the view's impact effect at its target. The first impact phase to finish runs the callback and
 * disposes all projectiles.
 */
using System;
using System.Collections.Generic;
using SyraLin.Scene;
using SyraLin.Math;

namespace Frontend.View.Combat.Effects.TacticalWeapons
{
    public class TacticalWeaponBombEffect : ITacticalWeaponEffect
    {

        #region MEMBERS

        /// <summary>
        /// Per projectile: the effect, its start node and its target node. Dispose removes only the
        /// start node; the target node is handed to the view's impact effect.
        /// </summary>
        private List<Tuple<VisEffect, Node, Node>> m_Projectiles = new List<Tuple<VisEffect, Node, Node>>();
        
        private CombatView m_View;

        #endregion

        #region INTERFACE METHODS

        public TacticalWeaponBombEffect(CombatView _view)
        {
            m_View = _view;
        }

        public void Dispose()
        {
            if (m_Projectiles != null)
            {
                foreach (Tuple<VisEffect, Node, Node> t in m_Projectiles)
                {
                    m_View.ProjectileSortOrderPool.ReleaseSortOrder(t.Item1.BaseSortOrder);
                    t.Item1.Dispose();
                    t.Item2.RemoveFromScene();
                }
                
                m_Projectiles = null;
            }
            
            m_View = null;
        }

        public void Play(Vector3 _targetPosition, string _sProjectileEffect)
        {
            Vector2 screenpos = m_View.ConvertWorldToScreen(_targetPosition);
            // The sign of the target's screen X picks which side of the camera the bomb starts on.
            int dir = (screenpos.X > 0) ? 1 : -1;

            SyraLin.Draw.Node sourcebase = new SyraLin.Draw.Node(m_View.Scene, null, true);
            // Start point: the camera position plus 2 grid resolutions along X toward dir and -2
            // along Z; with a resolution of 10 and dir -1 the offset is (-20, 0, -20).
            sourcebase.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_View.Camera.Position + new Vector3(2 * dir, 0, -2) * (m_View.GridResolution))));
            SyraLin.Draw.Node targetbase = new SyraLin.Draw.Node(m_View.Scene, null, true);
            targetbase.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(_targetPosition)));
            VisEffect effect = new VisEffect(m_View.Scene, m_View.SoundScene, _sProjectileEffect, new List<Node> { sourcebase, targetbase },
                                                   m_View.ProjectileSortOrderPool.GetNextFreeSortOrder(), false);

            // The perform phase is driven by GetProgress instead of time, so the projectile only
            // moves as callers update Progress.
            effect.SchedulePhaseControlled(CRCs.Effect.PhasePerform, GetProgress);

            m_Projectiles.Add(new Tuple<VisEffect, Node, Node>(effect, sourcebase, targetbase));
        }

        public void PlayImpact(string _sImpactEffect, Action _callback = null)
        {
            foreach (Tuple<VisEffect, Node, Node> t in m_Projectiles)
            {
                t.Item1.PlayPhase(CRCs.Effect.PhaseImpact, 0, 0, delegate(bool _bIsRollback)
                {
                    // After the first completion Dispose nulls m_Projectiles, so the callback runs
                    // at most once even with several projectiles.
                    if (m_Projectiles != null && _callback != null)
                    {
                        _callback();
                    }
                    Dispose();  
                });
            
                m_View.AddImpactEffect(_sImpactEffect, t.Item3);
            }
        }

        #endregion

        #region HELPER METHODS

        private float GetProgress()
        {
            return Progress;
        }

        #endregion

        #region PROPERTIES

        public float Progress { get; set; }
        
        #endregion

    }
}
