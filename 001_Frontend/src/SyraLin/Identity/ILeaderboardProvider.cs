namespace SyraLin.Identity
{
    /// <summary>
    /// Represents leaderboard component.
    /// </summary>
    public interface ILeaderboardProvider
    {
        /// <summary>
        /// Updates player score with new value. 
        /// </summary>
        /// <param name="leaderboardId">ID of associated leaderboard.</param>
        /// <param name="value">New score.</param>
        void UpdateScore(string leaderboardId, long value);

        /// <summary>
        /// Shows native leaderboard UI.
        /// </summary>
        /// <param name="leaderboardId">ID of associated leaderboard.</param>
        void Show(string leaderboardId);
    }
}
