/*
 * A drawable scene node. It adds render-pass bits, a sort order, per-frame skip flags, force-draw
 * and force-update registration with the scene, and a small tag-keyed instance-data table read
 * through IInstanceData. CollectDrawables walks the subtree and lets each node add its own
 * drawables through CollectNodeDrawables. BeginUpdate clears the skip flags at the start of each
 * update, so skip requests last one frame. The static constructor sets the shared node-type slot
 * for DRAW, and the static hooks can clear and fetch it again.
 */
using System;
using System.ComponentModel;

using SyraLin.Scene;
using SyraLin.Math;
using SyraLin.Control;

namespace SyraLin.Draw
{
    public class Node : SyraLin.Scene.Node, IInstanceData
    {
        /// <summary>
        /// Sets the shared node type to 0 until InitializeNodeType runs.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetNodeType();
        }

        internal static void VersionChangeRestart()
        {
            InitializeNodeType();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
            InitializeNodeType();
        }

        /// <summary>
        /// Bit mask in which bit n means render pass n is enabled. It starts as the scene default.
        /// </summary>
        protected int m_RenderPasses;

        protected int m_SortOrder;
        /// <summary>
        /// Flags combine, so SkipNode | SkipChilds skips the whole subtree.
        /// </summary>
        [Flags]
        private enum CollectDrawableState
        {
            RenderAll = 0,
            SkipNode = 1,
            SkipChilds = 2
        }
        private CollectDrawableState m_CollectDrawableState;

        [Category("Node"), 
        DisplayName("Sort order"), 
        Description("Nodes are drawn sequentially in increasing sort order. Higher values ensure later drawing.")]
        public int SortOrder{
            set{
                m_SortOrder = value;
            }
        }

        /// <summary>
        /// One value shared by every instance and returned by NodeType.
        /// </summary>
        protected static int m_NodeType;

        protected bool m_ForceUpdate;

        protected bool m_ForceDraw;

        /// <summary>
        /// Grows by one entry per new tag. Entries are never removed, so slot indexes stay valid.
        /// </summary>
        private InstanceDataSlot[] m_InstanceData;

        static Node()
        {
            m_NodeType = SyraLin.Scene.Scene.GetNodeTypeSlot("DRAW");
        }

        public Node(Scene scene, INodeLink link = null, bool finalConstructor = true) : base(scene, link)
        {
            m_RenderPasses = scene.DefaultRenderPasses;
            if (finalConstructor)
            {
                UpdatePositionAndVolume();
            }
        }


        /// <summary>
        /// Only one tag is recognized, and it returns a delegate to SetLocalCoordinates. Every
        /// other tag gives null.
        /// </summary>
        public override object GetSetDelegate(uint tag)
        {
            switch (tag)
            {
                case 0xe5b929a6:
                    return new SetCoordinateSystem(SetLocalCoordinates);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Leaving the scene withdraws the node from the scene's force lists. The flags are kept,
        /// so OnInclude can register it again.
        /// </summary>
        protected override void OnExclude()
        {
            base.OnExclude();
            if (m_ForceDraw)
            {
                ((Scene)m_Scene).RemoveForceDrawNode(this);
            }
            if (m_ForceUpdate)
            {
                ((Scene)m_Scene).RemoveForceUpdateNode(this);
            }
        }

        protected override void OnInclude()
        {
            base.OnInclude();
            if (m_ForceDraw)
            {
                ((Scene)m_Scene).AddForceDrawNode(this);
            }
            if (m_ForceUpdate)
            {
                ((Scene)m_Scene).AddForceUpdateNode(this);
            }
        }

        [Browsable(false)]
        override public int NodeType { get { return m_NodeType; } }

        /// <summary>
        /// Depth-first: a node's own drawables come before its children's. Skipping the node alone
        /// does not skip its children.
        /// </summary>
        public void CollectDrawables(NodeList list, int contextId)
        {
            if ((m_CollectDrawableState & CollectDrawableState.SkipNode) == 0)
            {
                CollectNodeDrawables(list, contextId);
            }

            if (m_Childs != null && (m_CollectDrawableState & CollectDrawableState.SkipChilds) == 0)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    Node child = m_Childs[i] as Node;
                    if (child != null)
                    {
                        child.CollectDrawables(list, contextId);
                    }
                }
            }
        }

        protected virtual void CollectNodeDrawables(NodeList list, int contextId) { }

        //
        // render passes
        //
        [Browsable(false)]
        public int RenderPasses { get { return m_RenderPasses; } }

