/*
 * Result of a base move check in the region view. Valid is 0 and the default, and every other
 * member names one error.
 */
namespace Frontend.View.Region.ViewModes
{
    public enum EMoveErrorCode
    {
        Valid,
        ErrorOccupiedField,
        ErrorWrongAlliance,
        ErrorStillInCooldown,
        ErrorBaseUnderAttack,
        ErrorNeighboringBase,
        ErrorTargetPosIsWater,
        ErrorNotPlayableField,
        ErrorPlayerLevelTooHigh,
        ErrorForceMoveByGuide,
    }
}
