using SyraLin.Network;

namespace GameState
{
    public interface IShopCatalog
    {
        /// <summary>
        /// Raw bytes, parsed elsewhere.
        /// </summary>
        byte[] ShopData { get; }

        event Change OnChange;
    }

    /// <summary>
    /// Client-side view of the IShopCatalog server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IShopCatalogChangeable : IShopCatalog, SyraLin.Network.ISync
    {
    }
}
