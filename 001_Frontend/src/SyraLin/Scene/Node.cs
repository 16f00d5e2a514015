/*
 * Base node of the scene graph. A node has local and world coordinates, optional children,
 * per-frame actions, attachments, and a volume covering itself and all its children. A root node,
 * with no parent link, is registered with the scene, while a linked node lives in its parent's
 * child list. Volume changes climb until a root reports them to the scene. Update runs once per
 * scene frame, actions first and children second, and tells the caller whether to remove or
 * dispose the node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using SyraLin.Math;

namespace SyraLin.Scene
{
    public abstract class Node : INodePropertyAccess
    {
        [Browsable(false)]
        public abstract int NodeType { get; }

        /// <summary>
        /// True from construction. RemoveFromScene and ForceRemoveFromDAQ clear it, and
        /// ReparentNode sets it again.
        /// </summary>
        protected bool m_IsInScene = true;

        protected Scene m_Scene;

        protected INodeLink m_ParentLink;

        protected CoordinateSystem m_LocalCoordinates = CoordinateSystem.Origin;
        protected CoordinateSystem m_WorldCoordinates = CoordinateSystem.Origin;

        /// <summary>
        /// Frame of the last Update, so a node reached twice in one frame runs its actions only
        /// once.
        /// </summary>
        protected int m_LastUpdateFrame;
        protected UpdateResult m_LastUpdateResult;

        protected List<Node> m_Childs;
        protected List<INodeAction> m_Actions;
        protected List<INodeAttachment> m_Attachments;

        /// <summary>
        /// Starts infinite in every direction, so the first finite volume differs and triggers
        /// NodeVolumeChanged.
        /// </summary>
        protected BoundingBox m_Volume = new BoundingBox(new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity), new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity));

        /// <summary>
        /// uint.MaxValue means the node is not registered with the scene, so NodeVolumeChanged
        /// calls AddNode rather than UpdateNode.
        /// </summary>
        protected UInt32 m_DAQIndex = 0xffffffff;

        /// <summary>
        /// A linked node joins its parent's child list at once, which recomputes the parent. A root
        /// node reaches the scene later, when its first volume change calls AddNode.
        /// </summary>
        public Node(Scene scene, INodeLink link = null)
        {
            m_Scene = scene;
            m_ParentLink = link;

            if (link != null)
            {
                link.Parent.AddChild(this);
            }
        }

        [Browsable(false)]
        public Scene Scene { get { return m_Scene; } }

        [Browsable(false)]
        public INodeLink ParentLink { get { return m_ParentLink; } }

        [Browsable(false)]
        public CoordinateSystem LocalCoordinates
        {
            get { return m_LocalCoordinates; }
        }

        /// <summary>
        /// Stores a copy, then recomputes world coordinates and volumes for this subtree.
        /// </summary>
        public void SetLocalCoordinates(CoordinateSystem coordinates)
        {
            m_LocalCoordinates = new CoordinateSystem(coordinates);
            UpdatePositionAndVolume();
        }

        [Browsable(false)]
        public CoordinateSystem WorldCoordinates
        {
            get { return m_WorldCoordinates; }
        }

        /// <summary>
        /// Only root nodes respond, since world and local coordinates coincide for them. Linked
        /// nodes ignore the call.
        /// </summary>
        public void SetWorldCoordinates(CoordinateSystem coordinates)
        {
            if (m_ParentLink == null)
            {
                SetLocalCoordinates(coordinates);
            }
        }

        /// <summary>
        /// The link's child coordinates for the origin give the world placement of the link point.
        /// </summary>
        public void SetWorldCoordinates(INodeLink nodeLink)
        {
            SetWorldCoordinates(nodeLink.CalculateChildCoordinates(CoordinateSystem.Origin));
        }

        /// <summary>
        /// A second call returns at once. A root leaves the scene, and a child leaves its parent's
        /// list and loses its link. Then the whole subtree is excluded.
        /// </summary>
        public void RemoveFromScene()
        {
            if (!m_IsInScene)
            {
                return;
            }

            m_IsInScene = false;

            if (m_ParentLink == null)
            {
                m_Scene.RemoveNode(this);
            }
            else
            {
                m_ParentLink.Parent.RemoveChild(this);
                m_ParentLink = null;
            }

            ExcludeNode();
        }

        /// <summary>
        /// Children are excluded before this node's actions and hook run.
        /// </summary>
        protected void ExcludeNode()
        {
            if (m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    m_Childs[i].ExcludeNode();
                }
            }

            if (m_Actions != null)
            {
                for (int i = 0; i < m_Actions.Count; ++i)
                {
                    m_Actions[i].NodeExcluded(this);
                }
            }

            OnExclude();
        }

        protected virtual void OnExclude() { }

        /// <summary>
        /// Returns early only when the node is in the scene under the same link. Otherwise it
        /// detaches from its current place, attaches to the new parent or the scene, and includes
        /// the subtree. Example: after RemoveFromScene, ReparentNode(null) puts the node back
        /// through AddNode.
        /// </summary>
        public void ReparentNode(INodeLink link = null)
        {
            if (m_IsInScene && m_ParentLink == link)
            {
                return;
            }

            if (m_IsInScene)
            {
                if (m_ParentLink == null)
                {
                    m_Scene.RemoveNode(this);
                }
                else
                {
                    m_ParentLink.Parent.RemoveChild(this);
                }
            }

            m_ParentLink = link;
            m_IsInScene = true;

            if (m_ParentLink == null)
            {
                m_Scene.AddNode(this);
            }
            else
            {
                m_ParentLink.Parent.AddChild(this);
            }

            IncludeNode();
        }

        /// <summary>
        /// Children are included before this node's actions and hook run.
        /// </summary>
        protected void IncludeNode()
        {
            if (m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    m_Childs[i].IncludeNode();
                }
            }

            if (m_Actions != null)
            {
                for (int i = 0; i < m_Actions.Count; ++i)
                {
                    m_Actions[i].NodeIncluded(this);
                }
            }

            OnInclude();
        }

        protected virtual void OnInclude() { }

        [Browsable(false)]
        public BoundingBox Volume { get { return m_Volume; } }

        /// <summary>
        /// Actions run before children. RemoveNode or RemoveAndDisposeNode returns at once and
        /// skips the remaining actions and all children. After a removal the index stays put,
        /// because the next action has shifted into it.
        /// </summary>
        public UpdateResult Update()
        {
            // A second call in the same frame returns the stored result without running anything.
            if (m_LastUpdateFrame == m_Scene.CurrentFrame)
            {
                return m_LastUpdateResult;
            }

            // Runs before the actions, so per-frame state cleared here can be set again by this
            // frame's actions.
            BeginUpdate();

            m_LastUpdateFrame = m_Scene.CurrentFrame;
            m_LastUpdateResult = UpdateResult.None;

            if (m_Actions != null)
            {
                int index = 0;
                while (index < m_Actions.Count)
                {
                    switch (m_Actions[index].Execute(this))
                    {
                        case ActionResult.None:
                            ++index;
                            break;

                        case ActionResult.RemoveAction:
                            {
                                m_Actions[index].RemoveFromNode(this);
                                m_Actions.RemoveAt(index);
                            }
                            break;

                        case ActionResult.RemoveAndDisposeAction:
                            {
                                IDisposable disposable = m_Actions[index] as IDisposable;
                                if (disposable != null)
                                {
                                    disposable.Dispose();
                                }
                                m_Actions[index].RemoveFromNode(this);
                                m_Actions.RemoveAt(index);
                            }
                            break;

                        case ActionResult.RemoveNode:
                            {
                                m_LastUpdateResult = UpdateResult.Remove;
                                return m_LastUpdateResult;
                            }

                        case ActionResult.RemoveAndDisposeNode:
                            {
                                m_LastUpdateResult = UpdateResult.RemoveAndDispose;
                                return m_LastUpdateResult;
                            }
                        default:
                            {
                                // Any unknown result value throws.
                                throw new Exception();
                            }
                    }
                }
            }

            if (m_Childs != null)
            {
                int index = 0;
                while (index < m_Childs.Count)
                {
                    // Remove and RemoveAndDispose drop the child from the list. The index stays
                    // put because the list has shifted.
                    switch (m_Childs[index].Update())
                    {
                        case UpdateResult.None:
                            ++index;
                            break;

                        case UpdateResult.Remove:
                            m_Childs.RemoveAt(index);
                            break;

                        case UpdateResult.RemoveAndDispose:
                            {
                                IDisposable disposable = m_Childs[index] as IDisposable;
                                if (disposable != null)
                                {
                                    disposable.Dispose();
                                }
                                m_Childs.RemoveAt(index);
                            }
                            break;

                        default:
                            {
                                throw new Exception();
                            }
                    }
                }
            }

            return m_LastUpdateResult;
        }

        protected virtual void BeginUpdate() { }

        /// <summary>
        /// The action is in the list before AddToNode runs. Adding the same action twice makes it
        /// run twice per Update.
        /// </summary>
        public void AddAction(INodeAction action)
        {
            if (m_Actions == null)
            {
                m_Actions = new List<INodeAction>();
            }
            m_Actions.Add(action);
            action.AddToNode(this);
        }

        /// <summary>
        /// RemoveFromNode is called only if the action was actually in the list.
        /// </summary>
        public void RemoveAction(INodeAction action)
        {
            if (m_Actions != null)
            {
                if (m_Actions.Remove(action))
                {
                    action.RemoveFromNode(this);
                }
            }
        }

        [Browsable(false)]
        public uint DAQIndex
        {
            get { return m_DAQIndex; }
            set { m_DAQIndex = value; }
        }

        /// <summary>
        /// Marks the node out of the scene and excludes its subtree, leaving the scene and parent
        /// lists unchanged.
        /// </summary>
        internal void ForceRemoveFromDAQ()
        {
            m_IsInScene = false;
            ExcludeNode();
        }

        /// <summary>
        /// World coordinates come from the parent link, or copy the local ones for a root. Each
        /// child is recomputed recursively, and this node's box merged with the children's becomes
        /// the volume. Only a changed volume calls NodeVolumeChanged, while attachments are
        /// notified on every call.
        /// </summary>
        internal void UpdatePositionAndVolume()
        {
            if (m_ParentLink == null)
            {
                m_WorldCoordinates = new CoordinateSystem(m_LocalCoordinates);
            }
            else
            {
                m_WorldCoordinates = m_ParentLink.CalculateChildCoordinates(m_LocalCoordinates);
            }

            BoundingBox volume = CalculateNodeVolume();
            if (m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    Node child = m_Childs[i];
                    child.UpdatePositionAndVolume();
                    BoundingBox childVolume = child.Volume;
                    volume = BoundingBox.Merged(volume, childVolume);
                }
            }

            if (m_Volume != volume)
            {
                m_Volume = volume;
                NodeVolumeChanged();
            }

            if (m_Attachments != null)
            {
                for (int i = 0; i < m_Attachments.Count; ++i)
                {
                    m_Attachments[i].OnMasterPositionChanged();
                }
            }
        }

        /// <summary>
        /// Default volume is a zero-size box at the world position.
        /// </summary>
        protected virtual BoundingBox CalculateNodeVolume()
        {
            Vector3 position = WorldCoordinates.Base;
            return new BoundingBox(position, position);
        }

        /// <summary>
        /// Roots register or update themselves in the scene. Linked nodes ask their parent to
        /// re-merge child volumes, which can climb to the root. Nothing happens once the node is
        /// out of the scene.
        /// </summary>
        protected virtual void NodeVolumeChanged()
        {
            if (m_IsInScene)
            {
                if (m_ParentLink == null)
                {
                    if (m_DAQIndex == uint.MaxValue)
                    {
                        m_Scene.AddNode(this);
                    }
                    else
                    {
                        m_Scene.UpdateNode(this);
                    }
                }
                else
                {
                    m_ParentLink.Parent.ChildVolumeChanged();
                }
            }
        }

        /// <summary>
        /// Uses the children's stored volumes and leaves coordinates alone, so a change climbs the
        /// tree without walking the siblings again.
        /// </summary>
        private void ChildVolumeChanged()
        {
            BoundingBox volume = CalculateNodeVolume();
            if (m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    BoundingBox childVolume = m_Childs[i].Volume;
                    volume = BoundingBox.Merged(volume, childVolume);
                }
            }

            if (m_Volume != volume)
            {
                m_Volume = volume;
                NodeVolumeChanged();
            }
        }

        /// <summary>
        /// Adding a child recomputes this whole subtree, including the new child's world
        /// coordinates.
        /// </summary>
        protected void AddChild(Node child)
        {
            if (m_Childs == null)
            {
                m_Childs = new List<Node>();
            }
            m_Childs.Add(child);

            UpdatePositionAndVolume();
        }

        /// <summary>
        /// An empty list goes back to null, which the null checks elsewhere treat as no children.
        /// </summary>
        protected void RemoveChild(Node child)
        {
            if (m_Childs == null)
            {
                return;
            }

            m_Childs.Remove(child);
            if (m_Childs.Count == 0)
            {
                m_Childs = null;
            }

            UpdatePositionAndVolume();
        }

        /// <summary>
        /// An attachment already present is ignored.
        /// </summary>
        internal void AddAttachment(INodeAttachment attachment)
        {
            if (m_Attachments == null)
            {
                m_Attachments = new List<INodeAttachment>();
            }

            if (!m_Attachments.Contains(attachment))
            {
                m_Attachments.Add(attachment);
            }
        }

        internal void RemoveAttachment(INodeAttachment attachment)
        {
            if (m_Attachments == null)
            {
                return;
            }

            m_Attachments.Remove(attachment);
            if (m_Attachments.Count == 0)
            {
                m_Attachments = null;
            }
        }

        public enum UpdateResult
        {
            None,
            Remove,
            RemoveAndDispose
        }

        public virtual object GetSetDelegate(UInt32 tag)
        {
            return null;
        }

        internal void ResetParentLinkState()
        {
            if (m_ParentLink != null)
            {
                m_ParentLink.Reset();
            }
        }

        /// <summary>
        /// Calls Reset on each direct child's parent link, and the link implementation defines what
        /// that does.
        /// </summary>
        internal void ResetChildLinks()
        {
            if (m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    m_Childs[i].ResetParentLinkState();
                }
            }
        }
    }
}
