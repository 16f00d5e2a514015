/*
 * Selects the ranking subject, player (1) or alliance (2). None = 0 is the default value.
 */
namespace Frontend.Data.Rankings
{
    public enum ERankingType
    {
        None            = 0,
        Player          = 1,
        Alliance        = 2
    }
}
