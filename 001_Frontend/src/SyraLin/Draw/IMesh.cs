namespace SyraLin.Draw
{
    /// <summary>
    /// This object represents Mesh and object that can be drawn on screen
    /// </summary>
    public interface IMesh : IDrawable
    {
        /// <summary>
        /// Indicates the mesh is ready - has been loaded to HW
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Returns locator slot for given hashed tag.
        /// </summary>
        /// <param name="tag"></param>
        int GetStaticLocatorSlot(uint tag);

        /// <summary>
        /// Retrieves locator position for given slot.
        /// </summary>
        /// <param name="slot"></param>
        SyraLin.Math.Matrix GetStaticLocatorPosition(int slot);
    }
}
