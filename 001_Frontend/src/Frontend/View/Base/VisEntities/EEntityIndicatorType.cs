/*
 * Indicator states. Undefined is 0 and the default, which is distinct from None with value 1.
 */
namespace Frontend.View.Base.VisEntities
{
    public enum EEntityIndicatorType
    {
        Undefined,
        None,
        UpgradeAffordable,
        UpgradeWithCurrency,
        UpgradesDone
    }
}
