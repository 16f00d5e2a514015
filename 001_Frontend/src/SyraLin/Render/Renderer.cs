/*
 * Drives one frame from fixed-size slots of scenes, cameras and node lists, plus an ordered list
 * of render steps. UpdateFrame resets the node lists, caches per-camera matrices and frustums,
 * advances each scene, fills each node list from its configured scene culled by its configured
 * camera, and then runs the steps. Steps call back into SetCurrentNodeList and CurrentNodeList,
 * and every node list binds the same view-data object.
 */
using System;
using System.Collections.Generic;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Camera;
using SyraLin.Draw;

namespace SyraLin.Render
{
    public class Renderer
    {
        protected SyraLin.Display.IDevice m_Device;

        protected float m_ViewportWidth = 1.0f;
        protected float m_ViewportHeight = 1.0f;

        protected Scene.Scene[] m_Scene;
        protected ICamera[] m_Camera;

        protected NodeList[] m_DrawNodes;
        protected NodeListConfig[] m_DrawNodesConfig;

        protected List<IStep> m_Steps = new List<IStep>();

        /// <summary>
        /// Per-camera caches indexed by camera slot, filled in UpdateFrame and read by
        /// SetCurrentNodeList.
        /// </summary>
        protected SyraLin.Math.Matrix[] cameraMatrix;
        protected SyraLin.Math.Matrix[] viewMatrix;
        protected SyraLin.Math.Vector3[] cameraPosition;
        protected SyraLin.Math.Vector2[] viewSize;
        protected BoundingFrustum[] cameraFrustum;

        protected InstanceData m_GlobalData;
        protected InstanceData m_ViewData;

        /// <summary>
        /// Pairs a node list with the scene slot it draws from and the camera slot that culls it
        /// and supplies its view data.
        /// </summary>
        protected struct NodeListConfig
        {
            public int m_Scene;
            public int m_Camera;

            public NodeListConfig(int scene, int camera)
            {
                m_Scene = scene;
                m_Camera = camera;
            }
        }

