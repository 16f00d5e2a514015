/*
 * Shows a base being dragged across the region: a picking mesh, a tinted copy whose color transfer
 * marks whether placement is valid, a finger-move effect on the nodes of both, and valid and
 * invalid grid decals. Start builds these on first use and begins prepare-then-perform phases.
 * SetPosition moves both meshes, and SetValidDecal swaps which decal is attached and the tint.
 * Stop plays the impact phase, whose callback disposes the base effect and clears the flags.
 * IsStarted and IsStopping order these calls: a Start during a pending Stop rolls the impact back
 * instead of rebuilding, and Cancel disposes everything.
 */
namespace Frontend.View.Region.Effects
{
    using GameStaticData;
    using SyraLin.Draw;
    using SyraLin.Math;
    using SyraLin.Scene;
    using System;
    using System.Collections.Generic;
    using Node = SyraLin.Scene.Node;

    /// <summary>
    /// Defines the <see cref="MoveBaseEffect" />
    /// </summary>
    public class MoveBaseEffect : ViewEffect<RegionView>
    {
        #region Fields

        /// <summary>
        /// Supplies the mesh and skeleton files for both meshes.
        /// </summary>
        private GameStaticData.MDMeshInfo m_VisBaseMeshInfo;

        /// <summary>
        /// Carries the picking box and is exposed through Mesh; its GridNode hosts both grid
        /// decals.
        /// </summary>
        private VisMesh<RegionView> m_Mesh;

        /// <summary>
        /// Tinted copy whose color transfer parameters signal valid or invalid placement.
        /// </summary>
        private VisModifyableMesh<RegionView> m_ModifyableMesh;

        /// <summary>
        /// Disposed in the Stop impact callback and recreated by the next Start, unlike the meshes,
        /// which survive until Dispose.
        /// </summary>
        private VisEffect m_BaseEffect;

        /// <summary>
        /// Attached while the placement is valid; it is paired with the invalid decal below, and
        /// SetValidDecal keeps only one of them attached.
        /// </summary>
        private VisEffect m_GridEffectValid;

