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
}
