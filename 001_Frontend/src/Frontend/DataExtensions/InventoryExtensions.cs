/*
 * Returns the premium currency the player can spend: the inventory's PremiumCurrency minus the
 * shop's GetTotalAmountUnpaidCurrency(). The result is 0 when the inventory or the client shop is
 * null.
 */
using Frontend.Data;
using GameStateUser;

namespace Frontend.DataExtensions
{
    public static class InventoryExtensions
    {
        public static long GetSpendablePremiumCurrency(this IInventory _inventory)
        {
            long iSpendable = 0;
            
            if (_inventory != null)
            {
                var clientPremiumCurrencyShop = Application.Instance.ClientPremiumCurrencyShop;

                if (clientPremiumCurrencyShop != null)
                {
                    iSpendable = _inventory.PremiumCurrency - clientPremiumCurrencyShop.GetTotalAmountUnpaidCurrency();
                }
            }

            return iSpendable;
        }
    }
}
