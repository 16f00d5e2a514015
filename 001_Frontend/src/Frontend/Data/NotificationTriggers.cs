/*
 * Schedules local push notifications for future game events. It predicts, from the own player's
 * state, how many seconds remain until each event, adds them to the current UTC time and hands
 * that time and a translated text to AddLocalNotification. Most triggers skip events whose
 * computed time left is not positive. AddLocalNotification is the shared funnel: it applies the
 * player's sound and vibration settings and schedules nothing when no player or client config is
 * loaded. The command point and support point triggers branch on Version.UseOldVersion to variants
 * that differ only in passing an empty target.
 */
using System;
using Magma;
using GameState;
using GameStaticData;
using Frontend.DataExtensions;
using SimulationShared;
using System.Linq;
using SyraLin.Localization;
using SyraLin.Notification;
using Frontend.Data.Story;

namespace Frontend.Data
{
    /// <summary>
    /// Contains static services for all push notification trigger
    /// </summary>
    public static class NotificationTriggers
    {
        /// <summary>
        /// badgeCounter defaults to -1 and target to null, and both are passed through unchanged.
        /// When OwnPlayer or its ClientConfig is missing, the call does nothing.
        /// </summary>
        public static void AddLocalNotification(DateTime time, string text, string target = null, int badgeCounter = -1)
        {
            if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.ClientConfig != null)
            {
                // With PNSound on, the sound name "default" is passed; with it off, the sound is
                // null.
                string sound = (DataManager.OwnPlayer.ClientConfig.PNSound) ? "default" : null;

                bool vibrate = DataManager.OwnPlayer.ClientConfig.PNVibration;

                NotificationManager.AddLocalNotification(time, text, sound, vibrate, target, badgeCounter);
            }
        }

