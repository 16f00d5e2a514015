namespace SyraLin.Draw
{
    /// <summary>
    /// A mesh that can hand out a copy of its own, with its own materials, whose material
    /// parameters can then be changed per node (ModifyableMeshNode). The copy shares the buffers.
    /// </summary>
    public interface IMeshModify
    {
        /// <summary>
        /// Only valid once the mesh IsReady, since the materials are cloned.
        /// </summary>
        IMesh CreateModifyableCopy(ResourceManager manager);

        void SetMeshParameter(int subMesh, uint tag, object value);
    }
}
