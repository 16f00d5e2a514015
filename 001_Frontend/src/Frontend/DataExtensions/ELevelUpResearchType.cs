/*
 * Research category for a level-up, Defense or Offense. None = 0 is the default value.
 */
namespace Frontend.DataExtensions
{
    public enum ELevelUpResearchType
    {
        None = 0,
        Defense = 1,
        Offense = 2,
    }
}
