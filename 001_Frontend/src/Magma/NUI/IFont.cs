namespace Magma.NUI
{
    /// <summary>
    /// Handle of a loaded font, handed back by IDrawContext.CreateFont and only passed back to the
    /// draw context and text layouter.
    /// </summary>
    public interface IFont
    {
    }
}
