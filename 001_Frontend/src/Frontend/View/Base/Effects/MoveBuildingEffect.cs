/*
 * Drives the visuals while a building is being moved: a tinted preview mesh (or a bare scene node
 * when the building has no mesh info), an effect on the building, and two grid decals for valid
 * and invalid placement. Start creates these pieces and hides the crane. SetPosition moves the
 * building and the preview together, and SetValidDecal switches the decal and the tint. Stop plays
 * the impact phase, then runs the caller's callbacks. IsStarted and IsStopping decide what Start
 * does, and Dispose releases whatever pieces exist.
 */
using System;
using System.Collections.Generic;
using Frontend.View.Base.VisEntities;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Base.Effects {
    public class MoveBuildingEffect : ViewEffect<BaseView> {

        #region Properties

        /// <summary>
        /// Last position given to Start or SetPosition; Stop snaps the building and the preview
        /// back to it.
        /// </summary>
        public Vector3 PositionWorld { get; private set; }
        /// <summary>
        /// Set by Start and cleared only when Stop finishes without a rollback, so a second Start
        /// before then does nothing.
        /// </summary>
        public bool IsStarted { get; private set; }
        /// <summary>
        /// True from Stop until the building effect's impact phase ends or is rolled back; during
        /// that time Start resumes the existing effects instead of creating new ones.
        /// </summary>
        public bool IsStopping { get; private set; }

        #endregion

        #region Members

        private VisBuilding m_VisBuilding;
        /// <summary>
        /// When present, the preview owns its node, so disposing the preview also releases
        /// m_ModifyableMeshNode.
        /// </summary>
        private VisModifyableMesh<BaseView> m_ModifyableMesh;
        private SyraLin.Draw.Node m_ModifyableMeshNode;
        private VisEffect m_BuildingEffect;
        private VisEffect m_GridEffectValid;
        private VisEffect m_GridEffectInValid;

        #endregion

        #region Constructor

        public MoveBuildingEffect(BaseView _view, VisBuilding _visBuilding) : base(_view) {
            m_VisBuilding = _visBuilding;
            // The range decal stays visible for the effect's whole life, and Dispose hides it.
            m_VisBuilding.ShowRangeDecal(true);
            IsStarted = false;
            IsStopping = false;
        }

        #endregion

        #region Dispose

        public override void Dispose() {
            if (m_VisBuilding != null) {
                if (m_BuildingEffect != null) {
                    // Restores unit scale on the mesh node, which Start passed to the building
                    // effect as a target.
                    m_VisBuilding.MeshNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromScale(1f, 1f, 1f)));
                }
                // Mirrors the attach in Start. Speedup resources were never attached, so they are
                // left alone here.
                var resource = View.GetResourceOnGridCoord(m_VisBuilding.PositionGrid.X, m_VisBuilding.PositionGrid.Y);
                if (resource != null && resource.Type != EEntityType.RessourceSpeedup) {
                    resource.Detach();
                }
                m_VisBuilding.ShowRangeDecal(false);
                m_VisBuilding = null;
            }
            if (m_ModifyableMesh != null) {
                m_ModifyableMesh.Dispose();
                m_ModifyableMesh = null;
                m_ModifyableMeshNode = null;
            }
            else if (m_ModifyableMeshNode != null) {
                m_ModifyableMeshNode.RemoveFromScene();
                m_ModifyableMeshNode = null;
            }
            if (m_GridEffectValid != null) {
                m_GridEffectValid.Dispose();
                m_GridEffectValid = null;
            }
            if (m_GridEffectInValid != null) {
                m_GridEffectInValid.Dispose();
                m_GridEffectInValid = null;
            }
            if (m_BuildingEffect != null) {
                m_BuildingEffect.Dispose();
                m_BuildingEffect = null;
            }
            base.Dispose();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Has an effect only when the building is stopping or not yet started; a call while
        /// started and not stopping changes nothing.
        /// </summary>
        public void Start(Vector3 _worldPosition) {
            if (IsStopping){ // reuse effects
                m_GridEffectValid.ResetPhase();
                m_GridEffectValid.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue);
                m_GridEffectValid.Attach();
                if (m_BuildingEffect != null) {
                    // Rolling back the impact phase started by Stop makes its callback run with
                    // the rollback flag set, which clears only IsStopping. The move then carries
                    // on with the same effects.
                    m_BuildingEffect.RollbackCurrentPhase();
                    m_BuildingEffect.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue);
                }
            }
            else if (!IsStarted) {
                IsStarted = true;
                PositionWorld = _worldPosition;

                var meshInfo = m_VisBuilding.MDMeshInfo;
                if (meshInfo != null) {
                    m_ModifyableMesh = new VisModifyableMesh<BaseView>(View, _worldPosition);
                    m_ModifyableMesh.SetMesh(meshInfo.FileName, meshInfo.SkeletonFileName);
                    m_ModifyableMesh.SetMeshParameter(CRCs.EnableColorTransfer, true);
                    // Starting the idle loop and pausing it at once holds the preview in a still
                    // idle pose.
                    m_ModifyableMesh.PlayAnimationLoop(CRCs.Animation.Idle[0]);
                    m_ModifyableMesh.PauseAnimation();
                    SetMeshTintColor(true);

                    // attach resource
                    var resource = View.GetResourceOnGridCoord(m_VisBuilding.PositionGrid.X, m_VisBuilding.PositionGrid.Y);
                    if (resource != null && resource.Type != EEntityType.RessourceSpeedup) {
                        resource.Attach();
                    }

                    m_ModifyableMeshNode = m_ModifyableMesh.Node;
                }
                else { // onlybase
                    // Gives the building effect a node to target even without a preview mesh.
                    m_ModifyableMeshNode = new SyraLin.Draw.Node(View.Scene);
                }

                // Stop and Cancel show the crane again.
                m_VisBuilding.ShowBuildingCrane(false);

                if (m_VisBuilding.BuildingEffectPaths != null) {
                    // Effects survive a finished Stop and are reused by later Starts; only Dispose
                    // releases the grid decals.
                    if (m_BuildingEffect == null) {
                        var effectNodes = new List<SyraLin.Scene.Node>{
                            m_VisBuilding.GridNode,
                            m_ModifyableMeshNode,
                            m_VisBuilding.MeshNode
                        };
                        m_BuildingEffect = new VisEffect(View.Scene, View.SoundScene, m_VisBuilding.BuildingEffectPaths.OnFingerMove, effectNodes);
                    }
                    m_BuildingEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
                    m_BuildingEffect.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue);

                    // decal effect green
                    if (m_GridEffectValid == null) {
                        m_GridEffectValid = new VisEffect(View.Scene, View.SoundScene, m_VisBuilding.BuildingEffectPaths.OnGridValid, new List<SyraLin.Scene.Node> { m_VisBuilding.GridNode });
                    }
                    m_GridEffectValid.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
                    m_GridEffectValid.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue);

                    // decal effect red
                    if (m_GridEffectInValid == null) {
                        m_GridEffectInValid = new VisEffect(View.Scene, View.SoundScene, m_VisBuilding.BuildingEffectPaths.OnGridInvalid, new List<SyraLin.Scene.Node> { m_VisBuilding.GridNode });
                    }
                    m_GridEffectInValid.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
                    m_GridEffectInValid.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue);

                    // set current
                    if (View.CanPlaceBuilding(m_VisBuilding.PositionGrid, m_VisBuilding.Shape, m_VisBuilding.BuildingObject.Id, m_VisBuilding.BuildingObject.MDBuildingId)) {
                        m_GridEffectValid.Attach();
                        m_GridEffectInValid.Detach();
                    }
                    else {
                        m_GridEffectValid.Detach();
                        m_GridEffectInValid.Attach();
                    }
                }

                // The preview starts at the building's own position, not at _worldPosition.
                if (m_ModifyableMesh != null) {
                    m_ModifyableMesh.PositionWorld = m_VisBuilding.PositionWorld;
                }
            }
        }

        /// <summary>
        /// The building and the preview both follow the new position.
        /// </summary>
        public void SetPosition(Vector3 _worldPosition) {
            PositionWorld = _worldPosition;
            m_VisBuilding.PositionWorld = PositionWorld;
            if (m_ModifyableMesh != null) {
                m_ModifyableMesh.PositionWorld = _worldPosition;

                // Moving can change the building's asset set, so the preview reloads the mesh from
                // the recalculated MDMeshInfo, using the same setup as Start.
                if (m_VisBuilding.AssetSetCount > 1) {
                    m_VisBuilding.CalculateAssetSetIndex();

                    m_ModifyableMesh.SetMesh(m_VisBuilding.MDMeshInfo.FileName, m_VisBuilding.MDMeshInfo.SkeletonFileName);
                    m_ModifyableMesh.SetMeshParameter(CRCs.EnableColorTransfer, true);
                    m_ModifyableMesh.PlayAnimationLoop(CRCs.Animation.Idle[0]);
                    m_ModifyableMesh.PauseAnimation();
                }
            }
        }


        /// <summary>
        /// With a building effect, the callbacks run only when its impact phase completes. Without
        /// one, they run before Stop returns.
        /// </summary>
        public void Stop(Action _preCallback, Action _postCallback) {
            IsStopping = true;

            m_VisBuilding.PositionWorld = PositionWorld;
            if (m_ModifyableMesh != null) {
                m_ModifyableMesh.PositionWorld = PositionWorld;
            }

            // This call requires that Start created the grid effects, which happens only when the
            // building has effect paths.
            m_GridEffectValid.PlayPhase(CRCs.Effect.PhaseImpact);

            if (m_BuildingEffect != null) {
                m_BuildingEffect.PlayPhase(CRCs.Effect.PhaseImpact, 0, 0, (_bIsRollback) => {
                    if (!_bIsRollback) {
                        // call before destory elements
                        if (_preCallback != null) {
                            _preCallback();
                        }

                        // Shown before the building effect is disposed, and before _postCallback
                        // runs.
                        m_VisBuilding.ShowBuildingCrane(true);

                        if (m_BuildingEffect != null) {
                            m_BuildingEffect.Dispose();
                        }
                        m_BuildingEffect = null;

                        // call after destory elements
                        if (_postCallback != null) {
                            _postCallback();
                        }

                        IsStopping = false;
                        IsStarted = false;
                    }
                    else {
                        // A rollback comes from Start during the stop, so the effect stays
                        // started.
                        IsStopping = false;
                    }
                });
            }
            else {
                // call before destory elements
                if (_preCallback != null) {
                    _preCallback();
                }

                m_VisBuilding.ShowBuildingCrane(true);

                // call after destory elements
                if (_postCallback != null) {
                    _postCallback();
                }

                IsStopping = false;
                IsStarted = false;
            }
        }

        /// <summary>
        /// Puts the decal back to valid, moves everything to _worldPosition, and restores the
        /// building's scale and crane. IsStarted is not cleared here.
        /// </summary>
        public void Cancel(Vector3 _worldPosition) {
            if (IsDisposed) { return; }

            m_GridEffectValid.Attach();
            m_GridEffectInValid.Detach();

            SetPosition(_worldPosition);

            if (m_VisBuilding != null) {
                m_VisBuilding.MeshNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromScale(1f, 1f, 1f)));
                m_VisBuilding.ShowBuildingCrane(true);

                // reset building variant from old position
                if (m_VisBuilding.AssetSetCount > 1) {
                    // Picks the asset variant that matches the restored position.
                    m_VisBuilding.CalculateAssetSetIndex();
                }
            }
        }

        public void SetValidDecal(bool _bIsValid) {
            if (IsDisposed) { return; }

            // Without effect paths the decals were never created, so only a valid pair is
            // switched.
            if (m_GridEffectValid != null && m_GridEffectInValid != null) {
                if (_bIsValid) {
                    m_GridEffectValid.Attach();
                    m_GridEffectInValid.Detach();
                    SetMeshTintColor(true);
                }
                else {
                    m_GridEffectValid.Detach();
                    m_GridEffectInValid.Attach();
                    SetMeshTintColor(false);
                }
            }
        }

        /// <summary>
        /// Does nothing without a preview mesh. It sets the colour-transfer parameters that Start
        /// enabled.
        /// </summary>
        private void SetMeshTintColor(bool _bCanplace) {
            if (m_ModifyableMesh == null) { return; }

            Vector4 redDarkSpec = new Vector4(41f / 255, 0, 0, 0);
            Vector4 greenDarkSpec = new Vector4(0, 192f / 255, 0, 0);
            Vector4 redLightSpec = new Vector4(192f / 255, 0, 0, 0);
            Vector4 greenLightSpec = new Vector4(0, 41f / 255, 0, 0);

            if (_bCanplace) {
                // Placeable: red parameter 41/255 and green parameter 192/255. Otherwise the
                // magnitudes swap to 192/255 red and 41/255 green.
                m_ModifyableMesh.SetMeshParameter(CRCs.ColorTransferRed, redDarkSpec);
                m_ModifyableMesh.SetMeshParameter(CRCs.ColorTransferGreen, greenDarkSpec);
            }
            else {
                m_ModifyableMesh.SetMeshParameter(CRCs.ColorTransferRed, redLightSpec);
                m_ModifyableMesh.SetMeshParameter(CRCs.ColorTransferGreen, greenLightSpec);
            }
        }

        #endregion
    }
}
