/*
 * Top-level views of the frontend, from Intro to News. None is 0 and the default.
 */
namespace Frontend.View
{
    public enum EViewType
    {
        None,
        Intro,
        Base,
        Region,
        Continent,
        World,
        Combat,
        News
    }
}
