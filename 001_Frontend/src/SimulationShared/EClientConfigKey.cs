/*
 * Keys for client settings stored per player, numbered 1 to 26. No key has 0, so
 * default(EClientConfigKey) names no key.
 */
namespace SimulationShared
{
  public enum EClientConfigKey
  {
    PreferredLocale = 1,
    PushNotifications = 2,
    PNSound = 3,
    PNVibration = 4,
    PNMessengerNewConversation=5,
    PNMessengerConversationChannelDefault = 6,
    PNMessengerNewGroupChat=7,
    PNMessengerGroupChatChannelDefault = 8,
		/// <summary>
		/// The name marks this entry unused; its number 9 is still listed, so a new key must take
		/// 27 or above to avoid sharing a value.
		/// </summary>
		Unused_SupportUnitAutoFill = 9,
    AchievementLastVisitedDate = 10,
    MessengerBlockStrangers = 11,
    MessengerProfanityFilterEnabled = 12,
    PNMilitary = 13,
    PNEconomy = 14,
    PNArmyProductionFinished = 15,
    PNBaseDestroyed = 16,
    PNSuperweaponReady = 17,
    PNBuildingFinished = 18,
    PNUnitOrTWFinished = 19,
    PNPowerProduction = 20,
    PNCoolantProduction = 21,
    MessengerPushNotifications = 22,
		AttackUnitLayout = 23,
    PNSupportProductionFinished = 24,
    RecoverAchievementsConfirmation = 25,
    RecoverResourceConfirmation = 26,
  }

}
