namespace SyraLin.UI
{
    /// <summary>
    /// Engine side of a UI mesh (implemented by Mesh), returned by UIRender.CreateMesh and handed
    /// to the NUI as Magma.NUI.IMesh.
    /// </summary>
    public interface IMesh : Magma.NUI.IMesh
    {
    }
}
