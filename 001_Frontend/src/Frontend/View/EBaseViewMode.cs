/*
 * How the base view shows a base: own, scouted or visited. None is 0 and the default.
 */
namespace Frontend.View
{
    public enum EBaseViewMode
    {
        None,
        OwnBase,
        Scout,
        VisitBase
    }
}