        /// <summary>
        /// Example: pass 3 on mask 0b0001 gives 0b1001, and the shift takes pass modulo 32. With
        /// includeChilds, every drawable descendant gets the same bit. Non-drawable children, and
        /// everything below them, are passed over.
        /// </summary>
        public void EnableRenderPass(int pass, bool includeChilds = true)
        {
            m_RenderPasses |= (1 << pass);

            if (includeChilds && m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    Node child = m_Childs[i] as Node;
                    if (child != null)
                    {
                        child.EnableRenderPass(pass, true);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the bit the same way, so pass 0 on 0b1001 gives 0b1000.
        /// </summary>
        public void DisableRenderPass(int pass, bool includeChilds = true)
        {
            m_RenderPasses &= ~(1 << pass);

            if (includeChilds && m_Childs != null)
            {
                for (int i = 0; i < m_Childs.Count; ++i)
                {
                    Node child = m_Childs[i] as Node;
                    if (child != null)
                    {
                        child.DisableRenderPass(pass, true);
                    }
                }
            }
        }

        private struct InstanceDataSlot
        {
            public UInt32 Tag;
            public object Value;
        }

        [Browsable(false)]
        public bool ForceUpdate
        {
            // Only a change touches the scene, so setting true twice registers the node once.
            set
            {
                if (m_ForceUpdate != value)
                {
                    m_ForceUpdate = value;
                    if (m_ForceUpdate)
                    {
                        ((Scene)m_Scene).AddForceUpdateNode(this);
                    }
                    else
                    {
                        ((Scene)m_Scene).RemoveForceUpdateNode(this);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the flag without changing the scene's list.
        /// </summary>
        internal void ResetForceUpdate()
        {
            m_ForceUpdate = false;
        }

        [Browsable(false)]
        public bool ForceDraw
        {
            set
            {
                if (m_ForceDraw != value)
                {
                    m_ForceDraw = value;
                    if (m_ForceDraw)
                    {
                        ((Scene)m_Scene).AddForceDrawNode(this);
                    }
                    else
                    {
                        ((Scene)m_Scene).RemoveForceDrawNode(this);
                    }
                }
            }
        }

        internal void ResetForceDraw()
        {
            m_ForceDraw = false;
        }

        /// <summary>
        /// Replaces the value of an existing tag or appends a slot. The array grows by exactly one,
        /// so n distinct tags cost n resizes.
        /// </summary>
        public void SetInstanceData(UInt32 tagCode, object value)
        {
            if (m_InstanceData == null)
            {
                m_InstanceData = new InstanceDataSlot[1];
                m_InstanceData[0].Tag = tagCode;
                m_InstanceData[0].Value = value;
                return;
            }

            for (int i = 0; i < m_InstanceData.Length; ++i)
            {
                if (m_InstanceData[i].Tag == tagCode)
                {
                    m_InstanceData[i].Value = value;
                    return;
                }
            }

            Array.Resize<InstanceDataSlot>(ref m_InstanceData, m_InstanceData.Length + 1);
            int len = m_InstanceData.Length - 1;
            m_InstanceData[len].Tag = tagCode;
            m_InstanceData[len].Value = value;
        }

        /// <summary>
        /// Runs at the start of each frame's Update, so skip requests from an earlier frame are
        /// dropped.
        /// </summary>
        protected override void BeginUpdate()
        {
            m_CollectDrawableState = CollectDrawableState.RenderAll;
        }

        /// <summary>
        /// Only takes effect when called after this frame's BeginUpdate, for example from an action
        /// during Update.
        /// </summary>
        public void SkipNodeRender()
        {
            m_CollectDrawableState |= CollectDrawableState.SkipNode;
        }

        public void SkipChildRender()
        {
            m_CollectDrawableState |= CollectDrawableState.SkipChilds;
        }

        /// <summary>
        /// Defaults: no locators, and position queries return identity.
        /// </summary>
        internal virtual int GetLocatorSlot(UInt32 tag, out bool staticLocator)
        {
            staticLocator = true;
            return -1;
        }

        internal virtual Matrix GetStaticLocatorPosition(int slot)
        {
            return Matrix.Identity;
        }

        internal virtual Matrix GetDynamicLocatorPosition(int slot)
        {
            return Matrix.Identity;
        }

        /// <summary>
        /// slot must be a valid index, from GetSlotByTag or from an earlier SetInstanceData.
        /// </summary>
        public object GetValue(int slot)
        {
            return m_InstanceData[slot].Value;
        }

        public void SetValue(int slot, object value)
        {
            m_InstanceData[slot].Value = value;
        }

        /// <summary>
        /// Linear search that returns -1 when the table is empty or the tag is absent.
        /// </summary>
        public int GetSlotByTag(UInt32 tag)
        {
            if (m_InstanceData == null)
            {
                return -1;
            }

            for (int i = 0; i < m_InstanceData.Length; ++i)
            {
                if (m_InstanceData[i].Tag == tag)
                {
                    return i;
                }
            }

            return -1;
        }

        public static void ResetNodeType()
        {
            m_NodeType = 0;
        }

        public static void InitializeNodeType()
        {
            m_NodeType = SyraLin.Scene.Scene.GetNodeTypeSlot("DRAW");
        }

        /// <summary>
        /// The attribute keeps the runtime from inlining or optimizing this counter increment.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }
    }
}
