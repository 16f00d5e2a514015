/*
 * Animates an attack as a flying vehicle mesh that travels along a polyline path over the base
 * trail, with an extra effect at the target cell. The constructor builds the paths and meshes, and
 * OnNextFrame then moves them every frame. For a short trail, Update lifts one mesh, flies it to a
 * point above the target, plays its attack animation and starts the flight again. For a long,
 * split trail, UpdateSplitted keeps a source mesh looping a take-off-and-depart path while a
 * target mesh flies in over the last stretch and attacks. Animation callbacks only set a restart
 * flag, which the next frame consumes.
 */
namespace Frontend.View.Region.Effects.Actions {
    using System;
    public class AttackActionEffect : TrailActionEffect {
        #region References

        /// <summary>
        /// Distance travelled along m_PathSource; it grows by 6 per unit of frame time and
        /// StartSource resets it.
        /// </summary>
        private Single m_MovedDistanceSource;

        /// <summary>
        /// Distance travelled along m_PathTarget; used only when the trail is split.
        /// </summary>
        private Single m_MovedDistanceTarget;

        private SyraLin.Math.Paths.IPath m_PathSource;

        private SyraLin.Math.Paths.IPath m_PathTarget;

        private VisMesh<RegionView> m_MeshSource;

        private VisMesh<RegionView> m_MeshTarget;

        /// <summary>
        /// Set once the attack animation has started, so it plays only once per flight; StartSource
        /// (unsplit) or StartTarget (split) clears it.
        /// </summary>
        private Boolean m_bAttackAnimationPlayed;

        /// <summary>
        /// Length of the vertical first leg of m_PathSource; take-off progress is measured against
        /// it.
        /// </summary>
        private Single m_DistanceTakeOff;
        /// <summary>
        /// Take-off progress in 0..1, which the controlled TakeOff animation reads through
        /// GetTakeOffProgress.
        /// </summary>
        private Single m_ProgressTakeOff;
        private Boolean m_bTakeOffFinished;

        private VisEffect m_Effect;

        /// <summary>
        /// Set by OnAnimationFinished; OnNextFrame starts the flight again on the following frame
        /// and clears it.
        /// </summary>
        private Boolean m_bRestart;
        #endregion

        #region Constructors

        public AttackActionEffect(RegionView _view, ActionManager.ActionContainer _action) : base(_view, _action, GameStaticData.MDMain.Instance.Region.Actions.AttackTrail, 328000) {
            m_bAttackAnimationPlayed = false;
            SyraLin.Math.Vector3 _positionInitialSource = _view.ConvertGridPositionToWorldPosition(_action.SourcePosition);
            SyraLin.Math.Vector3 _positionInitialTarget = _view.ConvertGridPositionToWorldPosition(_action.TargetPosition);
            // Unit vector from source to target in world space; it orients the meshes and lays out
            // the split paths.
            SyraLin.Math.Vector3 _direction = (_positionInitialTarget - _positionInitialSource).Normalized;

            m_Effect = new VisEffect(View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Region.Actions.AttackEffect, _positionInitialTarget, 1600, false, false, false);
            // Prepare phase first, then a perform phase scheduled with int.MaxValue, so it lasts
            // until Dispose plays the impact phase.
            m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
            m_Effect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue);

            if (IsSplitted) {
                // Take off
                SyraLin.Math.Vector3 _positionTakeOffSource = _positionInitialSource;
                // Rise point straight above the source: the source trail height plus two grid
                // height steps.
                _positionTakeOffSource.Y += m_TrailHeightSource + 2f * View.GridResolution.Y;
                // From there, half of c_MaxDistance in grid steps toward the target, which is 5
                // cells; the source mesh's path ends at this point.
                SyraLin.Math.Vector3 _positionTakeOffTarget = _positionTakeOffSource + _direction * (c_MaxDistance / 2f) * View.GridResolution.X;
                m_DistanceTakeOff = SyraLin.Math.Vector3.Distance(_positionInitialSource, _positionTakeOffSource);

                m_PathSource = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3> { _positionInitialSource, _positionTakeOffSource, _positionTakeOffTarget });
                m_MeshSource = new VisMesh<RegionView>(_view, _positionInitialSource);
                // Rotation built from the flight direction with Y as up, then turned half a circle
                // about Y.
                m_MeshSource.Rotation = SyraLin.Math.Quaternion.FromMatrix((SyraLin.Math.Matrix.RotationZToDirection(_direction, SyraLin.Math.Vector3.UnitY) * SyraLin.Math.Matrix.FromRotationY((Single)System.Math.PI)));

