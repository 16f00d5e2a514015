/*
 * Mesh read from a binary description whose vertex buffers, index buffer and materials are loaded
 * by path through the ResourceManager. LoadFromReader reads the version-dependent layout and
 * issues one load request per buffer and per submesh material. Each completion callback stores its
 * result at the index passed as context and calls CheckReadyState. CheckReadyState marks the mesh
 * ready only once every requested piece has arrived. The resource set mask goes to each material
 * when it loads and again whenever the mask changes. CreateModifyableCopy returns a copy with its
 * own materials, so per-submesh parameters can change without touching the original.
 */
using System.Collections.Generic;
using System.IO;

using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Storage;
using SyraLin.ToolSupport.Draw;

namespace SyraLin.Draw
{
    public class LoadedMesh : SyraLin.Draw.Mesh.BaseMesh, IDrawableStatistic, IMeshModify
    {
        #region Variables

        protected string m_Path;
        protected ulong m_ResourceSets;
        MaterialResource[] m_Materials;
        #endregion

        #region Constructor

        public LoadedMesh(ResourceManager manager, string path, BinaryReader reader, ulong resourceSets)
        {
            m_ResourceSets = resourceSets;
            m_Path = path;

            // Paths inside the file are relative and are combined with this base, which is derived
            // from the mesh's own path.
            string basePath = Manager.GetBasePath(path);

            LoadFromReader(manager, basePath, reader);
        }
        #endregion

        public void SetResourceSets(ulong mask)
        {
            // An unchanged mask returns early; otherwise loaded materials get the new mask, and
            // materials still loading get it in MaterialLoaded.
            if (m_ResourceSets == mask)
            {
                return;
            }

            m_ResourceSets = mask;
            if (m_Materials != null)
            {
                for (int i = 0; i < m_Materials.Length; ++i)
                {
                    if (m_Materials[i] != null)
                    {
                        m_Materials[i].AddResourceSets(m_ResourceSets);
                    }
                }
            }
        }

        protected void LoadFromReader(ResourceManager manager, string basePath, BinaryReader reader)
        {
            // The leading value is read and ignored before the version.
            reader.ReadInt32();
            int version = reader.ReadInt32();
            // Files before version 2 have a single vertex stream and no count field.
            int streamCount = 1;
            if (version >= 2)
            {
                streamCount = reader.ReadInt32();
            }
            // Allocated before the load requests because VertexBufferLoaded writes into it at the
            // stream index passed as context.
            m_VertexBuffers = new IBuffer[streamCount];
            int bufferIndex;
            string bufferPath;
            for (bufferIndex = 0; bufferIndex < m_VertexBuffers.Length; ++bufferIndex)
            {
                bufferPath = reader.ReadString();
                manager.LoadBuffer(Manager.Combine(basePath, bufferPath), new SyraLin.Draw.ResourceManager.BufferLoaded(VertexBufferLoaded), bufferIndex);
            }

            string indexPath = reader.ReadString();
            // An empty index path means the mesh draws without indices.
            m_HasIndex = !string.IsNullOrEmpty(indexPath);
            if (m_HasIndex)
            {
                manager.LoadBuffer(Manager.Combine(basePath, indexPath), new SyraLin.Draw.ResourceManager.BufferLoaded(IndexBufferLoaded), null);
            }

            // Version 3 and later store a path string here; it is read so the fields after it line
            // up.
            if (version >= 3)
            {
                string animationDataPath = reader.ReadString();
            }

            if (version >= 4)
            {
                m_BoundingBox = new BoundingBox(new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()), new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
            }
            else
            {
                // Older files store no bounds, so a box from -2 to 2 on each axis is used.
                m_BoundingBox = new BoundingBox(new Vector3(-2f, -2f, -2f), new Vector3(2f, 2f, 2f));
            }

            int subMeshCount = reader.ReadInt32();
            // Both arrays exist before any material request, so MaterialLoaded can store its
            // result by submesh index.
            m_SubMeshes = new SyraLin.Draw.Mesh.BaseMesh.SubMesh[subMeshCount];
            m_Materials = new MaterialResource[subMeshCount];

            int subMeshIndex;
            string materialPath;
            for (subMeshIndex = 0; subMeshIndex < m_SubMeshes.Length; ++subMeshIndex)
            {
                m_SubMeshes[subMeshIndex].m_Offset = reader.ReadInt32();
                m_SubMeshes[subMeshIndex].m_VertexCount = reader.ReadInt32();
                // Every submesh is drawn as a triangle list; the file stores no topology.
                m_SubMeshes[subMeshIndex].m_Topology = PrimitiveTopology.TriangleList;
                if (version >= 6)
                {
                    // Version 6 adds a per-submesh string, which is read to keep the stream
                    // aligned.
                    string subMeshShadowName = reader.ReadString();
                }
                materialPath = reader.ReadString();
                manager.LoadMaterialResource(Manager.Combine(basePath, materialPath), new ResourceManager.MaterialResourceLoaded(MaterialLoaded), subMeshIndex, m_ResourceSets);
            }

            List<SyraLin.Draw.Mesh.BaseMesh.StaticLocator> locators = new List<SyraLin.Draw.Mesh.BaseMesh.StaticLocator>();
            // Version 5 stores one locator block and version 6 a second one, both appended to the
            // same list; m_StaticLocators stays null when none are read.
            if (version >= 5)
            {
                ReadLocators(reader, locators);
            }
            if (version >= 6)
            {
                ReadLocators(reader, locators);
            }

            if (locators.Count > 0)
            {
                m_StaticLocators = locators.ToArray();
            }
        }

