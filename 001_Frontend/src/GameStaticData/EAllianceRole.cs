/*
 * Byte-sized alliance roles numbered 0 to 3, Recruit through Leader.
 */
namespace GameStaticData
{
    public enum EAllianceRole : byte
    {
        Recruit = 0,
        Member,
        Officer,
        Leader
    }
}
