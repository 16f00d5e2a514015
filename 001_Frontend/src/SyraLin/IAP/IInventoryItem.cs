namespace SyraLin.IAP
{
    /// <summary>
    /// Represents item listed in end users's inventory.
    /// </summary>
    public interface IInventoryItem
    {
        /// <summary>
        /// Determines whether the item is ready to be consumed.
        /// </summary>
        bool IsReadyToConsume { get; }

        /// <summary>
        /// Determines whether the item is in a limbo waiting for a server approve of the transaction.
        /// </summary>
        bool IsWaitingForApprove { get; }

        /// <summary>
        /// Determines whether the item has failed, either on the client or on the server (e.g. invalid receipt).
        /// </summary>
        bool HasFailed { get; }

        /// <summary>
        /// Requests item to be consumed / removed from inventory.
        /// </summary>
        void Consume();

        /// <summary>
        /// Optional call, but required in case items of consumableProductIds list are to be
        /// purchased multiple times.
        /// </summary>
        void Finish();

        /// <summary>
        /// Represents transaction id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Represents catalog item.
        /// </summary>
        string ItemId { get; }

        /// <summary>
        /// Represents signed receipt
        /// </summary>
        string Receipt { get; }

        /// <summary>
        /// Represents currency code (e.g. USD)
        /// </summary>
        string CurrencyCode { get; }

        /// <summary>
        /// Represents item price. 
        /// </summary>
        double Price { get; }
    }
}