        private void ReadLocators(BinaryReader reader, List<SyraLin.Draw.Mesh.BaseMesh.StaticLocator> _locators)
        {
            int locatorCount = reader.ReadInt32();
            if (locatorCount > 0)
            {
                for (int i = 0; i < locatorCount; ++i)
                {
                    SyraLin.Draw.Mesh.BaseMesh.StaticLocator locator = new SyraLin.Draw.Mesh.BaseMesh.StaticLocator();
                    locator.m_Tag = reader.ReadUInt32();
                    // The tag is followed by 16 floats for the locator's matrix, read in the order
                    // the Matrix constructor takes them.
                    locator.m_Position = new Matrix(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                                                     reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                                                     reader.ReadSingle(), reader.ReadSingle());
                    _locators.Add(locator);
                }
            }
        }

        protected void IndexBufferLoaded(IBuffer buffer, object context)
        {
            m_IndexBuffer = buffer;
            CheckReadyState();
        }

        protected void VertexBufferLoaded(IBuffer buffer, object context)
        {
            // context is the stream index given to LoadBuffer.
            m_VertexBuffers[(int)context] = buffer;
            CheckReadyState();
        }

        void MaterialLoaded(MaterialResource material, object context)
        {
            // context is the submesh index given to LoadMaterialResource.
            int subMeshIndex = (int)context;
            m_Materials[subMeshIndex] = material;
            m_SubMeshes[subMeshIndex].m_Material = material.Material;
            if (material != null)
            {
                material.AddResourceSets(m_ResourceSets);
            }
            CheckReadyState();
        }

        /// <summary>
        /// Ready requires the index buffer when one was requested, every vertex stream and a
        /// material on every submesh; any missing piece leaves it false, and BaseMesh.Draw then
        /// draws nothing.
        /// </summary>
        protected void CheckReadyState()
        {
            bool ready = true;
            if (m_HasIndex && m_IndexBuffer == null)
            {
                ready = false;
            }
            for (int bufferIndex = 0; bufferIndex < m_VertexBuffers.Length; ++bufferIndex)
            {
                if (m_VertexBuffers[bufferIndex] == null)
                {
                    ready = false;
                    break;
                }
            }
            if (m_SubMeshes == null)
            {
                ready = false;
            }
            else
            {
                for (int slotIndex = 0; slotIndex < m_SubMeshes.Length; ++slotIndex)
                {
                    if (m_SubMeshes[slotIndex].m_Material == null)
                    {
                        ready = false;
                        break;
                    }
                }
            }
            m_IsReady = ready;
        }


        #region IMeshModify Members

        public IMesh CreateModifyableCopy(ResourceManager manager)
        {
            // MemberwiseClone shares the buffers, locators and materials array with the original;
            // only the submesh array is copied and its materials cloned, so parameter changes on
            // the copy stay local to it.
            LoadedMesh copy = (LoadedMesh)MemberwiseClone();
            copy.m_SubMeshes = (SyraLin.Draw.Mesh.BaseMesh.SubMesh[])m_SubMeshes.Clone();
            for (int i = 0; i < copy.m_SubMeshes.Length; ++i)
            {
                copy.m_SubMeshes[i].m_Material = m_SubMeshes[i].m_Material.Clone(manager);
            }
            return copy;
        }

        /// <summary>
        /// Out-of-range submeshes are ignored.
        /// </summary>
        public void SetMeshParameter(int subMesh, uint tag, object value)
        {
            if (m_SubMeshes != null && subMesh >= 0 && subMesh < m_SubMeshes.Length && m_SubMeshes[subMesh].m_Material != null)
            {
                m_SubMeshes[subMesh].m_Material.SetByHashId(tag, value);
            }
        }
        #endregion

        #region IDrawableStatistic Members

        public void AddToStatistic(DrawStatistic statistic)
        {
            // Counts one draw call per submesh whatever the pass; the vertex count comes from the
            // first stream only, and the index count only when the index buffer exposes
            // IBufferInfo.
            statistic.DrawCalls += m_SubMeshes.Length;
            foreach (var meshPart in m_SubMeshes)
            {
                statistic.DrawCallVertices.Add(meshPart.m_VertexCount);
            }
            IBufferInfo indexInfo = m_IndexBuffer as IBufferInfo;
            if (indexInfo != null)
            {
                statistic.IndexCount = indexInfo.Elements;
            }
            IBufferInfo vertexInfo = null;
            if (m_VertexBuffers != null && m_VertexBuffers.Length > 0)
            {
                vertexInfo = m_VertexBuffers[0] as IBufferInfo;
            }
            if (vertexInfo != null)
            {
                statistic.VertexCount = vertexInfo.Elements;
            }
        }
        #endregion
    }
}
