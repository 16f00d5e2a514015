/*
 * Base for meshes: holds vertex streams, an optional index buffer, submeshes each with a material
 * and a range, and static locators found by tag. Derived classes fill these fields and set
 * m_IsReady, and Draw does nothing until then. Each submesh is drawn only when its material has a
 * pipeline for the requested render pass.
 */
using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Draw.Mesh
{
    public class BaseMesh : IMesh, IDrawable
    {
        #region Nested classes

        /// <summary>
        /// Named transform stored with the mesh, found by tag through GetStaticLocatorSlot.
        /// </summary>
        public struct StaticLocator
        {
            public uint m_Tag;
            public Matrix m_Position;
        }

        public struct SubMesh
        {
            public IMaterial m_Material;
            /// <summary>
            /// Offset and vertex count give where a submesh's range starts and how many elements it
            /// covers: in the index buffer when the mesh is indexed, otherwise in the vertex
            /// streams.
            /// </summary>
            public int m_Offset;
            public int m_VertexCount;
            public PrimitiveTopology m_Topology;
        }
        #endregion

        #region Variables

        protected bool m_IsReady;
        /// <summary>
        /// Stays Empty until a derived class sets it.
        /// </summary>
        protected BoundingBox m_BoundingBox = BoundingBox.Empty;
        protected bool m_HasIndex;
        protected IBuffer m_IndexBuffer;
        protected IBuffer[] m_VertexBuffers;
        protected SubMesh[] m_SubMeshes;
        protected StaticLocator[] m_StaticLocators;

        #endregion
        #region IDrawable Members

        public void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
        {
            if (!m_IsReady)
            {
                return;
            }

            // Every stream is bound at its own index before any submesh is drawn.
            for (int bufferIndex = 0; bufferIndex < m_VertexBuffers.Length; ++bufferIndex)
            {
                deviceContext.SetVertexBuffer(bufferIndex, m_VertexBuffers[bufferIndex]);
            }
            if (m_HasIndex)
            {
                deviceContext.SetIndexBuffer(m_IndexBuffer);
                for (int subMeshIndex = 0; subMeshIndex < m_SubMeshes.Length; ++subMeshIndex)
                {
                    // Apply binds the material's pipeline for this pass; a false result skips the
                    // submesh, so a mesh can take part in only some passes.
                    if (m_SubMeshes[subMeshIndex].m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
                    {
                        deviceContext.SetPrimitiveTopology(m_SubMeshes[subMeshIndex].m_Topology);
                        deviceContext.DrawIndexed(m_SubMeshes[subMeshIndex].m_VertexCount, m_SubMeshes[subMeshIndex].m_Offset, 0);
                    }
                }
            }
            else
            {
                for (int subMeshIndex = 0; subMeshIndex < m_SubMeshes.Length; ++subMeshIndex)
                {
                    if (m_SubMeshes[subMeshIndex].m_Material.Apply(renderPassKey, deviceContext, instanceData, position))
                    {
                        deviceContext.SetPrimitiveTopology(m_SubMeshes[subMeshIndex].m_Topology);
                        deviceContext.Draw(m_SubMeshes[subMeshIndex].m_VertexCount, m_SubMeshes[subMeshIndex].m_Offset);
                    }
                }
            }
        }

        #endregion
        #region IMesh Members

        public BoundingBox BoundingBox
        {
            get
            {
                return m_BoundingBox;
            }
        }

        public virtual bool IsReady
        {
            get
            {
                return m_IsReady;
            }
        }

        /// <summary>
        /// Linear search; returns -1 when the mesh has no locators or none has the tag, and the
        /// first match when tags repeat.
        /// </summary>
        public int GetStaticLocatorSlot(uint tag)
        {
            if (m_StaticLocators == null)
            {
                return -1;
            }
            for (int i = 0; i < m_StaticLocators.Length; ++i)
            {
                if (m_StaticLocators[i].m_Tag == tag)
                {
                    return i;
                }
            }

            return -1;
        }
        #endregion



        /// <summary>
        /// slot must be a non-negative value obtained from GetStaticLocatorSlot.
        /// </summary>
        public Matrix GetStaticLocatorPosition(int slot)
        {
            return m_StaticLocators[slot].m_Position;
        }
        #region Properties

        internal IBuffer IndexBuffer
        {
            get
            {
                return m_IndexBuffer;
            }
        }

        internal IBuffer[] VertexBuffers
        {
            get
            {
                return m_VertexBuffers;
            }
        }

        internal SubMesh[] SubMeshes
        {
            get
            {
                return m_SubMeshes;
            }
        }

        internal StaticLocator[] StaticLocators
        {
            get
            {
                return m_StaticLocators;
            }
        }
        #endregion
    }
}
