using System.Collections.Generic;

using SyraLin.Display;
using SyraLin.Draw.Deferred;

namespace SyraLin.Draw
{
    /// <summary>
    /// Draw queue of one render pass list: the scene adds its visible nodes, CollectDrawables asks
    /// every node for its drawables, DrawAll draws them pass by pass in sort order. The instance
    /// data handed to each draw is global, view, scene and node data (see ShaderInstanceDataSlot),
    /// later layers winning.
    /// </summary>
    public class NodeList
    {
        private struct DrawableEntry
        {
            public Node m_Owner;
            public IDrawable m_Drawable;
            public int m_Context;
            public int m_SortOrder;
        }

        private List<Node> m_Nodes = new List<Node>();
        private List<DrawableEntry> m_Drawables = new List<DrawableEntry>();
        private IInstanceData[] m_InstanceData = new IInstanceData[(int)ShaderInstanceDataSlot.Count];
        private Scene m_Scene;

        /// <summary>
        /// Slot is a ShaderInstanceDataSlot value; Renderer sets Global (0) and View (1).
        /// </summary>
        public void SetInstanceData(int slot, IInstanceData data)
        {
            m_InstanceData[slot] = data;
        }

        /// <summary>
        /// The scene gives the pass keys and the scene data layer.
        /// </summary>
        public void SetScene(Scene scene)
        {
            m_Scene = scene;
        }

        public void AddNode(Node node)
        {
            m_Nodes.Add(node);
        }

        /// <summary>
        /// contextId is the index of the node the collection started from; equal sort orders keep
        /// that order.
        /// </summary>
        public void AddDrawable(Node owner, IDrawable drawable, int contextId, int sortOrder)
        {
            DrawableEntry entry;
            entry.m_Owner = owner;
            entry.m_Drawable = drawable;
            entry.m_Context = contextId;
            entry.m_SortOrder = sortOrder;
            m_Drawables.Add(entry);
        }

        public void CollectDrawables()
        {
            m_Drawables.Clear();
            for (int i = 0; i < m_Nodes.Count; ++i)
            {
                m_Nodes[i].CollectDrawables(this, i);
            }

            // Stable: by sort order, then by collection order.
            m_Drawables.Sort((a, b) => a.m_SortOrder != b.m_SortOrder ? a.m_SortOrder.CompareTo(b.m_SortOrder) : a.m_Context.CompareTo(b.m_Context));
        }

        /// <summary>
        /// Pass n is drawn when bit n is set in passMask and in the owner's RenderPasses.
        /// </summary>
        public void DrawAll(IDeviceContext context, int passMask)
        {
            if (m_Scene == null)
                return;

            m_InstanceData[(int)ShaderInstanceDataSlot.Scene] = m_Scene.SceneData;

            for (int pass = 0; pass <= m_Scene.LastRenderPass; ++pass)
            {
                int bit = 1 << pass;
                if ((passMask & bit) == 0)
                    continue;

                uint passKey = m_Scene.GetPassKey(pass);
                for (int i = 0; i < m_Drawables.Count; ++i)
                {
                    DrawableEntry entry = m_Drawables[i];
                    if ((entry.m_Owner.RenderPasses & bit) == 0)
                        continue;

                    m_InstanceData[(int)ShaderInstanceDataSlot.Node] = entry.m_Owner;
                    entry.m_Drawable.Draw(passKey, context, m_InstanceData, entry.m_Owner.WorldCoordinates);
                }
            }
            m_InstanceData[(int)ShaderInstanceDataSlot.Node] = null;
        }

        /// <summary>
        /// Empties the list for the next frame; scene and instance data stay.
        /// </summary>
        public void Reset()
        {
            m_Nodes.Clear();
            m_Drawables.Clear();
        }

        /// <summary>
        /// NodeList holds no static state.
        /// </summary>
        public static void VersionChangeReset()
        {
        }
    }
}
