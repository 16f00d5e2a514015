/*
 * Animates a support action: a vehicle mesh takes off from the source cell, flies a straight path,
 * and on arrival spawns a SupportCrateEffect toward the target while playing its attack animation,
 * after which the cycle repeats. The constructor builds the paths and meshes. OnNextFrame steps
 * the crates and then hands off to Update or UpdateSplitted. The attack animation's finish
 * callback only raises a restart flag, which the next frame consumes. In split mode two meshes
 * share the work: the source vehicle loops its outbound leg endlessly, and only the inbound target
 * vehicle drops crates. Dispose frees meshes, crates and paths and lets the target effect play its
 * impact phase before freeing it.
 */
namespace Frontend.View.Region.Effects.Actions {
    public class SupportActionEffect : TrailActionEffect {
        /// <summary>
        /// Distance travelled along m_PathSource since the last StartSource; both moved-distance
        /// fields grow by 6 per unit of frame delta.
        /// </summary>
        private float m_MovedDistanceSource;
        private float m_MovedDistanceTarget;

        private SyraLin.Math.Paths.IPath m_PathSource;
        private SyraLin.Math.Paths.IPath m_PathTarget;

        private VisMesh<RegionView> m_MeshSource;
        private VisMesh<RegionView> m_MeshTarget;

        /// <summary>
        /// Crates spawned on arrival; each is stepped every frame and removed from the list once it
        /// reports IsDisposed.
        /// </summary>
        private System.Collections.Generic.List<SupportCrateEffect> m_Crates = new System.Collections.Generic.List<SupportCrateEffect>();

        private VisEffect m_Effect;
        private SyraLin.Math.Vector3 m_TargetPosition;

        /// <summary>
        /// m_DistanceTakeOff is the vertical climb from the ground point to the first raised point;
        /// m_ProgressTakeOff is that climb as a fraction from 0 to 1, read by the TakeOff animation
        /// through GetTakeOffProgress.
        /// </summary>
        private bool m_bTakeOffFinished;
        private float m_ProgressTakeOff;
        private float m_DistanceTakeOff;

        /// <summary>
        /// Set by the attack animation's finish callback and consumed at the top of the next
        /// OnNextFrame.
        /// </summary>
        private bool m_bRestart;
        /// <summary>
        /// Guards the arrival branch so only one crate and one attack animation start per leg, even
        /// though progress stays clamped at 1 on later frames.
        /// </summary>
        private bool m_bAttackAnimationPlayed;

        public SupportActionEffect(RegionView _view, ActionManager.ActionContainer _action) : base(_view, _action, GameStaticData.MDMain.Instance.Region.Actions.SupportTrail, 327000) {
            m_TargetPosition = _view.ConvertGridPositionToWorldPosition(_action.TargetPosition);

            m_Effect = new VisEffect(
                View.Scene,
                View.SoundScene,
                GameStaticData.MDMain.Instance.Region.Actions.SupportEffect,
                m_TargetPosition,
                1600,
                false,
                false,
                false
            );
            
            m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare);
            m_Effect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue);

            // When source and target cells coincide no path or mesh is built, and both update
            // methods do nothing because they test the meshes for null.
            if (_action.SourcePosition != _action.TargetPosition) {
                SyraLin.Math.Vector3 startPosition = _view.ConvertGridPositionToWorldPosition(_action.SourcePosition);
                SyraLin.Math.Vector3 direction = (m_TargetPosition - startPosition).Normalized;

                if (IsSplitted) {
                    SyraLin.Math.Vector3 startSource = startPosition;
                    // The source leg climbs straight up by the source trail height plus two grid
                    // cells, then flies level for half of c_MaxDistance cells along the direction;
                    // for example, with c_MaxDistance 10 and GridResolution.X 2, that level
                    // stretch is 10 units long.
                    startSource.Y = startSource.Y + m_TrailHeightSource + 2f * View.GridResolution.Y;
                    SyraLin.Math.Vector3 endSource = startSource + direction * (TrailActionEffect.c_MaxDistance/2f) * View.GridResolution.X;

                    m_DistanceTakeOff = SyraLin.Math.Vector3.Distance(startPosition, startSource);
                    m_PathSource = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3>() { startPosition, startSource, endSource });

                    m_MeshSource = new VisMesh<RegionView>(View, startPosition);
                    // The mesh is turned to face the flight direction with UnitY as up, then
                    // rotated half a turn about Y.
                    m_MeshSource.Rotation = SyraLin.Math.Quaternion.FromMatrix(SyraLin.Math.Matrix.RotationZToDirection(direction, SyraLin.Math.Vector3.UnitY) * SyraLin.Math.Matrix.FromRotationY((float)System.Math.PI));

                    SyraLin.Math.Vector3 targetPosition = m_TargetPosition;
                    targetPosition.Y = targetPosition.Y + m_TrailHeightTarget + 2f * View.GridResolution.Y;
                    // The target leg starts half of c_MaxDistance cells short of the target, at
                    // the target trail height, and flies level onto the raised point above the
                    // target.
                    SyraLin.Math.Vector3 endTarget = targetPosition - direction * (TrailActionEffect.c_MaxDistance/2f) * View.GridResolution.X;

                    m_PathTarget = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3>() { endTarget, targetPosition });