        public Renderer(SyraLin.Display.IDevice device, int sceneCount, int cameraCount, int nodeListCount)
        {
            m_Device = device;

            m_Scene = new Scene.Scene[sceneCount];
            m_Camera = new ICamera[cameraCount];
            m_DrawNodes = new NodeList[nodeListCount];

            // With zero node lists no view data is created, so SetCurrentNodeList must not be
            // called in that case.
            if(m_DrawNodes.Length > 0)
            {
                // Entry order fixes the slot numbers 0 to 3 that SetCurrentNodeList writes: clip
                // matrix, camera position, view matrix and view size.
                InstanceDataLayout.Entry[] entries = new InstanceDataLayout.Entry[]
                {
                    new InstanceDataLayout.Entry(Crc32.FromString("WorldToClip"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(SyraLin.Math.Matrix)),
                    new InstanceDataLayout.Entry(Crc32.FromString("CameraPosition"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(SyraLin.Math.Vector3)),
                    new InstanceDataLayout.Entry(Crc32.FromString("WorldToView"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(SyraLin.Math.Matrix)),
                    new InstanceDataLayout.Entry(Crc32.FromString("ViewSize"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(SyraLin.Math.Vector2)),
                };

                InstanceDataLayout layout = new InstanceDataLayout(entries);
                m_ViewData = new InstanceData(layout);

                for(int i = 0; i < m_DrawNodes.Length; ++i)
                {
                    m_DrawNodes[i] = new NodeList();
                    m_DrawNodes[i].SetInstanceData(0, m_GlobalData);
                    m_DrawNodes[i].SetInstanceData(1, m_ViewData);
                }
            }

            // Entries stay zeroed until ConfigNodeList is called, so an unconfigured list uses
            // scene 0 and camera 0.
            m_DrawNodesConfig = new NodeListConfig[nodeListCount];

            cameraMatrix = new Math.Matrix[m_Camera.Length];
            viewMatrix = new Math.Matrix[m_Camera.Length];
            cameraFrustum = new BoundingFrustum[m_Camera.Length];
            cameraPosition = new Vector3[m_Camera.Length];
            viewSize = new Vector2[m_Camera.Length];
        }

        public void UpdateFrame(SyraLin.Display.ISwapChain swapChain, SyraLin.Display.IDeviceContext context)
        {
            // The viewport spans the whole swap chain; MinDepth and the top-left corner are left
            // unset here.
            SyraLin.Display.Viewport viewport = new SyraLin.Display.Viewport();
            viewport.Height = swapChain.Height;
            viewport.Width = swapChain.Width;
            viewport.MaxDepth = 1.0f;
            context.SetViewport(viewport);

            foreach (NodeList list in m_DrawNodes)
                list.Reset();

            // Null camera slots are skipped and keep the values cached in an earlier frame, or the
            // arrays' defaults. A node list configured to such a camera is culled against that
            // older frustum.
            for (int i = 0; i < m_Camera.Length; ++i)
            {
                if (m_Camera[i] != null)
                {
                    cameraMatrix[i] = m_Camera[i].GetCameraMatrix(swapChain.Width, swapChain.Height);
                    viewMatrix[i] = m_Camera[i].GetViewMatrix();
                    cameraPosition[i] = m_Camera[i].GetCameraPosition();
                    cameraFrustum[i] = new BoundingFrustum(cameraMatrix[i]);
                    viewSize[i] = new SyraLin.Math.Vector2(swapChain.Width, swapChain.Height);
                }
            }

            // Scenes advance their frame before any node list is filled from them.
            foreach (SyraLin.Scene.Scene scene in m_Scene)
                if (scene != null)
                    scene.NextFrame();

            for (int i = 0; i < m_DrawNodes.Length; ++i)
            {
                // The configured scene slot must hold a scene that is also a SyraLin.Draw.Scene. A
                // null slot makes the UpdateSceneElements call throw, and another Scene subtype
                // makes the cast throw.
                m_DrawNodes[i].SetScene((SyraLin.Draw.Scene)m_Scene[m_DrawNodesConfig[i].m_Scene]); 
                ((SyraLin.Draw.Scene)m_Scene[m_DrawNodesConfig[i].m_Scene]).UpdateSceneElements(cameraFrustum[m_DrawNodesConfig[i].m_Camera], m_DrawNodes[i]);
                m_DrawNodes[i].CollectDrawables();
            }

            // Steps run in the order AddStep received them, after all node lists are filled. Until
            // a SelectNodeListStep has run, CurrentNodeList is null for any draw step.
            foreach (IStep step in m_Steps)
            {
                step.Execute(this, swapChain, context);
            }
        }

        public void SetScene(int index, SyraLin.Scene.Scene scene)
        {
            m_Scene[index] = scene;
        }

        public void SetCamera(int index, ICamera camera)
        {
            m_Camera[index] = camera;
        }

        public void AddStep(IStep step)
        {
            m_Steps.Add(step);
        }

        public void ConfigNodeList(int index, int scene, int camera)
        {
            m_DrawNodesConfig[index] = new NodeListConfig(scene, camera);
        }

        private NodeList m_CurrentNodeList;
        internal NodeList CurrentNodeList { get { return m_CurrentNodeList; } }

        /// <summary>
        /// Copies the camera's cached values into view-data slots 0 to 3, in the constructor's
        /// layout order. The camera index comes from ConfigNodeList and must be a valid camera
        /// slot.
        /// </summary>
        internal void SetCurrentNodeList(int index)
        {
            m_CurrentNodeList = m_DrawNodes[index];
            int camera = m_DrawNodesConfig[index].m_Camera;
            m_ViewData.SetValue<SyraLin.Math.Matrix>(0, cameraMatrix[camera]);
            m_ViewData.SetValue<SyraLin.Math.Vector3>(1, cameraPosition[camera]);
            m_ViewData.SetValue<SyraLin.Math.Matrix>(2, viewMatrix[camera]);
            m_ViewData.SetValue<SyraLin.Math.Vector2>(3, viewSize[camera]);
        }
    }
}
