/*
 * Outcome of a resource check: enough resources, none but diamonds, neither, or no progress.
 */
namespace Frontend.DataExtensions
{
    public enum EResourceCheckResult
    {
        HasResources,
        NoResourcesHasDiamonds,
        NoResourcesNoDiamonds,
        NoProgress
    }
}
