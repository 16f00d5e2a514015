using System;

using SyraLin.Display;
using SyraLin.Math;

namespace SyraLin.Draw.Mesh
{
    /// <summary>
    /// Mesh made in code from ready buffers: one submesh drawing count vertices (or indices when
    /// an index buffer is given) with one material. Ready at once; Dispose frees the buffers.
    /// </summary>
    public class Mesh : BaseMesh, IDisposable
    {
        public Mesh(IBuffer vertexBuffer, IBuffer indexBuffer, IMaterial material, int count, BoundingBox box, PrimitiveTopology topology)
        {
            m_VertexBuffers = new IBuffer[] { vertexBuffer };
            m_IndexBuffer = indexBuffer;
            m_HasIndex = indexBuffer != null;
            m_BoundingBox = box;

            m_SubMeshes = new SubMesh[1];
            m_SubMeshes[0].m_Material = material;
            m_SubMeshes[0].m_Offset = 0;
            m_SubMeshes[0].m_VertexCount = count;
            m_SubMeshes[0].m_Topology = topology;

            m_IsReady = true;
        }

        public void Dispose()
        {
            m_IsReady = false;
            if (m_VertexBuffers != null)
            {
                foreach (IBuffer buffer in m_VertexBuffers)
                {
                    if (buffer != null)
                        buffer.Dispose();
                }
                m_VertexBuffers = null;
            }
            if (m_IndexBuffer != null)
            {
                m_IndexBuffer.Dispose();
                m_IndexBuffer = null;
            }
        }
    }
}
