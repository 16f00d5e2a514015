namespace GameState
{
    /// <summary>
    /// Simple POI interface
    /// </summary>
    public interface IPOI
    {
        /// <summary>
        /// Used as unique identifier
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Static data id of the POI.
        /// </summary>
        short MDId { get; }

        /// <summary>
        /// Position index on the region.
        /// </summary>
        uint Position { get; }
        byte Level { get; }
        byte Type { get; }

        /// <summary>
        /// Alliance that holds the POI.
        /// </summary>
        long AllianceId { get; }
    }

    /// <summary>
    /// Client-side view of the IPOI server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IPOIChangeable : IPOI, SyraLin.Network.ISync
    {
    }
}
