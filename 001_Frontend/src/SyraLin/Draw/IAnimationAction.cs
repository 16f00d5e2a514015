using SyraLin.Math;

namespace SyraLin.Draw
{
    /// <summary>
    /// Locator lookup is two steps: resolve the hash to a slot once, then query the position by
    /// slot each frame.
    /// </summary>
    public interface IAnimationAction
    {
        /// <summary>
        /// Retrieves locator slot from animated drawable locator name.
        /// Locator name is fnv hashed.
        /// </summary>
        /// <param name="tag">Fnv-1a hashed locator name with namespace.</param>
        /// <returns>Index of locator in animated drawable locator list.</returns>
        int GetAnimationLocatorSlot(uint tag);

        /// <summary>
        /// Gets animated locator position for current point of time (frame index).
        /// </summary>
        /// <param name="slot">Index of locator in animated drawable locator list.</param>
        /// <returns>Locator position matrix.</returns>
        Matrix GetAnimationLocatorPosition(int slot);
    }
}
