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
}