                // Land
                _positionTakeOffTarget = _positionInitialTarget;
                _positionTakeOffTarget.Y += m_TrailHeightTarget + 2f * View.GridResolution.Y;
                // The target mesh starts 5 grid steps before the point above the target, at the
                // target trail height, and flies to that point.
                SyraLin.Math.Vector3 _positionLand = _positionTakeOffTarget - _direction * (c_MaxDistance / 2f) * View.GridResolution.X;

                m_PathTarget = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3> { _positionLand, _positionTakeOffTarget });
                m_MeshTarget = new VisMesh<RegionView>(_view, _positionLand);
                m_MeshTarget.Rotation = SyraLin.Math.Quaternion.FromMatrix((SyraLin.Math.Matrix.RotationZToDirection(_direction, SyraLin.Math.Vector3.UnitY) * SyraLin.Math.Matrix.FromRotationY((Single)System.Math.PI)));
                // Called again now that the meshes exist. The base constructor already ran this
                // override while both meshes were still null, so they got no mesh then.
                CheckColor();
                // Both flights start together. The target mesh idles until it reaches the end of
                // its path and attacks.
                StartSource();
                StartTarget();
            }
            else {
                // Take off
                SyraLin.Math.Vector3 _positionTakeOff = _positionInitialSource;
                _positionTakeOff.Y += m_TrailHeightSource + 2f * View.GridResolution.Y;

                // Attack
                SyraLin.Math.Vector3 _positionAttack = _positionInitialTarget;
                // The attack point is raised by the source trail height, which is the only height
                // computed for an unsplit trail.
                _positionAttack.Y += m_TrailHeightSource + 2f * View.GridResolution.Y;
                m_DistanceTakeOff = SyraLin.Math.Vector3.Distance(_positionInitialSource, _positionTakeOff);

                // Three-point path: straight up, then across to above the target. The attack
                // animation starts when the mesh reaches the end of this path.
                m_PathSource = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3> { _positionInitialSource, _positionTakeOff, _positionAttack });
                m_MeshSource = new VisMesh<RegionView>(_view, _positionInitialSource);
                m_MeshSource.Rotation = SyraLin.Math.Quaternion.FromMatrix((SyraLin.Math.Matrix.RotationZToDirection(_direction, SyraLin.Math.Vector3.UnitY) * SyraLin.Math.Matrix.FromRotationY((Single)System.Math.PI)));
                CheckColor();
                StartSource();
            }
        }


        #endregion

        #region IDisposable

        public override void Dispose() {
            if (m_MeshSource != null) {
                m_MeshSource.Dispose();
                m_MeshSource = null;
            }
            if (m_MeshTarget != null) {
                m_MeshTarget.Dispose();
                m_MeshTarget = null;
            }
            if (m_PathSource != null) {
                m_PathSource.Dispose();
                m_PathSource = null;
            }
            if (m_PathTarget != null) {
                m_PathTarget.Dispose();
                m_PathTarget = null;
            }
            if (m_Effect != null) {
                // A local copy is captured because the field is cleared on the next line. The
                // callback disposes the effect once its impact phase has played.
                VisEffect _effect = m_Effect;
                _effect.PlayPhase(CRCs.Effect.PhaseImpact, 0, 0, _bIsRollback => _effect.Dispose());
                m_Effect = null;
            }
            base.Dispose();
        }

        #endregion

        #region TrailActionEffect

        public override void OnNextFrame(Single _deltaTime) {
            base.OnNextFrame(_deltaTime);
            // Carries out a restart requested by OnAnimationFinished. A split trail replays only
            // the target flight, because the source mesh loops by itself; an unsplit trail replays
            // the whole flight.
            if (m_bRestart) {
                if (IsSplitted) { StartTarget(); }
                else { StartSource(); }
                m_bRestart = false;
            }
            if (IsSplitted) { UpdateSplitted(_deltaTime); }
            else { Update(_deltaTime); }
        }

        /// <summary>
        /// Runs the base colour update, then gives both meshes the attack vehicle mesh for the
        /// current asset type; if no mesh exists for that type, they keep their old one. The base
        /// constructor also calls this before either mesh exists, which is why each mesh is
        /// null-checked.
        /// </summary>
        public override void CheckColor() {
            base.CheckColor();

            GameStaticData.MDMeshInfo _meshInfo;
            if (GameStaticData.MDMain.Instance.Region.Actions.AttackVehicle.TryGetMeshByAssetType(m_AssetType, GameStaticData.EMeshState.Default, out _meshInfo)) {
                if (m_MeshSource != null) {
                    m_MeshSource.SetMesh(_meshInfo, 328000);
                    m_MeshSource.MeshNode.SortOrder = 328000;
                }
                if (m_MeshTarget != null) {
                    m_MeshTarget.SetMesh(_meshInfo, 328000);
                    m_MeshTarget.MeshNode.SortOrder = 328000;
                }
            }
        }

        /// <summary>
        /// Puts the source flight back at its start and replays the take-off animation, driven by
        /// m_ProgressTakeOff. The split branch leaves m_bAttackAnimationPlayed alone: there the
        /// flag belongs to the target flight, and the source's looping must not re-arm it.
        /// </summary>
        private void StartSource() {
            if (IsSplitted) {
                m_MovedDistanceSource = 0f;
                m_bTakeOffFinished = false;
                m_MeshSource.PlayAnimationControlled(CRCs.Animation.TakeOff, GetTakeOffProgress);
            }
            else {
                m_MovedDistanceSource = 0f;
                m_bAttackAnimationPlayed = false;
                m_bTakeOffFinished = false;
                m_MeshSource.PlayAnimationControlled(CRCs.Animation.TakeOff, GetTakeOffProgress);
            }
        }

        /// <summary>
        /// Resets the target flight and idles its mesh. Reached only when the trail is split, which
        /// is the only case where m_MeshTarget exists.
        /// </summary>
        private void StartTarget() {
            m_MovedDistanceTarget = 0f;
            m_bAttackAnimationPlayed = false;
            m_MeshTarget.PlayAnimationLoop(CRCs.Animation.Idle[0], 0);
        }

        /// <summary>
        /// Advances the unsplit flight. Example: with m_DistanceTakeOff 3, after 0.25 of frame time
        /// the mesh has moved 1.5 and take-off progress is 0.5; at 0.5 progress reaches 1 and the
        /// mesh switches to its idle loop. Path progress is moved distance over path length,
        /// clamped to 1.
        /// </summary>
        private void Update(Single _deltaTime) {
            if (m_MeshSource != null) {
                m_MovedDistanceSource += 6f * _deltaTime;
                if (!m_bTakeOffFinished) {
                    m_ProgressTakeOff = System.Math.Min(1f, m_MovedDistanceSource / m_DistanceTakeOff);
                    if (m_ProgressTakeOff >= 1f) {
                        m_MeshSource.PlayAnimationLoop(CRCs.Animation.Idle[0], 1f);
                        m_bTakeOffFinished = true;
                    }
                }
                Single _progress = System.Math.Min(1f, m_MovedDistanceSource / m_PathSource.Length);
                m_MeshSource.PositionWorld = m_PathSource.GetPosition(_progress);
                if (_progress >= 1f && !m_bAttackAnimationPlayed) {
                    m_MeshSource.PlayAnimationOnce(CRCs.Animation.Attack, 1f, OnAnimationFinished);
                    m_bAttackAnimationPlayed = true;
                }
            }
        }

        /// <summary>
        /// Take-off works as in Update. When the source mesh reaches the end of its path it
        /// restarts at once, so it keeps departing in a loop. The target mesh follows its own path
        /// and attacks once on arrival.
        /// </summary>
        private void UpdateSplitted(Single _deltaTime) {
            if (m_MeshSource != null) {
                m_MovedDistanceSource += 6f * _deltaTime;
                if (!m_bTakeOffFinished) {
                    m_ProgressTakeOff = System.Math.Min(1f, m_MovedDistanceSource / m_DistanceTakeOff);
                    if (m_ProgressTakeOff >= 1f) {
                        m_MeshSource.PlayAnimationLoop(CRCs.Animation.Idle[0], 1f);
                        m_bTakeOffFinished = true;
                    }
                }
                Single _progress = System.Math.Min(1f, m_MovedDistanceSource / m_PathSource.Length);
                m_MeshSource.PositionWorld = m_PathSource.GetPosition(_progress);
                if (_progress >= 1f) { StartSource(); }
            }
            if (m_MeshTarget != null) {
                m_MovedDistanceTarget += 6f * _deltaTime;
                Single _progress = System.Math.Min(1f, m_MovedDistanceTarget / m_PathTarget.Length);
                m_MeshTarget.PositionWorld = m_PathTarget.GetPosition(_progress);
                // Math.Min clamps the progress, so it is exactly 1 once the distance reaches the
                // path length.
                if (_progress == 1f && !m_bAttackAnimationPlayed) {
                    m_MeshTarget.PlayAnimationOnce(CRCs.Animation.Attack, 1f, OnAnimationFinished);
                    m_bAttackAnimationPlayed = true;
                }
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Only flags the restart; OnNextFrame carries it out on the next frame.
        /// </summary>
        private void OnAnimationFinished() {
            m_bRestart = true;
        }

        private Single GetTakeOffProgress() {
            return m_ProgressTakeOff;
        }

        #endregion
    }
}