        /// <summary>
        /// Schedules one notification for each building in the main base that has a build started
        /// and time left, so a base with two running builds gets two notifications.
        /// </summary>
        public static void CreateBuildingFinishedNotification()
        {
            int remainingSeconds = 0;
            string alertText = "";

            if (DataManager.OwnPlayer != null)
            {
                IBase ownMainBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
                if (ownMainBase != null)
                {
                    foreach (var building in ownMainBase.AllBuildings)
                    {
                        // A BuildStartStep of -1 marks a building with no build under way, and
                        // such buildings are skipped.
                        if (building.BuildStartStep > -1)
                        {
                            remainingSeconds = ownMainBase.GetBuildingConstructionTimeLeft(building);

                            if (remainingSeconds > 0)
                            {
                                MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(building.MDBuildingId);
                                if (mdBuilding != null)
                                {
                                    // A running construction gets the "finished" text and any
                                    // other build gets the upgrade text; both fill in the
                                    // translated building name.
                                    if(building.IsConstructionRunning)
                                    alertText = Localization.TranslateFormat("Notification_BuildingFinished", Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName));
                                    else
                                        alertText = Localization.TranslateFormat("Notification_BuildingUpgradeFinished", Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName));
                                    // The seconds left are added to UtcNow, so 90 remaining
                                    // seconds give a time 1 min 30 s from now.
                                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), alertText, "wotan:base", 1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the one research in progress for defense or offense, as chosen by _bIsDefense, and
        /// schedules a notice for its completion.
        /// </summary>
        public static void CreateUnitUpgradeFinishedNotification(bool _bIsDefense)
        {
            int remainingSeconds = 0;
            string alertText = "";

            if (DataManager.OwnPlayer != null && MDMain.Instance != null)
            {
                ELevelUpResearchType researchType = _bIsDefense ? ELevelUpResearchType.Defense : ELevelUpResearchType.Offense;
                var levelUpgrade = DataManager.OwnPlayer.GetCurrentResearchInProgress(researchType);

                if (levelUpgrade != null)
                {
                    LevelUpgradeId levelUpgradeId = new LevelUpgradeId(levelUpgrade.UpgradeIdAndType);
                    // The remaining time is cast to int, which drops any fraction of a second.
                    remainingSeconds = (int)DataManager.OwnPlayer.GetCurrentResearchRemainingTimeSeconds(researchType);

                    if (remainingSeconds > 0)
                    {
                        // Only unit level and tactical weapon upgrades produce a notification.
                        // Other upgrade types, and entries without a display name, schedule
                        // nothing.
                        switch (levelUpgradeId.UpgradeType)
                        {
                            case EUpgradeType.UnitLevel:
                                MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)levelUpgrade.GetMDUnitId());
                                if (mdUnit != null && mdUnit.Visuals.DisplayName != null)
                                {
                                    alertText = Localization.TranslateFormat("Notification_UnitUpgradeFinished", Localization.DynamicTranslate(mdUnit.Visuals.DisplayName));
                                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), alertText, "wotan:base", 1);
                                }
                                break;

                            case EUpgradeType.TacticalWeapon:
                                MDTacticalWeapon mdTW = MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)levelUpgrade.GetMDTacticlaWeaponId());
                                if (mdTW != null && mdTW.Visuals.DisplayNameLocaTag != null)
                                {
                                    alertText = Localization.TranslateFormat("Notification_TWUpgradeFinished", Localization.DynamicTranslate(mdTW.Visuals.DisplayNameLocaTag));
                                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), alertText, "wotan:base", 1);
                                }
                                break;
                        }  
                    }
                }
            }
        }

        public static void CreateResourceStorageFullNotification(EResourceType _eResourceType)
        {
            // int.MaxValue means no matching building has been found yet, so Math.Min can keep the
            // earliest fill time across buildings; the check further down rejects it.
            long remainingResourceTime = int.MaxValue;
            string alertText = "";

            if (DataManager.OwnPlayer != null)
            {
                IBase ownMainBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
                if (ownMainBase != null)
                {
                    double resourceBonusFactor = 0f;
                    // A positive ResourceBuildingCapacityUnlock names a storage item. Its Amount
                    // is added to each building's hourly production before the factor is applied.
                    int modifierItemID = DataManager.OwnPlayer.ResourceBuildingCapacityUnlock;

                    if (modifierItemID > 0)
                    {
                        MDResourceBuildingStorageItem itemSet = MDMain.Instance.Commerce.ResourceBuildingStorageItems.GetById(modifierItemID);

                        if (itemSet != null)
                        {
                            resourceBonusFactor = itemSet.Amount;
                        }
                    }

                    foreach (var building in ownMainBase.AllBuildings)
                    {
                        if (building.IsResourceBuilding() && building.GetResourceProductionType() == _eResourceType)
                        {
                            MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById(building.MDBuildingId);
                            double factor = 0;
                            double resourceProductionInDM3PerHour = 0;
                            double resourceProductionInDM3PerHourComplete = 0;

                            mdBuilding.GetResourceProduction((int)building.UpgradeLevel, out factor, out resourceProductionInDM3PerHour);

                            if (resourceBonusFactor > 0)
                            {
                                // Example: a production of 100 per hour, a bonus of 20 and a
                                // factor of 1.5 give (100 + 20) * 1.5 = 180 per hour.
                                resourceProductionInDM3PerHourComplete = (resourceProductionInDM3PerHour + resourceBonusFactor) * factor;
                            }
                            else
                            {
                                resourceProductionInDM3PerHourComplete = resourceProductionInDM3PerHour * factor;
                            }

                            // The prediction starts from the building's stored step, amount, delta
                            // and storage. The predicted step minus the current step, converted to
                            // seconds, is the time until this building's storage fills.
                            ResourceInfo resInfo = new ResourceInfo(building.ResourceStep, building.ResourceAmount, building.ResourceDelta, building.ResourceStorage);
                            long currentStep = DataManager.GetCurrentServerStep();
                            long stepTime = resInfo.PredictResourceAvailabilityStep(currentStep, resourceProductionInDM3PerHourComplete);

                            // The earliest building to fill wins: with buildings at 600 s and 300
                            // s, the notice is set for 300 s.
                            remainingResourceTime = Math.Min(DataManager.GetSecondsForSteps(stepTime - currentStep), remainingResourceTime);
                        }
                    }

                    // A value of zero or less means the storage is already full, and int.MaxValue
                    // means no matching resource building was found; in both cases nothing is
                    // scheduled.
                    if (remainingResourceTime > 0 && remainingResourceTime < int.MaxValue)
                    {
                        alertText = Localization.Translate("Notification_ResourceStorageFull");
                        AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, (int)remainingResourceTime), alertText, "wotan:base", 1);
                    }
                }
            }
        }

        /// <summary>
        /// Schedules up to three notices for the main base: the fuel rod finishes burning, there is
        /// enough coolant for the next rod, and the coolant storage is full.
        /// </summary>
        public static void CreateFuelRodNotifications()
        {
            int remainingSeconds = int.MaxValue;
            string alertText = "";

            long currentStep = DataManager.GetCurrentServerStep();
            if (DataManager.OwnPlayer != null)
            {
                IBase ownMainBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
                if (ownMainBase != null)
                {
                    remainingSeconds = (int)ownMainBase.GetRemainingFuelRodBurnTimeInSeconds();
                    if(remainingSeconds > 0)
                    {
                        alertText = Localization.Translate("Notification_FuelRodFinishedBurning");
                        AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), alertText, "wotan:base", 1);
                    }

                    // Dividing the hourly aspect value by 3600 gives coolant per second, so the
                    // divisions below yield seconds even though the variable is named per hour.
                    double coolantProductionPerHour = ownMainBase.GetAspectValue(EAspectType.CoolantProductionPerHour) / 3600.0;
                    if(coolantProductionPerHour > 0)
                    {
                        ResourceInfo coolantResource = DataManager.OwnPlayer.GetResourceInfo(EResourceType.Coolant).Value;

                        double coolAmount = coolantResource.GetValue(currentStep);
                        double coolLeft = coolantResource.GetCapacityLeft(currentStep);

                        int neededCoolant = MDMain.Instance.Base.FuelRodUseCostCoolant;
                        // Example: at 0.2 per second, with 40 held and 100 needed, 60 are missing,
                        // so the notice is set 300 s ahead.
                        if(coolAmount < neededCoolant)
                        {
                            double difference = neededCoolant - coolAmount;
                            int findCoolant = (int)(difference / coolantProductionPerHour);
                            alertText = Localization.Translate("Notification_EnoughCoolantForBurning");
                            AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, findCoolant), alertText, "wotan:base", 1);
                        }

                        // The capacity left divided by the per-second rate is the time until
                        // storage is full; for example, 500 left at 0.5 per second gives 1000 s.
                        if(coolLeft > 0)
                        {
                            int coolantFullSeconds = (int)(coolLeft / coolantProductionPerHour);
                            alertText = Localization.Translate("Notification_CoolantStorageFull");
                            AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, coolantFullSeconds), alertText, "wotan:base", 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs only when PushNotificationsEnabled is on and there is at least one story event.
        /// Events are taken in StartStep order, and each news clip that starts in the future gets
        /// its own notification with the clip's text.
        /// </summary>
        public static void CreateStoryEventNotifications()
        {
            StoryManager storyEvents = Application.Instance.StoryEventManager;
            if (storyEvents != null && storyEvents.PushNotificationsEnabled && storyEvents.AllStoryEvents != null && storyEvents.AllStoryEvents.Count > 0)
            {
                long serverStep = DataManager.GetCurrentServerStep();

                var eventsToCheck = storyEvents.AllStoryEvents.OrderBy(el => el.StartStep);

                foreach (IStoryEvent e in eventsToCheck)
                {
                    // Each IStoryEvent is wrapped in a StoryEvent to reach its NewsClips.
                    var storyEvent = new Frontend.Data.Story.StoryEvent(e);

                    foreach (NewsClip nC in storyEvent.NewsClips)
                    {
                        if (nC.StartStep > serverStep)
                        {
                            // The step difference is converted to seconds with GetSecondsForSteps,
                            // like the other triggers.
                            int seconds = (int)DataManager.GetSecondsForSteps(nC.StartStep - serverStep);
                            AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, seconds), nC.PushNotificationText, "wotan:messenger/story", 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Predicts the step at which command points reach their Storage value and schedules a
        /// notice for that time. When Version.UseOldVersion is set, the variant with an empty
        /// target is used instead.
        /// </summary>
        public static void CreateCommandPointsFullNotification()
        {
            //Needed for the Old CommandPoint System until new one will be live
            if (Version.UseOldVersion)
            {
                CreateCommandPointsFullNotificationOld();
                return;
            }

            if (DataManager.OwnPlayer != null)
            {
                var cpResources = DataManager.OwnPlayer.GetResourceInfo(EResourceType.CommandPoints).Value;

                long currentStep = DataManager.GetCurrentServerStep();
                long step = cpResources.PredictResourceAvailabilityStep(currentStep, cpResources.Storage);
                // The step difference is converted to seconds; once the points are full the
                // difference is not positive.
                int remainingSeconds = (int)DataManager.GetSecondsForSteps(step - currentStep);

                // command points not yet full => set notification
                if (remainingSeconds > 0)
                {
                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), Localization.Translate("Notification_CommandPointsFull"), "wotan:region", 1);
                }
            }
        }

        /// <summary>
        /// Uses the same prediction as the command point trigger, applied to support points and
        /// sent to the same target.
        /// </summary>
        public static void CreateSupporPointsFullNotification()
        {
            //Needed for the Old CommandPoint System until new one will be live
            if (Version.UseOldVersion)
            {
                CreateSupporPointsFullNotificationOld();
                return;
            }

            if (DataManager.OwnPlayer != null)
            {
                var cpResources = DataManager.OwnPlayer.GetResourceInfo(EResourceType.SupportPoints).Value;

                long currentStep = DataManager.GetCurrentServerStep();
                long step = cpResources.PredictResourceAvailabilityStep(currentStep, cpResources.Storage);
                int remainingSeconds = (int)DataManager.GetSecondsForSteps(step - currentStep);

                // support points not yet full => set notification
                if (remainingSeconds > 0)
                {
                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), Localization.Translate("Notification_SupportPointsFull"), "wotan:region", 1);
                }
            }
        }

        #region Just for Old CommandPoint System until new one will be live

        /// <summary>
        /// Old-system variant: the same calculation as CreateCommandPointsFullNotification, but
        /// with an empty target string.
        /// </summary>
        public static void CreateCommandPointsFullNotificationOld()
        {
            if (DataManager.OwnPlayer != null)
            {
                var cpResources = DataManager.OwnPlayer.GetResourceInfo(EResourceType.CommandPoints).Value;

                long currentStep = DataManager.GetCurrentServerStep();
                long step = cpResources.PredictResourceAvailabilityStep(currentStep, cpResources.Storage);
                int remainingSeconds = (int)DataManager.GetSecondsForSteps(step - currentStep);

                // command points not yet full => set notification
                if (remainingSeconds > 0)
                {
                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), Localization.Translate("Notification_CommandPointsFull"), "", 1);
                }
            }
        }

        /// <summary>
        /// Old-system counterpart for support points, also with an empty target string.
        /// </summary>
        public static void CreateSupporPointsFullNotificationOld()
        {
            if (DataManager.OwnPlayer != null)
            {
                var cpResources = DataManager.OwnPlayer.GetResourceInfo(EResourceType.SupportPoints).Value;

                long currentStep = DataManager.GetCurrentServerStep();
                long step = cpResources.PredictResourceAvailabilityStep(currentStep, cpResources.Storage);
                int remainingSeconds = (int)DataManager.GetSecondsForSteps(step - currentStep);

                // support points not yet full => set notification
                if (remainingSeconds > 0)
                {
                    AddLocalNotification(DateTime.UtcNow + new TimeSpan(0, 0, remainingSeconds), Localization.Translate("Notification_SupportPointsFull"), "", 1);
                }
            }
        }
        #endregion

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
