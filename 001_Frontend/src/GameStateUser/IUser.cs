/*
 * User-level inventory holding a premium currency balance, a state code and change notification.
 */
using SyraLin.Network;

namespace GameStateUser
{
    public interface IInventory
    {
        int State { get; }

        long PremiumCurrency { get; }

        event Change OnChange;
    }

    public interface IUser
    {
        GameStateUser.IInventory Inventory { get; }
    }
}
