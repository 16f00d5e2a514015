using System.Collections.Generic;

using SyraLin.Scene;

namespace SyraLin.Draw
{
    /// <summary>
    /// Mesh node with a mesh of its own: once the shared mesh is ready the node draws a copy with
    /// cloned materials, so SetMeshParameter changes only this node. Parameters set earlier are
    /// kept and applied to the copy.
    /// </summary>
    public class ModifyableMeshNode : MeshNode
    {
        private struct MeshParameter
        {
            public int m_SubMesh;
            public uint m_Tag;
            public object m_Value;
        }

        private ResourceManager m_Manager;
        private IMesh m_OwnMesh;
        private List<MeshParameter> m_Parameters = new List<MeshParameter>();

        public ModifyableMeshNode(Scene scene, ResourceManager manager, string path, INodeLink link = null, bool finalConstructor = true)
            : base(scene, manager, path, null, link, false)
        {
            m_Manager = manager;
            if (finalConstructor)
            {
                UpdatePositionAndVolume();
            }
        }

        /// <summary>
        /// A later value for the same submesh and tag replaces the earlier one.
        /// </summary>
        public void SetMeshParameter(int subMesh, uint tag, object value)
        {
            MeshParameter parameter;
            parameter.m_SubMesh = subMesh;
            parameter.m_Tag = tag;
            parameter.m_Value = value;
            int index = m_Parameters.FindIndex(p => p.m_SubMesh == subMesh && p.m_Tag == tag);
            if (index == -1)
                m_Parameters.Add(parameter);
            else
                m_Parameters[index] = parameter;

            if (m_OwnMesh != null && m_Mesh == m_OwnMesh)
            {
                ((IMeshModify)m_OwnMesh).SetMeshParameter(subMesh, tag, value);
            }
        }

        protected override void CollectNodeDrawables(NodeList list, int contextId)
        {
            // The copy is made once the mesh is ready (its materials are loaded by then).
            IMeshModify shared = m_Mesh as IMeshModify;
            if (shared != null && m_Mesh != m_OwnMesh && m_Mesh.IsReady)
            {
                m_OwnMesh = shared.CreateModifyableCopy(m_Manager);
                m_Mesh = m_OwnMesh;
                IMeshModify own = (IMeshModify)m_OwnMesh;
                foreach (MeshParameter parameter in m_Parameters)
                {
                    own.SetMeshParameter(parameter.m_SubMesh, parameter.m_Tag, parameter.m_Value);
                }
            }
            base.CollectNodeDrawables(list, contextId);
        }
    }
}
