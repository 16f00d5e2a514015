/*
 * A node that draws one mesh loaded through the resource manager. The mesh arrives through
 * MeshLoaded, which resets child links and recomputes position and volume. Until the mesh reports
 * ready, CollectNodeDrawables adds nothing. Static locators and the bounding volume come from the
 * mesh once it is set.
 */
using System;

using SyraLin.Scene;
using SyraLin.Math;
using SyraLin.ToolSupport.Draw;

namespace SyraLin.Draw
{
    public class MeshNode : Node
    {
        public event EventHandler OnMeshLoaded;

        internal IMesh m_Mesh;

        private DrawStatistic m_CachedStatistic;

        /// <summary>
        /// The base gets finalConstructor false, so UpdatePositionAndVolume runs here once unless a
        /// derived constructor takes over.
        /// </summary>
        public MeshNode(Scene scene, ResourceManager manager, string path, ResourceSet resourceSet = null, INodeLink link = null, bool finalConstructor = true) : base(scene, link, false)
        {
            if (!string.IsNullOrEmpty(path))
            {
                manager.LoadMesh(path, MeshLoaded, null, resourceSet);
            }

            if (finalConstructor)
            {
                UpdatePositionAndVolume();
            }
        }

        /// <summary>
        /// A null or empty path clears the mesh at once through MeshLoaded(null, null).
        /// </summary>
        public void SetMesh(ResourceManager manager, string path, ResourceSet resourceSet = null)
        {
            if (!string.IsNullOrEmpty(path))
            {
                manager.LoadMesh(path, MeshLoaded, null, resourceSet);
            }
            else
            {
                MeshLoaded(null, null);
            }
        }

        protected override void CollectNodeDrawables(NodeList list, int contextId)
        {
            if (IsMeshLoaded)
            {
                // A cached statistic is passed to the mesh on the next collection with a ready
                // mesh, then dropped, so it is added only once.
                if (m_CachedStatistic != null)
                {
                    IDrawableStatistic statisticObject = m_Mesh as IDrawableStatistic;
                    if (statisticObject != null)
                    {
                        statisticObject.AddToStatistic(m_CachedStatistic);
                    }
                    m_CachedStatistic = null;
                }

                list.AddDrawable(this, m_Mesh, contextId, m_SortOrder);
            }
        }

        /// <summary>
        /// Shared load callback, and the mesh may be null. Child links are reset before position
        /// and volume are recomputed from the new mesh, and listeners are told afterwards.
        /// </summary>
        protected void MeshLoaded(IMesh mesh, object context)
        {
            m_Mesh = mesh;

            ResetChildLinks();
            UpdatePositionAndVolume();

            if (OnMeshLoaded != null)
            {
                OnMeshLoaded(this, EventArgs.Empty);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsMeshLoaded { get { return m_Mesh != null && m_Mesh.IsReady; } }

        /// <summary>
        /// Returns -1 before a mesh is set, and always reports a static locator.
        /// </summary>
        internal override int GetLocatorSlot(uint tag, out bool staticLocator)
        {
            staticLocator = true;
            if (m_Mesh == null)
            {
                return -1;
            }
            return m_Mesh.GetStaticLocatorSlot(tag);
        }

        /// <summary>
        /// Requires m_Mesh, which holds whenever the slot came from GetLocatorSlot.
        /// </summary>
        internal override Matrix GetStaticLocatorPosition(int slot)
        {
            return m_Mesh.GetStaticLocatorPosition(slot);
        }

        /// <summary>
        /// Without a mesh, the volume is the default point box. With one, the mesh's box is
        /// transformed by the world matrix.
        /// </summary>
        protected override BoundingBox CalculateNodeVolume()
        {
            if (m_Mesh == null)
            {
                return base.CalculateNodeVolume();
            }

            return m_Mesh.BoundingBox.Transform(m_WorldCoordinates.Matrix);
        }
    }
}
