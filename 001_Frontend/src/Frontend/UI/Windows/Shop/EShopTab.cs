/*
 * Shop tabs. Buildings is 0, so it is the enum's default value.
 */
namespace Frontend.UI.Windows.Shop
{
    public enum EShopTab
    {
        Buildings,
        Defense,
        Other,
    }
}
