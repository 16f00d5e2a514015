namespace SyraLin.Identity
{
    /// <summary>
    /// Represents achievements provider.
    /// </summary>
    public interface IAchievementsProvider
    {
        /// <summary>
        /// Shows native account achievements screen.
        /// </summary>
        void Show();

        /// <summary>
        /// Unlocks an achievement for the account. 
        /// </summary>
        /// <param name="id">An id of an achievements.</param>
        void Unlock(string id);

        /// <summary>
        /// Reports achievements progress to the account. 
        /// </summary>
        /// <param name="id">An id of an achievements.</param>
        /// <param name="step">Number of completed steps.</param>
        /// <param name="max">Maximum number of possible steps.</param>
        void ReportProgress(string id, long step, long max);
    }
}
