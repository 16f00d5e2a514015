using SyraLin.Network;
namespace GameState
{
    /// <summary>
    /// The interface for the settings client entity.
    /// </summary>
    public interface IClientConfig
    {
        /// <summary>
        /// Returns the <see cref="IClientConfigChangeable"/>.
        /// </summary>
        IClientConfigChangeable Changeable { get; }

        /// <summary>
        /// The language the client wants to use.
        /// </summary>
        string PreferredLocale { get; }

        /// <summary>
        /// Master switch for push notifications. The PN flags below refine it.
        /// </summary>
        bool PushNotifications { get; }

        /// <summary>
        /// Use sounds with notifications?
        /// </summary>
        bool PNSound { get; }

        /// <summary>
        /// Use vibration with notifications?
        /// </summary>
        bool PNVibration { get; }

        /// <summary>
        /// The PNMessenger flags control which messenger events send a push notification.
        /// </summary>
        bool PNMessengerNewConversation { get; }

        bool PNMessengerConversationChannelDefault { get; }

        bool PNMessengerNewGroupChat { get; }

        bool PNMessengerGroupChatChannelDefault { get; }

        /// <summary>
        /// Last time the achievements screen was visited, stored as a long.
        /// </summary>
        long AchievementLastVisitedDate { get; }

        bool MessengerBlockStrangers { get; }

        bool MessengerProfanityFilterEnabled { get; }

        bool PNMilitary { get; }

        bool PNEconomy { get; }

        bool PNArmyProductionFinished { get; }

        bool PNSupportProductionFinished { get; }

        bool PNBaseDestroyed { get; }

        bool PNSuperweaponReady { get; }

        bool PNBuildingFinished { get; }

        bool PNUnitOrTWFinished { get; }

        bool PNPowerProduction { get; }

        bool PNCoolantProduction { get; }

        bool MessengerPushNotifications { get; }

        /// <summary>
        /// Saved layout of the attack unit bar, stored as a string.
        /// </summary>
        string AttackUnitLayout { get; }

        /// <summary>
        /// Need user confirmation for recover achievement 
        /// cause it is a premium currency action.
        /// </summary>
        bool RecoverAchievementsConfirmation { get; }

        /// <summary>
        /// Need user confirmation for recover resource 
        /// cause it is a premium currency action.
        /// </summary>
        bool RecoverResourceConfirmation { get; }

        /// <summary>
        /// Is called whenever a relevant state change has happend.
        /// </summary>
        event Change OnChange;
    }
}
