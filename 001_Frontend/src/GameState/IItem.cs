using SyraLin.Network;
namespace GameState
{
    /// <summary>
    /// Interface for the server entity providing information of a premium item.
    /// </summary>
    public interface IItem
    {
        /// <summary>
        /// Returns the MDItem ID.
        /// </summary>
        int MDItemId { get; }

        /// <summary>
        /// Returns the amount of the item in the players inventory.
        /// </summary>
        int Amount { get; }


        /// <summary>
        /// Is called whenever a relevant state change has happend.
        /// </summary>
        event Change OnChange;

    }

    /// <summary>
    /// Client-side view of the IItem server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IItemChangeable : IItem, SyraLin.Network.ISync
    {
    }
}
