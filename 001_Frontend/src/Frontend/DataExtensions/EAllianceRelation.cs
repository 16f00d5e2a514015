/*
 * Byte-backed alliance relation with explicit values. None (0) is also the default value.
 */
using SimulationShared;

namespace Frontend.DataExtensions
{
    public enum EAllianceRelation : byte
    {
        None    = 0,
        Allied  = 1,
        NAP     = 2,
        Enemy   = 3,
    }
}
