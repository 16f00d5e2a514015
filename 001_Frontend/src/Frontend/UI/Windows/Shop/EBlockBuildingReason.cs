/*
 * Why a building shop card is blocked. None (0, the default) names no block.
 */
namespace Frontend.UI.Windows.Shop
{
    public enum EBlockBuildingReason
    {
        None,
        ShopItemCardUnlockBuildingLevelTooLow,
        ShopItemCardCurrentSlotLimitReached,
        ShopItemCardMaxSlotLimitReached,
        ShopItemCardUnlockByConsumable
    }
}
