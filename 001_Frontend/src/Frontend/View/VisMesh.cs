/*
 * Places a mesh in a scene through a three-level node chain: a grid node holding the world
 * placement, a child `Node` that carries `Rotation`, and a mesh node under it loaded from the
 * current `MDMeshInfo`. `SetMesh` creates that mesh node, or updates it in place, and attaches
 * optional skeleton-animation and effect-set actions to it. It also re-applies any detached state
 * and rebuilds the projectile nodes placed on muzzle locators. The three play methods build blend
 * trees on the skeleton action, timed by a sub-timer of the scene timer. If a play request arrives
 * before the skeleton has loaded, it is held as a single pending playback and runs from the load
 * event. `DisposeVisuals` removes the nodes from the innermost outward.
 */
using System;
using System.Collections.Generic;
using SyraLin.Draw;
using SyraLin.Math;
using GameStaticData;
using SyraLin.Scene;
using SyraLin.Base;
using SyraLin.Skeletalanimation;
using Node = SyraLin.Draw.Node;

namespace Frontend.View
{
    public class VisMesh<T> : VisObject<T>
       where T : View
    {
        /// <summary>
        /// Called by the `MeshNode` setter after every replacement, including when the mesh node is
        /// set to null.
        /// </summary>
        private Changed OnMeshNodeChanged;
        private Node m_GridNode;
        private Node m_Node;
        private Node m_MeshNode;
        protected AnimateSystemAction m_SkeletonAnimationAction;
        protected SubTimer m_AnimationTimer;
        /// <summary>
        /// Keyed by locator tag, so each locator gets at most one scale-override post-processing
        /// entry on the skeleton action.
        /// </summary>
        private Dictionary<uint, JointPostProcessing> m_LocatorPostProcessing = new Dictionary<uint, JointPostProcessing>();
        protected SyraLin.Draw.FX.EffectSetAction m_EffectSetAction;
        private INodeLink m_GridNodeParentLink;
        private INodeLink m_MeshNodeParentLink;
        protected string m_SkeletonFileName;
        protected string m_EffectSetFileName;
        public MDMeshInfo MDMeshInfo { get; protected set; }

        /// <summary>
        /// Remembers one play request made while the skeleton action was not ready, so it can be
        /// replayed with the same arguments once the animation loads.
        /// </summary>
        private class AnimationPlayback : IDisposable
        {
            public enum EType
            {
                Once,
                Controlled,
                Loop
            }

            public EType m_eType;
            public uint m_iTag;
            public float m_fCrossFadeDuration;
            public AnimationEvent m_DoneEvent;
            public float m_fAnimStart;
            public Func<float> m_GetProgress;
            public bool m_bRandomizeStartPos;

            /// <summary>
            /// Dispatches to the play method that matches `m_eType` and passes on only the fields
            /// that method takes; for example, `Controlled` ignores `m_fAnimStart`.
            /// </summary>
            public void Execute(VisMesh<T> _mesh)
            {
                switch (m_eType)
                {
                    default:
                        break;
                    case EType.Once:
                        _mesh.PlayAnimationOnce(m_iTag, m_fCrossFadeDuration, m_DoneEvent, m_fAnimStart);
                        break;
                    case EType.Controlled:
                        _mesh.PlayAnimationControlled(m_iTag, m_GetProgress, m_fCrossFadeDuration);
                        break;
                    case EType.Loop:
                        _mesh.PlayAnimationLoop(m_iTag, m_fCrossFadeDuration, m_fAnimStart, m_bRandomizeStartPos);
                        break;
                }
            }

            /// <summary>
            /// Drops the callback and event references so a discarded request does not keep them
            /// alive.
            /// </summary>
            public void Dispose()
            {
                m_DoneEvent = null;
                m_GetProgress = null;
            }
        }

        public VisMesh(T _view, Vector3 _positionWorld)
            : base(_view, _positionWorld)
        {
            Init(Matrix.FromTranslation(PositionWorld));
        }

        /// <summary>
        /// Builds the initial grid matrix from `rotation` about Y, combined with the turn that
        /// points Y along `_orientation`, and then writes the position into the fourth row.
        /// </summary>
        public VisMesh(T _view, Vector3 _positionWorld, Vector3 _orientation, float rotation)
            : base(_view, _positionWorld)
        {
            Matrix nodeMatrix = (Matrix.FromRotationY(rotation) * Matrix.RotationYToDirection(_orientation));
            // The translation goes in M41–M43; for a position of (5, 0, 3), the matrix gets M41 =
            // 5, M42 = 0 and M43 = 3, while the rotation part above stays unchanged.
            nodeMatrix.M41 = _positionWorld.X;
            nodeMatrix.M42 = _positionWorld.Y;
            nodeMatrix.M43 = _positionWorld.Z;

            Init(nodeMatrix);
        }

        /// <summary>
        /// Both flags start true because the nodes are created attached; `Detach` and `DetachMesh`
        /// clear them.
        /// </summary>
        private bool m_bIsAttached = true;
        private bool m_bIsAttachedMeshNode = true;

        private void Init(Matrix _nodeMatrix)
        {
            // The grid node has no parent link; it takes the full initial matrix, and everything
            // else hangs beneath it.
            GridNode = new Node(View.Scene, null, true);
            GridNode.SetLocalCoordinates(new CoordinateSystem(_nodeMatrix));

            // `Node` is linked under the grid node, so its local coordinates (set by `Rotation`)
            // act relative to the grid node's placement.
            Node = new Node(View.Scene, new DefaultNodeLink(GridNode), true);

            // All animation timing runs on this sub-timer, so pausing it freezes every blend tree
            // built here without touching the scene timer.
            m_AnimationTimer = new SubTimer(View.Scene.Timer);

            PositionWorldChanged += OnPositionWorldChanged;
        }

        public virtual void InitVisuals()
        {
        }

        /// <summary>
        /// Tears down children before parents: projectiles, then the actions on the mesh node, then
        /// the mesh node, `Node` and finally the grid node.
        /// </summary>
        public override void DisposeVisuals()
        {

            try
            {
                if (m_Projectiles != null)
                {
                    foreach (Node n in m_Projectiles)
                        n.RemoveFromScene();
                    // Setting the list to null marks the projectiles as released after their nodes
                    // have left the scene.
                    m_Projectiles = null;
                }

                if (MeshNode != null)
                {
                    if (SkeletonAnimationAction != null)
                    {
                        MeshNode.RemoveAction(SkeletonAnimationAction);
                        // Clearing the stored file names keeps them in step with the now-absent
                        // actions, which the name comparisons in `SetMesh` rely on.
                        m_SkeletonFileName = string.Empty;
                        SkeletonAnimationAction = null;
                    }

                    if (m_EffectSetAction != null)
                    {
                        MeshNode.RemoveAction(m_EffectSetAction);
                        m_EffectSetFileName = string.Empty;
                        m_EffectSetAction = null;
                    }

                    MeshNode.RemoveFromScene();
                    MeshNode = null;
                }

                if (Node != null)
                {
                    Node.RemoveFromScene();
                    Node = null;
                }

                if (GridNode != null)
                {
                    GridNode.RemoveFromScene();
                    GridNode = null;
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure with the mesh and effect-set file names, so the faulting asset
                // can be identified from the exception text.
                string strError = string.Format("VisMesh DisposeVisuals: Mesh: {0} \n EffectSet: {1} \n InnerException:{2}", MDMeshInfo.FileName, MDMeshInfo.EffectSet, ex.ToString());


                throw new Exception(strError, ex);
            }

            base.DisposeVisuals();
        }

        /// <summary>
        /// `_baseSortOrder` is passed only to newly created effect-set actions.
        /// </summary>
        public virtual void SetMesh(MDMeshInfo _info, int _baseSortOrder = 0)
        {
            // Uses reference comparison, so passing the same instance again returns early even if
            // its contents have changed since.
            if (MDMeshInfo == _info) // Attention, reference!
                return;

            MDMeshInfo = _info;

            if (MDMeshInfo != null)
            {
                // The first mesh picks the node type: a plain mesh node when there is no skeleton
                // file, and an animated mesh node plus a skeleton action when there is one.
                if (MeshNode == null)
                {
                    if (!string.IsNullOrEmpty(MDMeshInfo.FileName)
                        && string.IsNullOrEmpty(MDMeshInfo.SkeletonFileName))
                    {
                        MeshNode = new MeshNode(View.Scene, Application.Instance.ResManager,
                           "DATA:" + MDMeshInfo.FileName, View.ResourceSet, new DefaultNodeLink(Node), true);
                    }
                    else if (!string.IsNullOrEmpty(MDMeshInfo.FileName)
                        && !string.IsNullOrEmpty(MDMeshInfo.SkeletonFileName))
                    {

                        MeshNode = new AnimatedMeshNode(View.Scene, Application.Instance.ResManager,
                           "DATA:" + MDMeshInfo.FileName, View.ResourceSet, new DefaultNodeLink(Node), true);

                        // A skeleton action is created only when no skeleton name is stored yet;
                        // otherwise the existing action is added to the new node.
                        if (string.IsNullOrEmpty(m_SkeletonFileName))
                        {
                            m_SkeletonFileName = MDMeshInfo.SkeletonFileName;
                            SkeletonAnimationAction = new AnimateSystemAction(View.Scene, "DATA:" + MDMeshInfo.SkeletonFileName, Application.Instance.ResManager);
                        }
                        MeshNode.AddAction(SkeletonAnimationAction);
                    }

                    if (!string.IsNullOrEmpty(MDMeshInfo.EffectSet))
                    {
                        m_EffectSetFileName = MDMeshInfo.EffectSet;
                        m_EffectSetAction = new SyraLin.Draw.FX.EffectSetAction("DATA:" + m_EffectSetFileName
                           , Application.Instance.ResManager, View.SoundScene, _baseSortOrder);

                        MeshNode.AddAction(m_EffectSetAction);
                    }
                }
                else
                {
                    if (MDMeshInfo.SkeletonFileName != m_SkeletonFileName)
                    {
                        if (SkeletonAnimationAction != null)
                        {
                            MeshNode.RemoveAction(SkeletonAnimationAction);
                            m_SkeletonFileName = string.Empty;
                            SkeletonAnimationAction = null;
                        }

                        if (!string.IsNullOrEmpty(MDMeshInfo.SkeletonFileName))
                        {
                            m_SkeletonFileName = MDMeshInfo.SkeletonFileName;
                            SkeletonAnimationAction = new AnimateSystemAction(View.Scene, "DATA:" + MDMeshInfo.SkeletonFileName, Application.Instance.ResManager);
                        }

                        if (m_SkeletonAnimationAction != null)
                            MeshNode.AddAction(SkeletonAnimationAction);
                    }

                    if (MDMeshInfo.EffectSet != m_EffectSetFileName)
                    {
                        if (m_EffectSetAction != null)
                        {
                            MeshNode.RemoveAction(m_EffectSetAction);
                            m_EffectSetFileName = string.Empty;
                            m_EffectSetAction = null;
                        }

                        if (!string.IsNullOrEmpty(MDMeshInfo.EffectSet))
                        {
                            m_EffectSetFileName = MDMeshInfo.EffectSet;
                            m_EffectSetAction = new SyraLin.Draw.FX.EffectSetAction("DATA:" + m_EffectSetFileName
                              , Application.Instance.ResManager, View.SoundScene, _baseSortOrder);
                        }

                        if (m_EffectSetAction != null)
                            MeshNode.AddAction(m_EffectSetAction);
                    }

                    (MeshNode as MeshNode).SetMesh(Application.Instance.ResManager, "DATA:" + MDMeshInfo.FileName, null);
                }
            }
            else
            {
                // A null `MDMeshInfo` strips both actions and removes the mesh node entirely.
                if (SkeletonAnimationAction != null)
                {
                    MeshNode.RemoveAction(SkeletonAnimationAction);
                    m_SkeletonFileName = string.Empty;
                    SkeletonAnimationAction = null;
                }

                if (m_EffectSetAction != null)
                {
                    MeshNode.RemoveAction(m_EffectSetAction);
                    m_EffectSetFileName = string.Empty;
                    m_EffectSetAction = null;
                }

                if (MeshNode != null)
                {
                    MeshNode.RemoveFromScene();
                    MeshNode = null;
                }
            }

            // Setting the flag back to true lets the guard in `Detach` pass, so detaching is
            // redone for the current node state; the same holds for the mesh node just below.
            if (!m_bIsAttached)
            {
                m_bIsAttached = true;
                Detach();
            }
            if (!m_bIsAttachedMeshNode)
            {
                m_bIsAttachedMeshNode = true;
                DetachMesh();
            }

            // Passes null when the info is not a combat mesh; that case removes every projectile.
            SetMeshCombat(_info as MDMeshInfoCombat);
        }
        /// <summary>
        /// Rebuilds the projectiles from scratch, removing every existing node before adding one
        /// per muzzle locator of `MDMeshInfo`, each linked to the mesh node at that locator.
        /// </summary>
        protected virtual void SetMeshCombat(MDMeshInfoCombat _mdMeshInfoCombat)
        {
            if (_mdMeshInfoCombat != null)
            {
                // A combat mesh with no weapon or no projectile leaves the current projectiles
                // untouched.
                if (_mdMeshInfoCombat.Weapon != null && _mdMeshInfoCombat.Weapon.Projectile != null)
                {
                    foreach (Node n in m_Projectiles)
                        n.RemoveFromScene();
                    m_Projectiles.Clear();
                    foreach (var locator in MDMeshInfo.Locators.Muzzle)
                    {
                        m_Projectiles.Add(new MeshNode(View.Scene, Application.Instance.ResManager, "DATA:" + _mdMeshInfoCombat.Weapon.Projectile.Mesh.FileName, View.ResourceSet, new LocatorNodeLink(MeshNode, locator), true));
                    }
                }
            }
            else
            {
                foreach (Node n in m_Projectiles)
                    n.RemoveFromScene();
                m_Projectiles.Clear();
            }
        }

        private List<Node> m_Projectiles = new List<Node>();

        /// <summary>
        /// Restores the grid node under the parent link saved by `Detach`; this does nothing if the
        /// node is already attached or the object is disposed.
        /// </summary>
        public virtual void Attach()
        {
            if (m_bIsAttached || IsDisposed)
                return;

            GridNode.ReparentNode(m_GridNodeParentLink);
            m_bIsAttached = true;
        }

        public virtual void Detach()
        {
            if (!m_bIsAttached || IsDisposed)
                return;

            // The parent link must be saved before the node is removed, because `Attach` reparents
            // the node using exactly this link.
            m_GridNodeParentLink = GridNode.ParentLink;
            GridNode.RemoveFromScene();
            m_bIsAttached = false;
        }

        /// <summary>
        /// Detaches only the mesh node and keeps its parent link, while the grid node and `Node`
        /// stay in the scene.
        /// </summary>
        public virtual void DetachMesh()
        {
            if (!m_bIsAttachedMeshNode || IsDisposed)
                return;

            m_MeshNodeParentLink = MeshNode.ParentLink;
            MeshNode.RemoveFromScene();
            m_bIsAttachedMeshNode = false;
        }

        public Node GridNode
        {
            get
            {
                return m_GridNode;
            }

            private set
            {
                m_GridNode = value;
            }
        }

        public Node Node
        {
            get
            {
                return m_Node;
            }

            private set
            {
                m_Node = value;
            }
        }

        public Node MeshNode
        {
            get
            {
                return m_MeshNode;
            }

            // Replacing the mesh node first removes the previous node from the scene, so callers
            // never need to remove it themselves before assigning.
            protected set
            {
                if (m_MeshNode != null)
                {
                    m_MeshNode.RemoveFromScene();
                }

                m_MeshNode = value;

                if (OnMeshNodeChanged != null)
                    OnMeshNodeChanged();
            }
        }

        protected AnimateSystemAction SkeletonAnimationAction
        {
            get { return m_SkeletonAnimationAction; }
            set { m_SkeletonAnimationAction = value; }
        }

        /// <summary>
        /// Reads through the skeleton action, so it needs a non-null `SkeletonAnimationAction`.
        /// </summary>
        protected AnimationData SkeletonAnimationData
        {
            get { return SkeletonAnimationAction.AnimationData; }
        }

        public SyraLin.Math.Quaternion Rotation
        {
            get
            {
                return m_Rotation;
            }
            // Replaces `Node`'s whole local matrix with the pure rotation; translation stays on
            // the grid node. Assigning an equal quaternion does nothing.
            set
            {
                if (m_Rotation == value)
                    return;

                m_Rotation = value;
                Node.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(Matrix.FromQuaternion(m_Rotation)));
            }
        }

        private Quaternion m_Rotation;
        /// <summary>
        /// Holds at most one pending request; a newer request made before loading finishes replaces
        /// it.
        /// </summary>
        private AnimationPlayback m_CachedAnimationPlayback;

        /// <summary>
        /// Runs once per load: it unsubscribes first and then replays and clears the pending
        /// request.
        /// </summary>
        private void SkeletonAnimationAction_OnAnimationLoaded(object sender, EventArgs e)
        {
            if (SkeletonAnimationAction != null)
            {
                SkeletonAnimationAction.OnAnimationLoaded -= SkeletonAnimationAction_OnAnimationLoaded;
            }

            if (m_CachedAnimationPlayback != null)
            {
                m_CachedAnimationPlayback.Execute(this);
                m_CachedAnimationPlayback.Dispose();
                m_CachedAnimationPlayback = null;
            }
        }

        /// <summary>
        /// `float.MinValue` for `_animStart` stands for "now" on the animation timer.
        /// </summary>
        public void PlayAnimationOnce(uint _tag, float _crossFadeDuration = 0f, AnimationEvent _doneEvent = null, float _animStart = float.MinValue)
        {
            if (SkeletonAnimationAction == null)
                return;

            // Subscribes to the load event only when nothing is pending yet, so the handler is
            // attached once however many requests arrive; a later request disposes the earlier
            // pending one.
            if (SkeletonAnimationAction.IsReady == false)
            {
                if (m_CachedAnimationPlayback == null)
                {
                    SkeletonAnimationAction.OnAnimationLoaded += SkeletonAnimationAction_OnAnimationLoaded;
                }
                else
                {
                    m_CachedAnimationPlayback.Dispose();
                }

                m_CachedAnimationPlayback = new AnimationPlayback()
                {
                    m_eType = AnimationPlayback.EType.Once,
                    m_iTag = _tag,
                    m_fCrossFadeDuration = _crossFadeDuration,
                    m_DoneEvent = _doneEvent,
                    m_fAnimStart = _animStart
                };
                return;
            }

            if (_animStart == float.MinValue)
                _animStart = m_AnimationTimer.GetTime();

            // The clamped node plays the clip once and holds it at its end rather than wrapping
            // around.
            AnimationBlendTreeNode node_clamped = new ClampedAnimationBlendTreeNode(SkeletonAnimationAction.AnimationData, _tag, m_AnimationTimer, _animStart);

            BlendTreeNode node_final;
            // With a done event, the clamped node is wrapped in an event node that raises
            // `_doneEvent`.
            if (_doneEvent != null)
                node_final = new AnimationEventBlendTreeNode(node_clamped, 1f, _doneEvent, true);
            else
                node_final = node_clamped;

            // A zero cross-fade replaces the current blend tree outright.
            if (_crossFadeDuration == 0)
                SkeletonAnimationAction.SetBlendTree(node_final);
            else
            {
                // The current tree becomes the fade source, and the fade starts at `_animStart`;
                // with no current tree there is nothing to fade from, so the new node is set
                // directly.
                BlendTreeNode node_0 = SkeletonAnimationAction.Node;
                if (node_0 != null)
                    SkeletonAnimationAction.SetBlendTree(new TimedCrossFadeBlendTreeNode(node_0, node_final, m_AnimationTimer, _animStart, _crossFadeDuration));
                else
                    SkeletonAnimationAction.SetBlendTree(node_final);
            }
        }

        /// <summary>
        /// Progress comes from `_getProgress` rather than the timer; the timer is used only for the
        /// cross-fade, which starts at the current time.
        /// </summary>
        public void PlayAnimationControlled(uint _tag, Func<float> _getProgress, float _crossFadeDuration = 0f)
        {
            if (SkeletonAnimationAction == null)
                return;

            if (SkeletonAnimationAction.IsReady == false)
            {
                if (m_CachedAnimationPlayback == null)
                {
                    SkeletonAnimationAction.OnAnimationLoaded += SkeletonAnimationAction_OnAnimationLoaded;
                }
                else
                {
                    m_CachedAnimationPlayback.Dispose();
                }

                m_CachedAnimationPlayback = new AnimationPlayback()
                {
                    m_eType = AnimationPlayback.EType.Controlled,
                    m_iTag = _tag,
                    m_GetProgress = _getProgress,
                    m_fCrossFadeDuration = _crossFadeDuration,
                };
                return;
            }

            BlendTreeNode node = new ControllerAnimationBlendTreeNode(SkeletonAnimationAction.AnimationData, _tag, new SyraLin.Control.RequestSingle(_getProgress));

            if (_crossFadeDuration == 0)
                SkeletonAnimationAction.SetBlendTree(node);
            else
            {
                BlendTreeNode node_0 = SkeletonAnimationAction.Node;

                if (node_0 != null)
                    SkeletonAnimationAction.SetBlendTree(new TimedCrossFadeBlendTreeNode(node_0, node, m_AnimationTimer, m_AnimationTimer.GetTime(), _crossFadeDuration));
                else
                    SkeletonAnimationAction.SetBlendTree(node);
            }
        }

        /// <summary>
        /// `_randomizeStartPos` is passed to the timed node, and `_animStart` follows the same
        /// "now" rule as `PlayAnimationOnce`.
        /// </summary>
        public void PlayAnimationLoop(uint _tag, float _crossFadeDuration = 0f, float _animStart = float.MinValue, bool _randomizeStartPos = false)
        {
            if (SkeletonAnimationAction == null)
                return;

            if (SkeletonAnimationAction.IsReady == false)
            {
                if (m_CachedAnimationPlayback == null)
                {
                    SkeletonAnimationAction.OnAnimationLoaded += SkeletonAnimationAction_OnAnimationLoaded;
                }
                else
                {
                    m_CachedAnimationPlayback.Dispose();
                }

                m_CachedAnimationPlayback = new AnimationPlayback()
                {
                    m_eType = AnimationPlayback.EType.Loop,
                    m_iTag = _tag,
                    m_fCrossFadeDuration = _crossFadeDuration,
                    m_fAnimStart = _animStart,
                    m_bRandomizeStartPos = _randomizeStartPos
                };
                return;
            }

            if (_animStart == float.MinValue)
                _animStart = m_AnimationTimer.GetTime();

            BlendTreeNode node = new TimedAnimationBlendTreeNode(SkeletonAnimationAction.AnimationData, _tag, m_AnimationTimer, _animStart, _randomizeStartPos);

            if (_crossFadeDuration == 0)
                SkeletonAnimationAction.SetBlendTree(node);
            else
            {
                BlendTreeNode node_0 = SkeletonAnimationAction.Node;

                if (node_0 != null)
                    SkeletonAnimationAction.SetBlendTree(new TimedCrossFadeBlendTreeNode(node_0, node, m_AnimationTimer, _animStart, _crossFadeDuration));
                else
                    SkeletonAnimationAction.SetBlendTree(node);
            }
        }

        /// <summary>
        /// Pauses only the shared sub-timer, so once, loop and cross-fade timing stop; a controlled
        /// animation still follows its progress callback.
        /// </summary>
        public void PauseAnimation()
        {
            if (SkeletonAnimationAction == null)
                return;

            m_AnimationTimer.Pause();
        }

        public void ResumeAnimation()
        {
            if (SkeletonAnimationAction == null)
                return;

            m_AnimationTimer.Start();
        }

        /// <summary>
        /// Builds one box centred on the object's origin; a size of (2, 4, 6) gives a box from (−1,
        /// −2, −3) to (1, 2, 3).
        /// </summary>
        public void CreatePickingBox(Vector3 _size)
        {
            Vector3 sizeHlf = _size / 2;
            PickingBoxVolume = new PickingBoxVolume();
            PickingBoxVolume.Add(new BoundingBox(-sizeHlf, sizeHlf));
            PickingBoxVolume.PositionWorld = PositionWorld;
        }

        /// <summary>
        /// Each box is centred at its own offset; position (10, 0, 0) and size (2, 2, 2) give a box
        /// from (9, −1, −1) to (11, 1, 1), in coordinates relative to the volume's `PositionWorld`.
        /// </summary>
        public void CreatePickingBox(List<MDPickingBox> _mdPickingBoxes)
        {
            PickingBoxVolume = new PickingBoxVolume();

            foreach (var mdBox in _mdPickingBoxes)
            {
                Vector3 sizeHlf = mdBox.Size.ToVector3() / 2;
                Vector3 boxMin = -sizeHlf;
                Vector3 boxMax = sizeHlf;

                // Move box into position.
                boxMin = mdBox.Position.ToVector3() + boxMin;
                boxMax = mdBox.Position.ToVector3() + boxMax;

                PickingBoxVolume.Add(new BoundingBox(boxMin, boxMax));
            }

            // The volume is positioned once here and then kept in step by
            // `OnPositionWorldChanged`.
            PickingBoxVolume.PositionWorld = PositionWorld;
        }

        #region Animation Actions
        /// <summary>
        /// Hides the locator by overriding its joint scale to zero; a tag that is already hidden,
        /// or a mesh without a skeleton action, leaves things unchanged.
        /// </summary>
        protected void HideLocator(uint _locatorTag)
        {
            if (SkeletonAnimationAction == null)
                return;

            if (m_LocatorPostProcessing.ContainsKey(_locatorTag))
                return;

            JointScaleOverridePostProcessing postProcessing =
               new JointScaleOverridePostProcessing(_locatorTag, Vector3.Zero);

            m_LocatorPostProcessing.Add(_locatorTag, postProcessing);
            SkeletonAnimationAction.AddPostProcessing(postProcessing);
        }

        #endregion

        /// <summary>
        /// Sets the grid node's local matrix to a pure translation, so any rotation the
        /// four-argument constructor placed on the grid node is not carried over; the rotation set
        /// through `Rotation` on `Node` is unaffected.
        /// </summary>
        private void OnPositionWorldChanged()
        {
            Matrix newWorldTM = Matrix.FromTranslation(PositionWorld);
            GridNode.SetLocalCoordinates(new CoordinateSystem(newWorldTM));

            if (PickingBoxVolume != null)
                PickingBoxVolume.PositionWorld = PositionWorld;
        }


    }
}
