/*
 * Region marker kinds: support reward, nuke launch, nuke impact and achievement guide, each with
 * an explicit value.
 */
using System;

namespace Frontend.View.Region.Markers
{
    [Flags]
    public enum EMarkerType
    {
        SupportReward         = 0,
        SuperWeaponNukeLaunch = 1,
        SuperWeaponNukeImpact = 2,
        AchievementGuide      = 3
    }
}
