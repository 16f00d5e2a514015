/*
 * Extends the base scene with drawing state: a device and resource manager, up to 32 named render
 * passes with CRC keys and a default-pass bit mask, optional per-scene instance data, and lists of
 * nodes that are updated or drawn whatever the spatial query returns. Each UpdateSceneElements
 * call first gathers nodes from the draw-slot DAQ, either all of them or only those inside a
 * frustum. It passes those nodes and the always-visible nodes to the caller's draw list, appends
 * every node from the other DAQ slots, and updates them all. Forced updates run next, and queued
 * scene events fire last. Static state holds the draw node slot and a per-type layout table, and
 * the version-change hooks rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Draw.Sensor;
using SyraLin.Display;
using SyraLin.RemoteBridge;

namespace SyraLin.Draw
{
    public class Scene : SyraLin.Scene.Scene
    {
        /// <summary>
        /// Drops the static draw state, leaving the layout table null and the draw slot at 0 until
        /// InitDrawStatics runs again.
        /// </summary>
        [SyraLin.Base.MergerCustomReset]
        internal static void VersionChangeReset()
        {
            ResetDrawStatics();
        }

        internal static void VersionChangeRestart()
        {
            InitDrawStatics();
        }

        /// <summary>
        /// Bumps the shared reset counter before rebuilding the static draw state.
        /// </summary>
        internal static void VersionChangeInit()
        {
            IncrementDrawResetCounter();
            InitDrawStatics();
        }

        /// <summary>
        /// When resourceManager is null, a new one is built on the given device; the box and levels
        /// go to the base class, which builds the DAQs.
        /// </summary>
        [MagmaExport]
        public Scene(IDevice device, BoundingBox box, int levels = 6, ResourceManager resourceManager = null) : base(box, levels)
        {
            m_Device = device;
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager(m_Device);
            }
            m_ResourceManager = resourceManager;
        }

        public IDevice Device
        {
            get { return m_Device; }
        }

        public ResourceManager ResourceManager
        {
            get { return m_ResourceManager; }
        }

        public void SetDataLayout(InstanceDataLayout layout)
        {
            m_SceneData = new InstanceData(layout);
        }

        /// <summary>
        /// Writes into the instance data created by SetDataLayout; until that call m_SceneData is
        /// null, so this call throws.
        /// </summary>
        public void SetSceneData(int slot, object data)
        {
            m_SceneData.SetValue(slot, data);
        }

        public override void Clear()
        {
            base.Clear();

            // Forced update & visible nodes has to be cleared aswell
            foreach (Node node in m_AlwaysUpdateNodes)
            {
                node.ResetForceUpdate();
            }

            foreach (Node node in m_AlwaysVisibleNodes)
            {
                node.ResetForceDraw();
            }

            // Setting the dirty flag makes the next update rebuild the cached array from the now
            // empty list, so cleared nodes stop getting forced updates.
            m_AlwaysUpdateNodes.Clear();
            m_AlwaysUpdateNodesDirty = true;
            m_AlwaysVisibleNodes.Clear();
            m_Sensors.Clear();
        }

        /// <summary>
        /// Slot indexes both 32-entry arrays and one bit of an int mask, so it must lie in 0..31. A
        /// null or empty name gets key 0 instead of a CRC. Example: RegisterRenderPass(3, "Shadow",
        /// true) sets bit value 8 in DefaultRenderPasses, and a later call for slot 3 with
        /// defaultPass false clears it.
        /// </summary>
        [MagmaExport]
        public void RegisterRenderPass(int slot, string name, bool defaultPass)
        {
            m_RenderPasses[slot] = name;
            if (string.IsNullOrEmpty(name))
            {
                m_RenderPassesKeys[slot] = 0;
            }
            else
            {
                m_RenderPassesKeys[slot] = Crc32.FromString(name);
            }

            if (defaultPass)
            {
                m_DefaultRenderPasses |= 1 << slot;
            }
            else
            {
                m_DefaultRenderPasses &= ~(1 << slot);
            }

            // LastRenderPass is recomputed from scratch as the highest slot with a non-null name,
            // so registering null in the top slot lowers it, while an empty string still counts.
            // With passes in slots 0 and 5 it is 5; with none it is -1.
            m_LastRenderPass = -1;
            for (int i = 0; i < m_RenderPasses.Length; ++i)
            {
                if (m_RenderPasses[i] != null)
                {
                    m_LastRenderPass = i;
                }
            }
        }

        /// <summary>
        /// Returns the CRC stored for the slot, or 0 for a slot never registered or registered
        /// without a name.
        /// </summary>
        public uint GetPassKey(int pass)
        {
            return m_RenderPassesKeys[pass];
        }

        public int DefaultRenderPasses
        {
            get { return m_DefaultRenderPasses; }
        }

        public int LastRenderPass
        {
            get { return m_LastRenderPass; }
        }

        public InstanceData SceneData
        {
            get { return m_SceneData; }
        }

        /// <summary>
        /// Updates every node in every DAQ with no spatial test; draw-slot nodes are copied into
        /// drawNodes before any node is updated. Sensors are updated only by the frustum overload.
        /// </summary>
        public void UpdateSceneElements(NodeList drawNodes = null)
        {
            m_UpdateNodeList.Clear();

            m_DAQ[m_DrawNodeSlot].GetAll(m_UpdateNodeList);
            if (drawNodes != null)
            {
                for (int i = 0; i < m_UpdateNodeList.Count; ++i)
                {
                    drawNodes.AddNode((Node)m_UpdateNodeList[i]);
                }

                for (int i = 0; i < m_AlwaysVisibleNodes.Count; ++i)
                {
                    drawNodes.AddNode(m_AlwaysVisibleNodes[i]);
                }
            }

            // Nodes of the other slots are appended after drawNodes has been filled, so they are
            // updated in full each frame but never reach the draw list.
            for (int i = 0; i < m_DAQ.Length; ++i)
            {
                if (i != m_DrawNodeSlot)
                {
                    m_DAQ[i].GetAll(m_UpdateNodeList);
                }
            }

            UpdateNodeList(m_UpdateNodeList);

            // The forced-update array is a snapshot, rebuilt only when the list changed, so nodes
            // added or removed while the loop below runs take effect on the next call.
            if (m_AlwaysUpdateNodesDirty)
            {
                m_AlwaysUpdateNodesArray = m_AlwaysUpdateNodes.ToArray();
                m_AlwaysUpdateNodesDirty = false;
            }

            for (int i = 0; i < m_AlwaysUpdateNodesArray.Length; ++i)
            {
                m_AlwaysUpdateNodesArray[i].Update();
            }

            // Events run last, so queued callbacks see the scene after all node updates and
            // removals.
            DispatchSceneEvents();
        }

        public void UpdateSceneElements(BoundingFrustum frustum, NodeList drawNodes = null)
        {
            m_UpdateNodeList.Clear();

            // Only draw-slot nodes inside the frustum are gathered for drawing and updating;
            // always-visible nodes are added wherever they are.
            m_DAQ[m_DrawNodeSlot].Query(frustum, m_UpdateNodeList);
            if (drawNodes != null)
            {
                for (int i = 0; i < m_UpdateNodeList.Count; ++i)
                {
                    drawNodes.AddNode((Node)m_UpdateNodeList[i]);
                }

                for (int i = 0; i < m_AlwaysVisibleNodes.Count; ++i)
                {
                    drawNodes.AddNode(m_AlwaysVisibleNodes[i]);
                }
            }

            for (int i = 0; i < m_DAQ.Length; ++i)
            {
                if (i != m_DrawNodeSlot)
                {
                    m_DAQ[i].GetAll(m_UpdateNodeList);
                }
            }

            UpdateNodeList(m_UpdateNodeList);

            if (m_AlwaysUpdateNodesDirty)
            {
                m_AlwaysUpdateNodesArray = m_AlwaysUpdateNodes.ToArray();
                m_AlwaysUpdateNodesDirty = false;
            }
            for (int i = 0; i < m_AlwaysUpdateNodesArray.Length; ++i)
            {
                m_AlwaysUpdateNodesArray[i].Update();
            }

            // Sensors run after all node updates, so they observe this frame's node state.
            for (int i = 0; i < m_Sensors.Count; ++i)
            {
                m_Sensors[i].Update();
            }

            DispatchSceneEvents();
        }

        /// <summary>
        /// The index advances only on None, because Remove and RemoveAndDispose delete the entry
        /// with RemoveAt, which shifts the next node into position i. Example: for [A, B, C] where
        /// B returns Remove, the list becomes [A, C] and i stays 1, so C is updated next. Each
        /// removal also takes the node out of its DAQ through RemoveNode, and any other result
        /// throws.
        /// </summary>
        protected void UpdateNodeList(List<SyraLin.Scene.Node> nodes)
        {
            int i = 0;
            while (i < nodes.Count)
            {
                SyraLin.Scene.Node node = nodes[i];
                SyraLin.Scene.Node.UpdateResult result = node.Update();

                switch(result)
                {
                case SyraLin.Scene.Node.UpdateResult.None:
                    {
                        ++i;
                    }
                    break;
                case SyraLin.Scene.Node.UpdateResult.Remove:
                    {
                        RemoveNode(node);
                        nodes.RemoveAt(i);
                    }
                    break;
                case SyraLin.Scene.Node.UpdateResult.RemoveAndDispose:
                    {
                        RemoveNode(node);
                        nodes.RemoveAt(i);

                        // Disposal comes after the node is out of both the DAQ and the list, and
                        // only for nodes that implement IDisposable.
                        IDisposable disposable = node as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    break;
                default:
                    throw new Exception();
                }
            }
        }

        /// <summary>
        /// Force-update changes only mark the cached array dirty; the update loop rebuilds it on
        /// its next run.
        /// </summary>
        internal void AddForceUpdateNode(Node node)
        {
            m_AlwaysUpdateNodes.Add(node);
            m_AlwaysUpdateNodesDirty = true;
        }

        internal void RemoveForceUpdateNode(Node node)
        {
            m_AlwaysUpdateNodes.Remove(node);
            m_AlwaysUpdateNodesDirty = true;
        }

        internal void AddForceDrawNode(Node node)
        {
            m_AlwaysVisibleNodes.Add(node);
        }

        internal void RemoveForceDrawNode(Node node)
        {
            m_AlwaysVisibleNodes.Remove(node);
        }

        /// <summary>
        /// Queued actions run once at the end of the next UpdateSceneElements call and are then
        /// dropped.
        /// </summary>
        internal void AddSceneEvent(System.Action action)
        {
            m_SceneEvents.Add(action);
        }

        /// <summary>
        /// The loop re-reads Count, so an action queued by another action during dispatch runs in
        /// the same pass, before the list is cleared.
        /// </summary>
        protected void DispatchSceneEvents()
        {
            if (m_SceneEvents.Count > 0)
            {
                for (int i = 0; i < m_SceneEvents.Count; ++i)
                {
                    m_SceneEvents[i]();
                }
                m_SceneEvents.Clear();
            }
        }

        public static void ResetDrawStatics()
        {
            m_NodeDataLayouts = null;
            m_DrawNodeSlot = 0;
        }

        /// <summary>
        /// Recreates the layout table and resolves the "DRAW" type name to its slot; the base
        /// node-type list must already exist, because GetNodeTypeSlot reads it.
        /// </summary>
        public static void InitDrawStatics()
        {
            m_NodeDataLayouts = new Dictionary<Type, InstanceDataLayout>();
            m_DrawNodeSlot = Scene.GetNodeTypeSlot("DRAW");
        }

        /// <summary>
        /// NoInlining and NoOptimization keep this increment as its own real method call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementDrawResetCounter()
        {
            Frontend.VersionManager.ResetCounter++;
        }

        protected List<Node> m_AlwaysUpdateNodes = new List<Node>();
        protected Node[] m_AlwaysUpdateNodesArray;
        protected bool m_AlwaysUpdateNodesDirty = true;
        protected List<Node> m_AlwaysVisibleNodes = new List<Node>();
        protected List<BaseSensor> m_Sensors = new List<BaseSensor>();
        protected string[] m_RenderPasses = new string[32];
        protected uint[] m_RenderPassesKeys = new uint[32];
        protected int m_DefaultRenderPasses;
        protected int m_LastRenderPass = -1;
        protected InstanceData m_SceneData;
        protected IDevice m_Device;
        protected ResourceManager m_ResourceManager;
        protected List<SyraLin.Scene.Node> m_UpdateNodeList = new List<SyraLin.Scene.Node>();
        protected List<System.Action> m_SceneEvents = new List<System.Action>();

        /// <summary>
        /// Index into m_DAQ for drawable nodes, shared by all drawing scenes.
        /// </summary>
        protected static int m_DrawNodeSlot;
        protected static Dictionary<Type, InstanceDataLayout> m_NodeDataLayouts = new Dictionary<Type, InstanceDataLayout>();

        /// <summary>
        /// Runs after the static field initializers and registers "DRAW" in the base node-type
        /// list.
        /// </summary>
        static Scene()
        {
            m_DrawNodeSlot = Scene.GetNodeTypeSlot("DRAW");
        }
    }
}