        private VisEffect m_GridEffectInValid;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MoveBaseEffect"/> class.
        /// </summary>
        /// <param name="_view">The view<see cref="RegionView"/></param>
        /// <param name="_visBaseMeshInfo">The visBaseMeshInfo<see cref="GameStaticData.MDMeshInfo"/></param>
        public MoveBaseEffect ( RegionView _view, GameStaticData.MDMeshInfo _visBaseMeshInfo )
            : base ( _view )
        {
            // Only the mesh info is stored; no scene objects exist until Start.
            m_VisBaseMeshInfo = _visBaseMeshInfo;

            IsStarted = false;
            IsStopping = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the PositionWorld
        /// </summary>
        public Vector3 PositionWorld { get; private set; }

        /// <summary>
        /// Gets a value indicating whether IsStarted
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether IsStopping
        /// </summary>
        public bool IsStopping { get; private set; }

        /// <summary>
        /// Gets the Mesh
        /// </summary>
        public VisObject Mesh { get { return m_Mesh; } }

        /// <summary>
        /// The Dispose
        /// </summary>
        public override void Dispose ()
        {
            // Each field is nulled after disposal, so a repeated Dispose skips them.
            if ( m_Mesh != null )
            {
                m_Mesh.Dispose ();
                m_Mesh = null;
            }

            if ( m_ModifyableMesh != null )
            {
                m_ModifyableMesh.Dispose ();
            }

            m_ModifyableMesh = null;

            if ( m_GridEffectValid != null )
            {
                m_GridEffectValid.Dispose ();
            }

            m_GridEffectValid = null;

            if ( m_GridEffectInValid != null )
            {
                m_GridEffectInValid.Dispose ();
            }

            m_GridEffectInValid = null;

            if ( m_BaseEffect != null )
            {
                m_BaseEffect.Dispose ();
            }

            m_BaseEffect = null;

            base.Dispose ();
        }

        /// <summary>
        /// The Start
        /// </summary>
        /// <param name="_worldPosition">The _worldPosition<see cref="Vector3"/></param>
        public void Start ( Vector3 _worldPosition )
        {
            // if the base is removed (via finger drag) in the same time it is moved backwards to its original tower slot position, this brings it back, instead of restarting the start process
            if ( IsStopping )
            {
                // Rollback branch: the valid decal restarts in perform and is reattached, and the
                // base effect leaves its impact phase and returns to perform.
                m_GridEffectValid.ResetPhase ();
                m_GridEffectValid.SchedulePhase ( CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f, null );
                m_GridEffectValid.Attach ();

                m_BaseEffect.RollbackCurrentPhase ();
                m_BaseEffect.SchedulePhase ( CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f, null );
            }
            else
            {
                // A second Start while already started does nothing and does not move the base;
                // use SetPosition for that.
                if ( !IsStarted )
                {
                    IsStarted = true;

                    #region Models

                    // The meshes are reused across Start and Stop cycles because Stop disposes
                    // only the base effect.
                    if ( m_ModifyableMesh == null )
                    {
                        m_ModifyableMesh = new VisModifyableMesh<RegionView> ( View, _worldPosition );

                        m_ModifyableMesh.SetMesh ( m_VisBaseMeshInfo.FileName, m_VisBaseMeshInfo.SkeletonFileName );
                        m_ModifyableMesh.Node.SetLocalCoordinates ( new CoordinateSystem ( Matrix.FromScale ( Region.VisEntities.VisBase.OwnBaseScaleFactor ) ) );

                        // Color transfer is enabled before the first tint, and placement starts as
                        // valid.
                        m_ModifyableMesh.SetMeshParameter ( CRCs.EnableColorTransfer, true );
                        SetMeshTintColor ( true );
                    }

                    if ( m_Mesh == null )
                    {
                        m_Mesh = new VisMesh<RegionView> ( View, _worldPosition );

                        m_Mesh.SetMesh ( m_VisBaseMeshInfo, 0 );
                        m_Mesh.Node.SetLocalCoordinates ( new CoordinateSystem ( Matrix.FromScale ( Region.VisEntities.VisBase.OwnBaseScaleFactor ) ) );

                        // The picking box is sized by the view grid resolution.
                        m_Mesh.CreatePickingBox ( View.GridResolution );
                    }

                    #endregion

                    #region Effects

                    if ( m_BaseEffect == null )
                    {
                        // Needs both meshes, so they must be created above.
                        List<Node> nodesToAttach = new List<Node> { m_Mesh.GridNode, m_ModifyableMesh.MeshNode, m_Mesh.MeshNode };

                        // create an effect with all nodes, which are available in this moment
                        m_BaseEffect = new VisEffect ( View.Scene, View.SoundScene, MDMain.Instance.Region.Effects.OnFingerMove, nodesToAttach, 5000, false );
                    }

                    // The same prepare-then-perform pair is scheduled on both grid decals below.
                    m_BaseEffect.SchedulePhase ( CRCs.Effect.PhasePrepare, 1, 0f, 0f, null );
                    m_BaseEffect.SchedulePhase ( CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f, null );

                    if ( m_GridEffectValid == null )
                    {
                        m_GridEffectValid = new VisEffect ( View.Scene, View.SoundScene, MDMain.Instance.Region.Effects.OnGridValid, new List<Node> { m_Mesh.GridNode }, 5000, false );
                    }

                    // ResetPhase lets a decal reused from an earlier cycle start again from
                    // prepare.
                    m_GridEffectValid.ResetPhase ();
                    m_GridEffectValid.SchedulePhase ( CRCs.Effect.PhasePrepare, 1, 0f, 0f, null );
                    m_GridEffectValid.SchedulePhase ( CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f, null );

                    if ( m_GridEffectInValid == null )
                    {
                        m_GridEffectInValid = new VisEffect ( View.Scene, View.SoundScene, MDMain.Instance.Region.Effects.OnGridInvalid, new List<Node> { m_Mesh.GridNode }, 5000, false );
                    }

                    m_GridEffectInValid.ResetPhase ();
                    m_GridEffectInValid.SchedulePhase ( CRCs.Effect.PhasePrepare, 1, 0f, 0f, null );
                    m_GridEffectInValid.SchedulePhase ( CRCs.Effect.PhasePerform, int.MaxValue, 0f, 0f, null );

                    #endregion

                    // Called last because SetPosition dereferences both meshes.
                    SetPosition ( _worldPosition );
                }
            }
        }

        /// <summary>
        /// The SetPosition
        /// </summary>
        /// <param name="_worldPosition">The _worldPosition<see cref="Vector3"/></param>
        public void SetPosition ( Vector3 _worldPosition )
        {
            // The stored position is what Stop snaps the meshes back to.
            PositionWorld = _worldPosition;

            // Both meshes are used without checks, so this must follow a Start that created them.
            m_Mesh.PositionWorld = PositionWorld;
            m_ModifyableMesh.PositionWorld = _worldPosition;
        }

        /// <summary>
        /// The Stop
        /// </summary>
        /// <param name="_preCallback">The _preCallback<see cref="Action"/></param>
        /// <param name="_postCallback">The _postCallback<see cref="Action"/></param>
        public void Stop ( Action _preCallback, Action _postCallback )
        {
            // Set first, so a Start arriving before the impact finishes takes the rollback branch.
            IsStopping = true;

            m_Mesh.PositionWorld = PositionWorld;
            m_ModifyableMesh.PositionWorld = PositionWorld;

            if ( m_BaseEffect != null )
            {
                m_GridEffectValid.PlayPhase ( CRCs.Effect.PhaseImpact, 0f, 0f, null );

                // On completion the order is: pre-callback, base effect disposal, post-callback,
                // then both flags are cleared, so callers see IsStarted still true inside their
                // callbacks.
                m_BaseEffect.PlayPhase ( CRCs.Effect.PhaseImpact, 0f, 0f, delegate ( bool _bIsRollback )
                {
                    if ( !_bIsRollback )
                    {
                        if ( _preCallback != null )
                        {
                            _preCallback ();
                        }

                        if ( m_BaseEffect != null )
                        {
                            m_BaseEffect.Dispose ();
                        }

                        m_BaseEffect = null;

                        if ( _postCallback != null )
                        {
                            _postCallback ();
                        }

                        IsStopping = false;
                        IsStarted = false;
                    }
                    else
                    {
                        // On rollback IsStarted stays true, so the effect remains active and a
                        // later Stop can run again.
                        IsStopping = false;
                    }
                } );
            }
        }

        /// <summary>
        /// The Cancel
        /// </summary>
        /// <param name="_worldPosition">The _worldPosition<see cref="Vector3"/></param>
        public void Cancel ( Vector3 _worldPosition )
        {
            // Makes Cancel after disposal a no-op, since the decals below would be gone.
            if ( IsDisposed )
                return;

            // The valid decal is restored and the invalid one removed before the objects are torn
            // down.
            m_GridEffectValid.Attach ();
            m_GridEffectInValid.Detach ();

            SetPosition ( _worldPosition );
            // The mesh node goes back to unit scale before disposal.
            m_Mesh.MeshNode.SetLocalCoordinates ( new CoordinateSystem ( Matrix.FromScale ( 1f, 1f, 1f ) ) );

            Dispose ();
        }

        /// <summary>
        /// The SetValidDecal
        /// </summary>
        /// <param name="_bIsValid">The _bIsValid<see cref="bool"/></param>
        public void SetValidDecal ( bool _bIsValid )
        {
            // Exactly one decal stays attached, and the tint changes with it.
            if ( _bIsValid )
            {
                m_GridEffectValid.Attach ();
                m_GridEffectInValid.Detach ();

                SetMeshTintColor ( true );
            }
            else
            {
                m_GridEffectValid.Detach ();
                m_GridEffectInValid.Attach ();

                SetMeshTintColor ( false );
            }
        }

        /// <summary>
        /// The SetMeshTintColor
        /// </summary>
        /// <param name="_bCanplace">The _bCanplace<see cref="bool"/></param>
        private void SetMeshTintColor ( bool _bCanplace )
        {
            // Valid placement writes the smaller value to the red transfer and the larger to the
            // green; invalid placement swaps these two magnitudes between the channels.
            Vector4 green = new Vector4 ( 0, 0.7529412f, 0, 0 );
            Vector4 red = new Vector4 ( 0.160784319f, 0, 0, 0 );

            Vector4 green2 = new Vector4 ( 0, 0.160784319f, 0, 0 );
            Vector4 red2 = new Vector4 ( 0.7529412f, 0, 0, 0 );

            if ( _bCanplace )
            {
                m_ModifyableMesh.SetMeshParameter ( CRCs.ColorTransferRed, red );
                m_ModifyableMesh.SetMeshParameter ( CRCs.ColorTransferGreen, green );
            }
            else
            {
                m_ModifyableMesh.SetMeshParameter ( CRCs.ColorTransferRed, red2 );
                m_ModifyableMesh.SetMeshParameter ( CRCs.ColorTransferGreen, green2 );
            }
        }

        #endregion
    }
}
