/*
 * Drops a nuke on a world point. It builds nodes at the target and 25 cells above it, with a
 * projectile effect between them, and counts itself in View.NukesActive until Dispose. Unprotected
 * entities in range that have an explosion effect get delayed explosions. A static table shares
 * these by grid cell, so overlapping nukes queue more times on one Explosion. When the projectile
 * phase ends, the camera shakes, the screen whites out and an impact effect plays. After the
 * impact finishes, the next frame disposes the nuke.
 */
using System;
using System.Collections.Generic;
using Frontend.View.Region.VisEntities;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Region.Effects.SuperWeapons
{
    public class SuperWeaponNukeEffect : ViewEffect<RegionView>
    {
        /// <summary>
        /// Shared by all nukes and keyed by the packed grid position; each Explosion removes its
        /// own entry when disposed.
        /// </summary>
        private static Dictionary<int, Explosion> m_AllExplosions = new Dictionary<int, Explosion>();

        public SuperWeaponNukeEffect(RegionView _view, Vector3 _targetWorldPosition, float _timeOffset):
            base(_view)
        {
            Vector3 sourcePosition = _targetWorldPosition + new Vector3(0, 25, 0) * View.GridResolution;
            m_TargetPosition = _targetWorldPosition;
            Init(sourcePosition, m_TargetPosition);
            StartInternal();

            m_TimeOffset = _timeOffset;
        }
        
        public static void RemoveExplosion(int _key)
        {
            m_AllExplosions.Remove(_key);
        }

        public override void Dispose()
        {
            if (m_Projectile != null)
            {
                m_Projectile.Dispose();
                m_Projectile = null;
            }
            if (m_Impact != null)
            {
                m_Impact.Dispose();
                m_Impact = null;
            }
            if (m_ShockwaveEffect != null)
            {
                m_ShockwaveEffect.Dispose();
                m_ShockwaveEffect = null;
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
          if (View != null)
            View.NukesActive--;
          base.Dispose();
        }

        public override void OnNextFrame(float _deltaTime)
        {
          base.OnNextFrame(_deltaTime);
          if (m_bImpactFinished)
          {
            if (!IsDisposed)
              this.Dispose();
          }
        }

        private float GetProgress()
        {
          // Progress runs one second from the start time and is capped at 1. An offset of 0.25
          // gives 0.75 half a second in.
          float progress = (float)System.Math.Min((View.Scene.Timer.Time + m_TimeOffset - m_StartTime) / 1f, 1);

          return progress;
        }

        private void Init(Vector3 _sourcePosition, Vector3 _targetPosition)
        {
          m_StartTime = View.Scene.Timer.Time;
          m_SourceNode = new SyraLin.Draw.Node(View.Scene);
          m_SourceNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(_sourcePosition)));

          m_TargetNode = new SyraLin.Draw.Node(View.Scene);
          m_TargetNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(_targetPosition)));

          List<Node> nodes = new List<Node>() { m_SourceNode, m_TargetNode };
          m_Projectile = new VisEffect(View.Scene, View.SoundScene, MDMain.Instance.Nuke.VisualsNuke.ProjectileEffect, nodes, 100000, false);
        }

        private void StartInternal()
        {
          View.NukesActive++;

          float invProjSpeed = 0.05263158f;

          List<VisEntity> entitiesInRange = View.GetEntitiesInRange(View.ConvertToGridPosition(m_TargetPosition),
              (float)MDMain.Instance.Nuke.ImpactRadius, EEntityType.POI | EEntityType.SuperWeaponNukeSide);

          foreach (VisEntity entity in entitiesInRange)
          {
            // Entities that are not VisBase always qualify; VisBase entities qualify only if
            // neither newbie-protected nor protected.
            if (entity as VisBase == null || (entity as VisBase).NewbieProtected == false && (entity as VisBase).Protected == false)
            {
              GameStaticData.MDRegionObjectBase mdObject = entity.MDRegionObject as GameStaticData.MDRegionObjectBase;
              if (mdObject != null)
              {
                if (!string.IsNullOrEmpty(mdObject.ExplosionEffect))
                {
                  float distance = Vector3.Distance(m_TargetPosition, entity.PositionWorld);
                  // One second of projectile flight, then a delay growing with distance from the
                  // target: 10 units adds about 0.53 seconds.
                  float startTime = View.Scene.Timer.Time + 1f + distance * invProjSpeed;

                  int gridKey = entity.PositionGrid.ToInt();

                  Explosion explosion;
                  // A cell already hit by another nuke gets one more time on its existing
                  // Explosion instead of a second effect.
                  if (m_AllExplosions.TryGetValue(gridKey, out explosion))
                    explosion.AddExplosionTime(startTime);
                  else
                  {
                    explosion = new Explosion(View, entity, mdObject.ExplosionEffect);
                    explosion.AddExplosionTime(startTime);
                    View.AddViewEffect(explosion);
                    m_AllExplosions.Add(gridKey, explosion);
                  }
                }
              }
            }
          }

          // GetProgress drives the projectile phase; the callback runs when it completes.
          m_Projectile.SchedulePhaseControlled(CRCs.Effect.PhasePerform, () => GetProgress(), 1, 0f, 0f, _bIsRollback =>
          {
            float effectDistance = 50 * View.GridResolution.X;

            // camera shaking
            float camDist = Vector3.Distance(m_TargetPosition, View.Camera.Position);

            if (camDist < effectDistance)
            {
              // Shake strength falls off linearly within 50 cells. With a cell size of 10 and the
              // camera 100 units away, the ratio is 0.2 and the strength 4.
              float shake = camDist / effectDistance;

              View.Camera.AddDriver(new Frontend.View.Camera.VisCameraDriverShake(((1 - shake) * 5), 1f, 0.03f));
            }

            if (View.IsPositionVisible(m_TargetPosition))
            {
              Application.Instance.MainUI.MainWindow.PlayWhiteOutEffect();
              if (View.UI.ContextMenuWindow.IsOpen)
                View.UI.CloseContextMenu();
            }

            m_Impact = new VisEffect(View.Scene, View.SoundScene, MDMain.Instance.Nuke.VisualsNuke.ImpactEffect, new List<Node>() { m_TargetNode }, 100000, false);
            m_Impact.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, _IsRollback =>
            {
              // Read in OnNextFrame, which disposes the nuke on the next frame.
              m_bImpactFinished = true;
            });
            if (m_Projectile != null)
            {
              m_Projectile.Dispose();
              m_Projectile = null;
            }
          });
        }

        #region Explosion
        public class Explosion : ViewEffect<RegionView>
        {
            private SyraLin.Math.IntVector2 m_PositionGrid;
            private VisEntity m_Entity;
            private VisMesh<RegionView> m_Mesh;
            private string m_Effect;

            public Explosion(RegionView _view, VisEntity _visEntity, string _effect)
                : base(_view)
            {
                m_Entity = _visEntity;
                m_Entity.Disposed += OnEntityDisposed;
                m_Effect = _effect;
                m_PositionGrid = _visEntity.PositionGrid;
            }

            public override void Dispose()
            {
                RemoveExplosion(m_PositionGrid.ToInt());

                if (m_Entity != null)
                {
                    m_Entity.Disposed -= OnEntityDisposed;
                    m_Entity = null;
                }
                if (m_Mesh != null)
                {
                    m_Mesh.Dispose();
                    m_Mesh = null;
                }
                m_Times.Clear();

                base.Dispose();
            }

            public override void OnNextFrame(float _deltaTime)
            {
                // Times are sorted ascending; every passed time is removed and fires an explosion.
                for (int i = m_Times.Count - 1; i >= 0; i--)
                {
                    if (m_Times[i] < View.Scene.Timer.Time)
                    {
                        m_Times.RemoveAt(i);

                        // Set once the entity is gone; that mesh goes to a single explosion, which
                        // owns it, and this effect ends at once.
                        if (m_Mesh != null)
                        {
                            EntityExplosion effect = new EntityExplosion(View, m_Effect, m_Mesh);
                            View.AddViewEffect(effect);
                            m_Mesh = null; // will be disposed in EntityExplosion effect
                            Dispose();

                            return;
                        }
                        else
                        {
                            // While the entity lives, each passed time adds an explosion at its
                            // position.
                            EntityExplosion effect = new EntityExplosion(View, m_Effect, m_Entity.PositionWorld);
                            View.AddViewEffect(effect);
                        }

                        if (m_Times.Count == 0)
                        {
                            Dispose();
                            return;
                        }
                    }
                }
            }

            public void AddExplosionTime(float _time)
            {
                m_Times.Add(_time);
                m_Times.Sort((a, b) => a.CompareTo(b));
            }

            private void OnEntityDisposed(VisObject _visObject)
            {
                // Rebuilds the entity's mesh at its last position, so the next explosion can take
                // it over.
                m_Mesh = new VisMesh<RegionView>(View, m_Entity.PositionWorld);
                m_Mesh.SetMesh(m_Entity.MDMeshInfo);
            }

            #region Variables
            List<float> m_Times = new List<float>();
            #endregion

            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        }
        #endregion

        #region Variables
        private bool m_bImpactFinished;
        private float m_StartTime;
        private float m_TimeOffset;
        private SyraLin.Draw.Node m_SourceNode;
        private SyraLin.Draw.Node m_TargetNode;
        private VisEffect m_Projectile;
        private VisEffect m_Impact;
        private Vector3 m_TargetPosition;
        private VisEffect m_ShockwaveEffect;
        #endregion

        /// <summary>
        /// A version change puts the static fields back to their initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            m_AllExplosions = new Dictionary<int, Explosion>();
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
