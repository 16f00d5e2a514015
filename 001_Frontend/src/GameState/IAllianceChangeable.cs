namespace GameState
{
    /// <summary>
    /// Interface for the manipulation of the alliance data by the UI.
    /// </summary>
    public interface IAllianceChangeable : IAlliance, SyraLin.Network.ISync
    {
        /// <summary>
        /// Sets the alliance name.
        /// </summary>
        new string Name { set; }

        /// <summary>
        /// Sets the alliance description text.
        /// </summary>
        new string Description { set; }

        /// <summary>
        /// Sets the <c>JoinMinLevel</c>.
        /// </summary>
        new short JoinMinLevel { set; }

        /// <summary>
        /// Removes members from the alliance. Should by used with events only.
        /// Removes all members if index equals -1.
        /// </summary>
        /// <param name="index">The index of the member to remove.</param>
        void RemoveMembers(long index);

    }
}
