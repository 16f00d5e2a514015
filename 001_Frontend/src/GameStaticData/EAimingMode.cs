/*
 * Byte-sized aiming modes; SpecialBomber implicitly takes the value 2.
 */
namespace GameStaticData
{
    public enum EAimingMode : byte
    {
        TurnToTarget = 1,
        SpecialBomber
    }
}
