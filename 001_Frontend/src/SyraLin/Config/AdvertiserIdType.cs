/*
 * Selects the advertiser id source: None, Apple or Google Play.
 */
namespace SyraLin.Config
{
    public enum AdvertiserIdType
    {
        None,
        Apple,
        GooglePlay
    }
}
