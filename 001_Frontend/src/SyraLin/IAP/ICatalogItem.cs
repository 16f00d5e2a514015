namespace SyraLin.IAP
{
    /// <summary>
    /// Represents a product item in a catalog.
    /// </summary>
    public interface ICatalogItem
    {
        /// <summary>
        /// Price tag value is language and region dependent.
        /// </summary>
        string Price { get; }

        /// <summary>
        /// Unique product identifier. 
        /// </summary>
        string ProductId { get; }

        /// <summary>
        /// Initiates purchase.
        /// </summary>
        void Buy();
    }
}
