namespace SyraLin.UI
{
    /// <summary>
    /// Engine side of a font handle (implemented by Font); UIRender hands it to the NUI as
    /// Magma.NUI.IFont and takes it back by cast.
    /// </summary>
    public interface IFont : Magma.NUI.IFont
    {
    }
}
