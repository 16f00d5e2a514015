/*
 * Adds setters to the client configuration. Each new property hides the getter-only IClientConfig
 * member of the same name and type, so code holding this interface can write those settings.
 */
namespace GameState
{
    /// <summary>
    /// The hiding members have only setters, so reading one through a reference of this type needs
    /// a cast to IClientConfig. PreferredLocale and AttackUnitLayout get no setter here and stay
    /// read-only.
    /// </summary>
    public interface IClientConfigChangeable : IClientConfig
    {
        new bool PushNotifications { set; }
        new bool PNSound { set; }
        new bool PNVibration { set; }
        new bool PNMessengerNewConversation { set; }
        new bool PNMessengerConversationChannelDefault { set; }
        new bool PNMessengerNewGroupChat { set; }
        new bool PNMessengerGroupChatChannelDefault { set; }
        new long AchievementLastVisitedDate { set; }
        new bool MessengerBlockStrangers { set; }
        new bool MessengerProfanityFilterEnabled { set; }
        new bool PNMilitary { set; }
        new bool PNEconomy { set; }
        new bool PNArmyProductionFinished { set; }
        new bool PNSupportProductionFinished { set; }
        new bool PNBaseDestroyed { set; }
        new bool PNSuperweaponReady { set; }
        new bool PNBuildingFinished { set; }
        new bool PNUnitOrTWFinished { set; }
        new bool PNPowerProduction { set; }
        new bool PNCoolantProduction { set; }
        new bool MessengerPushNotifications { set; }
        new bool RecoverAchievementsConfirmation { set; }
        new bool RecoverResourceConfirmation { set; }
    }

}
