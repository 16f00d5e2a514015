/*
 * Byte-backed collect state that combines local and global storage fullness. GlobalFull (3) has no
 * local split.
 */
using SimulationShared;

namespace Frontend.DataExtensions
{
    public enum EBuildingCollectResourceState : byte
    {
        NotCollectable = 0,
        LocalNotFullGlobalNotFull = 1,
        LocalFullGlobalNotFull = 2,
        GlobalFull = 3
    }
}
