/*
 * Super weapon types numbered from 1, so the default value 0 names no member.
 */
namespace Frontend.View.Region
{
    public enum ESuperWeaponType
    {
        NukePrepare = 1,
        NukeCrater = 2,
    }
}
