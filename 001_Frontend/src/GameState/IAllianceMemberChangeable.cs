namespace GameState
{
    /// <summary>
    /// Interface for the manipulation of the alliance member data by the UI.
    /// </summary>
    public interface IAllianceMemberChangeable : IAllianceMember
    {
        /// <summary>
        /// Sets the <c>Role</c>.
        /// </summary>
        new byte Role { set; }
    }
}
