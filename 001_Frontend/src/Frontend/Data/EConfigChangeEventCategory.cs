
/*
 * Categories of configuration change: system, audio, notifications, messenger and support
 * settings.
 */
namespace Frontend.Data
{
    public enum EConfigChangeEventCategory
    {
        System,
        Audio,
        Notifications,
        Messenger,
        Support,
    }
}