                    m_MeshTarget = new VisMesh<RegionView>(View, endTarget);
                    m_MeshTarget.Rotation = SyraLin.Math.Quaternion.FromMatrix(SyraLin.Math.Matrix.RotationZToDirection(direction, SyraLin.Math.Vector3.UnitY) * SyraLin.Math.Matrix.FromRotationY((float)System.Math.PI));

                    // CheckColor runs after both meshes exist so both receive the vehicle mesh;
                    // StartTarget needs m_MeshTarget, which only this branch creates.
                    CheckColor();
                    StartSource();
                    StartTarget();
                } else {
                    SyraLin.Math.Vector3 start = startPosition;
                    start.Y = start.Y + m_TrailHeightSource + 2f * View.GridResolution.Y;

                    SyraLin.Math.Vector3 end = m_TargetPosition;
                    // Without a split, one path climbs at the source and flies level to a point
                    // above the target, using the source trail height at both ends.
                    end.Y = end.Y + m_TrailHeightSource + 2f * View.GridResolution.Y;

                    m_DistanceTakeOff = SyraLin.Math.Vector3.Distance(startPosition, start);
                    m_PathSource = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3>() { startPosition, start, end });

                    m_MeshSource = new VisMesh<RegionView>(View, startPosition);
                    m_MeshSource.Rotation = SyraLin.Math.Quaternion.FromMatrix(SyraLin.Math.Matrix.RotationZToDirection(direction, SyraLin.Math.Vector3.UnitY) * SyraLin.Math.Matrix.FromRotationY((float)System.Math.PI));

                    CheckColor();
                    StartSource();
                }
            }
        }

        public override void Dispose() {
            if (m_MeshSource != null) {
                m_MeshSource.Dispose();
                m_MeshSource = null;
            }

            if (m_MeshTarget != null) {
                m_MeshTarget.Dispose();
                m_MeshTarget = null;
            }

            foreach (SupportCrateEffect crate in m_Crates) {
                crate.Dispose();
            }

            m_Crates.Clear();

            if (m_PathSource != null) {
                m_PathSource.Dispose();
                m_PathSource = null;
            }

            if (m_PathTarget != null) {
                m_PathTarget.Dispose();
                m_PathTarget = null;
            }

            // The effect is copied to a local because the field is nulled next; the completion
            // lambda must still reach the instance to dispose it after the impact phase.
            if (m_Effect != null) {
                VisEffect effect = m_Effect;

                effect.PlayPhase(CRCs.Effect.PhaseImpact, 0f, 0f, (bool _bIsRollback) => effect.Dispose());

                m_Effect = null;
            }

            base.Dispose();
        }

        public override void CheckColor() {
            base.CheckColor();

            GameStaticData.MDMeshInfo mesh;

            // The null checks let this run whatever meshes exist, including none when source
            // equals target; both meshes get the same mesh and sort order 327000, the value also
            // passed to the base constructor.
            if (GameStaticData.MDMain.Instance.Region.Actions.SupportVehicle.TryGetMeshByAssetType(m_AssetType, GameStaticData.EMeshState.Default, out mesh)) {
                if (m_MeshSource != null) {
                    m_MeshSource.SetMesh(mesh, 327000);
                    m_MeshSource.MeshNode.SortOrder = 327000;
                }

                if (m_MeshTarget != null) {
                    m_MeshTarget.SetMesh(mesh, 327000);
                    m_MeshTarget.MeshNode.SortOrder = 327000;
                }
            }
        }

        public override void OnNextFrame(float _deltaTime) {
            base.OnNextFrame(_deltaTime);

            // Iterating backwards lets RemoveAt drop finished crates without skipping the next
            // one.
            for (int i = m_Crates.Count - 1; i >= 0; i--) {
                m_Crates[i].OnNextFrame(_deltaTime);

                if (m_Crates[i].IsDisposed) {
                    m_Crates.RemoveAt(i);
                }
            }

            // In split mode only the target vehicle restarts here, because the source vehicle
            // restarts itself in UpdateSplitted whenever it reaches the end of its leg.
            if (m_bRestart) {
                if (IsSplitted) {
                    StartTarget();
                } else {
                    StartSource();
                }

                m_bRestart = false;
            }

            if (IsSplitted) {
                UpdateSplitted(_deltaTime);
            } else {
                Update(_deltaTime);
            }
        }

        /// <summary>
        /// Resets the source leg and starts a TakeOff animation whose playback follows
        /// GetTakeOffProgress. Outside split mode it also clears the attack guard, since the source
        /// vehicle drops the crate there; in split mode that guard belongs to the target vehicle
        /// and is left alone.
        /// </summary>
        private void StartSource() {
            if (IsSplitted) {
                m_MovedDistanceSource = 0f;
                m_bTakeOffFinished = false;

                m_MeshSource.PlayAnimationControlled(CRCs.Animation.TakeOff, GetTakeOffProgress);
            } else {
                m_MovedDistanceSource = 0f;
                m_bAttackAnimationPlayed = false;
                m_bTakeOffFinished = false;

                m_MeshSource.PlayAnimationControlled(CRCs.Animation.TakeOff, GetTakeOffProgress);
            }
        }

        /// <summary>
        /// Resets the target leg and its attack guard, and loops the idle animation while the
        /// target vehicle flies in.
        /// </summary>
        private void StartTarget() {
            m_MovedDistanceTarget = 0f;
            m_bAttackAnimationPlayed = false;

            m_MeshTarget.PlayAnimationLoop(CRCs.Animation.Idle[0]);
        }

        private void Update(float _deltaTime) {
            if (m_MeshSource != null) {
                // Each progress value is distance over length, clamped to 1; for example, a
                // take-off distance of 3 is covered once the deltas sum to 0.5, and the idle loop
                // then replaces the take-off animation.
                m_MovedDistanceSource += 6f * _deltaTime;

                if (!m_bTakeOffFinished) {
                    m_ProgressTakeOff = System.Math.Min(1f, m_MovedDistanceSource / m_DistanceTakeOff);

                    if (m_ProgressTakeOff >= 1f) {
                        m_MeshSource.PlayAnimationLoop(CRCs.Animation.Idle[0], 1f);
                        m_bTakeOffFinished = true;
                    }
                }

                // This is the fraction along the whole path, clamped so the mesh parks at the end
                // while the attack animation plays.
                float progress = System.Math.Min(m_MovedDistanceSource / m_PathSource.Length, 1f);
                m_MeshSource.PositionWorld = m_PathSource.GetPosition(progress);

                if (progress >= 1f && !m_bAttackAnimationPlayed) {
                    // The crate starts at the vehicle's current position and rotation and heads
                    // for m_TargetPosition.
                    m_Crates.Add(new SupportCrateEffect(View, m_MeshSource.PositionWorld, m_TargetPosition, m_MeshSource.Rotation, m_AssetType));
                    // OnAnimationFinished only raises m_bRestart, so the restart happens on the
                    // following frame rather than inside the animation callback.
                    m_MeshSource.PlayAnimationOnce(CRCs.Animation.Attack, 1f, OnAnimationFinished);

                    m_bAttackAnimationPlayed = true;
                }
            }
        }

        /// <summary>
        /// Split-mode counterpart of Update: the source vehicle loops its outbound leg without
        /// dropping anything, while the target vehicle flies its inbound leg and drops the crate.
        /// </summary>
        private void UpdateSplitted(float _deltaTime) {
            if (m_MeshSource != null) {
                m_MovedDistanceSource += 6f * _deltaTime;

                if (!m_bTakeOffFinished) {
                    m_ProgressTakeOff = System.Math.Min(1f, m_MovedDistanceSource / m_DistanceTakeOff);

                    if (m_ProgressTakeOff >= 1f) {
                        m_MeshSource.PlayAnimationLoop(CRCs.Animation.Idle[0], 1f);
                        m_bTakeOffFinished = true;
                    }
                }

                float progressSource = System.Math.Min(1f, m_MovedDistanceSource / m_PathSource.Length);
                m_MeshSource.PositionWorld = m_PathSource.GetPosition(progressSource);

                // Reaching the end restarts the source leg at once, so the source mesh jumps back
                // to the ground point and takes off again.
                if (progressSource >= 1f) {
                    StartSource();
                }
            }

            if (m_MeshTarget != null) {
                m_MovedDistanceTarget += 6f * _deltaTime;

                float progressTarget = System.Math.Min(m_MovedDistanceTarget / m_PathTarget.Length, 1f);
                m_MeshTarget.PositionWorld = m_PathTarget.GetPosition(progressTarget);

                if (progressTarget >= 1f && !m_bAttackAnimationPlayed) {
                    m_Crates.Add(new SupportCrateEffect(View, m_MeshTarget.PositionWorld, m_TargetPosition, m_MeshTarget.Rotation, m_AssetType));
                    m_MeshTarget.PlayAnimationOnce(CRCs.Animation.Attack, 1f, OnAnimationFinished);

                    m_bAttackAnimationPlayed = true;
                }
            }
        }

        private void OnAnimationFinished() {
            m_bRestart = true;
        }

        /// <summary>
        /// Polled by the controlled TakeOff animation; the value it returns is updated in Update
        /// and UpdateSplitted.
        /// </summary>
        private float GetTakeOffProgress() {
            return m_ProgressTakeOff;
        }
    }
}
