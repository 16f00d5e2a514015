/*
 * Result of extending a resource cap. Ok is 0, which is also the default. Each other explicit
 * value names a status other than Ok.
 */
using SimulationShared;

namespace Frontend.DataExtensions
{
    public enum EExtendResourceCapStatus
    {
        Ok                          = 0,
        Unknown                     = 1,
        HQLevelTooLow               = 2,
        MaxCapReached               = 3,
        PlayerOwnsCapAlready        = 4,
    }
}
