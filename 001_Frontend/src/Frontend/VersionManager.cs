/*
 * Switches the running client between two game builds by writing the shared Version fields and, on
 * every switch after the first, calling per-type version-change methods across the frontend,
 * simulation, messenger and engine libraries. SwitchToVersion is the single public entry point,
 * and GetSupportedVersions lists the builds it accepts. Once NeedReset is set, a call runs Init,
 * then Reset, then writes Version for a supported build, then Restart. Reset calls
 * VersionChangeReset, or a plain Reset, on a long list of types. Init and Restart call
 * VersionChangeInit and VersionChangeRestart on one shorter list of types, in the same order in
 * both.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Frontend
{
    /// <summary>
    /// Everything is static, so the switcher's whole state is the two static fields below, and
    /// every caller shares it; the three private pass methods are reachable only through
    /// SwitchToVersion.
    /// </summary>
    public static class VersionManager
    {
        /// <summary>
        /// Starts false, the default for a static bool, so the first successful SwitchToVersion
        /// only writes Version and skips all three passes. It is set to true after that first
        /// success and nothing in this class sets it back, so every later call runs Init and Reset,
        /// and Restart too when the build is accepted.
        /// </summary>
        private static bool NeedReset;
        public static uint ResetCounter;

        /// <summary>
        /// The builds SwitchToVersion accepts, oldest first, so the newest is the last entry.
        /// </summary>
        public static int[] GetSupportedVersions()
        {
            // A new array is built on each call, so a caller that sorts or overwrites the result
            // cannot change what later callers get. The two numbers must match the literal checks
            // in SwitchToVersion: a build added here without a branch there would be rejected with
            // false, and one handled there but not listed here could be switched to without being
            // offered.
            return new int[] { 65798, 68470 };
        }

        /// <summary>
        /// Returns true only for 65798 or 68470. Traced from a fresh start: SwitchToVersion(68470)
        /// finds NeedReset false, skips Init and Reset, writes Build 68470, Changelist 69085 and
        /// UseOldVersion false, skips Restart, sets NeedReset and returns true. A following
        /// SwitchToVersion(65798) runs Init and Reset, writes 65798, 68149 and true, runs Restart
        /// and returns true. Asking for the build that is already active still runs all three
        /// passes, because nothing compares against the current Version.Build.
        /// </summary>
        public static bool SwitchToVersion(int version)
        {
            // Both passes run here, before the branch below writes Version, so every
            // VersionChangeInit and VersionChangeReset call still sees the outgoing build's Build,
            // Changelist and UseOldVersion.
            if (NeedReset)
            {
                // Init comes before Reset, so each type's VersionChangeInit runs before any type's
                // VersionChangeReset; swapping these two calls changes that order for all of them
                // at once.
                Init();
                Reset();
            }

            // Plain equality on the raw int, so only these two exact values match; 0, negative
            // numbers and any other build fall through to the final else.
            if (version == 68470)
            {
                // The three fields are written together so they always describe one build; the
                // newer build 68470 pairs with changelist 69085 and clears UseOldVersion.
                Version.Build = 68470;
                Version.Changelist = 69085;
                Version.UseOldVersion = false;
            }
            else if (version == 65798)
            {
                // The older build 65798 pairs with changelist 68149, and this is the one branch
                // that sets UseOldVersion to true.
                Version.Build = 65798;
                Version.Changelist = 68149;
                Version.UseOldVersion = true;
            }
            else
            {
                // A rejected build leaves all three Version fields as they were and skips the
                // NeedReset assignment, so a rejected first call keeps the next call on the path
                // without any passes.
                return false;
            }

            // The flag has not changed since the first check, so Restart runs exactly when Init
            // and Reset ran. It comes after the Version writes, so each VersionChangeRestart call
            // can read the newly selected build.
            if (NeedReset)
            {
                Restart();
            }

            // Reached only on the success path. The first accepted call flips the flag from false
            // to true; on later calls it is already true, so assigning it again changes nothing.
            NeedReset = true;
            // Returning true means Version now names the requested build and, unless this was the
            // first accepted call, Init, Reset and Restart have all run to their end.
            return true;
        }

        /// <summary>
        /// Calls VersionChangeReset on a far longer list than Init and Restart use, taking in many
        /// UI windows, effects, static-data and engine types that have no init or restart call
        /// here. Four entries call a method named Reset instead: Game.VersionControl,
        /// SyraLin.Application.Application, SyraLin.Diagnostic.DebugManager and
        /// SyraLin.Network.DownloadManager2. The calls run strictly top to bottom with no exception
        /// handling, so a throwing entry skips every later entry and leaves SwitchToVersion before
        /// the Version fields are written.
        /// </summary>
        private static void Reset()
        {
            // Runs before any VersionChangeReset call; this type and
            // SyraLin.Application.Application below use their plain Reset and appear in neither
            // Init nor Restart.
            Game.VersionControl.Reset();
            Frontend.Achievements.AchievementController.VersionChangeReset();
            Frontend.Achievements.StepCondition.VersionChangeReset();
            SyraLin.Application.Application.Reset();
            // This unqualified Application resolves from this namespace's scope and is a different
            // type from SyraLin.Application.Application on the line above; it and its nested
            // PreloadPhase are also called in Init and Restart.
            Application.VersionChangeReset();
            Application.PreloadPhase.VersionChangeReset();
            // CRCs sits near the top of this list but near the end of Init and Restart, so Reset
            // does not follow the order the other two share.
            CRCs.VersionChangeReset();
            Frontend.DataExtensions.AllianceExtensions.VersionChangeReset();
            Frontend.DataExtensions.BaseExtensions.VersionChangeReset();
            Frontend.DataExtensions.MissionExtensions.VersionChangeReset();
            Frontend.DataExtensions.PlayerExtensions.VersionChangeReset();
            Frontend.DataExtensions.ShopItemExtensions.VersionChangeReset();
            Frontend.Data.BaseListenerController.VersionChangeReset();
            Frontend.Data.AccountLinking.VersionChangeReset();
            // A nested holder such as AccountLinking.StaticState gets its own call next to the
            // outer type's, so adding a new nested holder means adding its own line. The nested
            // StaticState holders appear only in this method, not in Init or Restart.
            Frontend.Data.AccountLinking.StaticState.VersionChangeReset();
            GameState.Tracker.VersionChangeReset();
            Frontend.Data.ClientPremiumCurrencyShop.VersionChangeReset();
            Frontend.Data.ClientPremiumCurrencyShop.SessionPurchaseHistory.VersionChangeReset();
            Frontend.Data.ClientProfanityFilter.VersionChangeReset();
            Frontend.Data.ContinentMap.VersionChangeReset();
            Frontend.Data.ConnectionStats.VersionChangeReset();
            Frontend.Data.DataManager.VersionChangeReset();
            Frontend.Data.LogManager.VersionChangeReset();
            Frontend.Data.NotificationTriggers.VersionChangeReset();
            Frontend.Data.OwnerMap.VersionChangeReset();
            Frontend.Data.OwnPlayer.VersionChangeReset();
            Frontend.Data.PakManager.VersionChangeReset();
            Frontend.Data.PlayerInventory.VersionChangeReset();
            Frontend.Data.RegionActionMap.VersionChangeReset();
            Frontend.Data.RegionMap.VersionChangeReset();
            Frontend.Data.Story.StoryEvent.VersionChangeReset();
            Frontend.Data.Story.StoryManager.VersionChangeReset();
            Frontend.Data.UserTracking.VersionChangeReset();
            Frontend.ExtensionMethods.PreloadExtensions.VersionChangeReset();
            Global.VersionChangeReset();
            Frontend.Helper.BtnBackController.VersionChangeReset();
            IdentityControl.VersionChangeReset();
            InputMapper.VersionChangeReset();
            Frontend.MDExtensions.MDBuildingExtensions.VersionChangeReset();
            Frontend.Sound.AudioBanks.VersionChangeReset();
            Frontend.Sound.AudioEvents.VersionChangeReset();
            Frontend.Sound.BackgroundMusicHandler.VersionChangeReset();
            Frontend.UI.BaseUI.VersionChangeReset();
            Frontend.UI.CombatUI.VersionChangeReset();
            Frontend.UI.Components.TabBar.VersionChangeReset();
            Frontend.UI.Components.TabButton.VersionChangeReset();
            Frontend.UI.IntroUI.VersionChangeReset();
            Frontend.UI.RegionUI.VersionChangeReset();
            Frontend.UI.Util.LootOverviewContainer.VersionChangeReset();
            Frontend.UI.Util.Numbers.VersionChangeReset();
            Frontend.UI.Util.ResourceTooltipManager.VersionChangeReset();
            Frontend.UI.Util.Time.VersionChangeReset();
            Frontend.UI.Windows.Achievements.AchievementsWindow.VersionChangeReset();
            Frontend.UI.Windows.Alliance.AllianceInformationWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.AllianceMemberRosterOptionsPopupWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.AllianceMemberRosterWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.AllianceJoinCreateWindow.VersionChangeReset();
            Frontend.UI.Windows.Alliance.AlliancePOIListWindow.VersionChangeReset();
            // Some windows, such as this confirmation window, are listed only through their nested
            // StaticState type, with no call on the window type itself.
            Frontend.UI.Windows.Base.AttackBaseMissingResourcesConfirmationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Base.BuildingLevelUpWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Base.BaseEntityInformationHUD.VersionChangeReset();
            Frontend.UI.Windows.Base.FuelRodBurnFinishConfirmationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Base.BaseEntityInformationHUDController.VersionChangeReset();
            Frontend.UI.Windows.Base.ResearchUpgradeWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.UnitInformationWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.BuildingContextMenuWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.BuildingCreateConfirmationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Base.BuildingLevelUpConfirmationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Base.BuildingInformationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Base.UnitLevelUpConfirmationWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.UseFuelRodMenuWindow.VersionChangeReset();
            Frontend.UI.Windows.CheatWindow.VersionChangeReset();
            // CheatWindow's three nested holders, StaticStateA to StaticStateC, each get their own
            // call right after the outer window's call.
            Frontend.UI.Windows.CheatWindow.StaticStateA.VersionChangeReset();
            Frontend.UI.Windows.CheatWindow.StaticStateB.VersionChangeReset();
            Frontend.UI.Windows.CheatWindow.StaticStateC.VersionChangeReset();
            Frontend.UI.Windows.Combat.CombatResultWindow.VersionChangeReset();
            Frontend.UI.Windows.Combat.UnitBarWindow.BarControl.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Combat.UnitBarWindow.UnitBarButtonBaseClass.VersionChangeReset();
            Frontend.UI.Windows.Combat.UnitBarWindow.UnitBarWindow.VersionChangeReset();
            Frontend.UI.Windows.Combat.UnitBarWindow.UnitBarCombatWindow.VersionChangeReset();
            Frontend.UI.Windows.Combat.UnitBarWindow.UnitBarCombatWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Combat.UnitBarWindow.UnitBarScoutWindow.VersionChangeReset();
            Frontend.UI.Windows.News.NewsWindow.VersionChangeReset();
            Frontend.UI.Windows.Intro.IntroNewsWindow.VersionChangeReset();
            Frontend.UI.Windows.Intro.LogWindow.VersionChangeReset();
            Frontend.UI.Windows.Intro.SetPlayerNameWindow.VersionChangeReset();
            Frontend.UI.Windows.Inventory.InventoryWindow.VersionChangeReset();
            Frontend.UI.Windows.Main.BasicToolTip.VersionChangeReset();
            Frontend.UI.Windows.Main.BasicToolTip.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Main.CombatReportWindow.VersionChangeReset();
            Frontend.UI.Windows.Main.MainWindow.VersionChangeReset();
            Frontend.UI.Windows.OptionsWindow.VersionChangeReset();
            Frontend.UI.Windows.SelectLanguageWindow.VersionChangeReset();
            Frontend.UI.Windows.TransferBaseWindow.VersionChangeReset();
            Frontend.UI.Windows.Options.WorldBrowserHelper.VersionChangeReset();
            Frontend.UI.Windows.Region.CollectSupportRewardMarkerController.VersionChangeReset();
            Frontend.UI.Windows.Region.OutpostInformationWindow.VersionChangeReset();
            Frontend.UI.Windows.Region.ReconWindow.ScanItem.VersionChangeReset();
            Frontend.UI.Windows.Region.PoiInformationWindow.VersionChangeReset();
            Frontend.UI.Windows.Region.SuperWeaponNukeReportWindow.VersionChangeReset();
            Frontend.UI.Windows.ResourcesConfirmationWindow.VersionChangeReset();
            Frontend.UI.Windows.ResourcesConfirmationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Region.BaseInformationWindow.VersionChangeReset();
            Frontend.UI.Windows.CapacityShopPurchaseConfirmationWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Shop.CapacityShopWindow.VersionChangeReset();
            Frontend.UI.Windows.Shop.CapacityShopWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Shop.BaseShopWindow.VersionChangeReset();
            Frontend.UI.Windows.Shop.BaseShopWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Shop.ConstructionCraneShopWindow.VersionChangeReset();
            Frontend.UI.Windows.Shop.ConstructionCraneShopWindow.StaticState.VersionChangeReset();
            Frontend.UI.Windows.Shop.MissingCurrencyWindow.VersionChangeReset();
            Frontend.UI.Windows.Shop.PremiumCurrencyShopWindow.VersionChangeReset();
            Frontend.UI.Windows.Base.ShopItemInformationWindow.VersionChangeReset();
            Frontend.UI.Windows.Shop.ShopPurchaseConfirmationWindow.VersionChangeReset();
            Frontend.UI.Windows.Support.SupporterListWindow.VersionChangeReset();
            Frontend.UI.Windows.Support.SupportMenuWindow.VersionChangeReset();
            // The two window caches close the main block of UI window calls here; they are among
            // the UI types that also get VersionChangeInit and VersionChangeRestart calls.
            Frontend.UI.Windows.WindowTemplateCache.VersionChangeReset();
            Frontend.UI.Windows.NuiWindowCache.VersionChangeReset();
            Frontend.View.View.VersionChangeReset();
            Frontend.View.BaseView.VersionChangeReset();
            Frontend.View.Base.RequirementMapper.VersionChangeReset();
            Frontend.View.Base.ViewModes.CreateBuilding.VersionChangeReset();
            Frontend.View.Base.VisEntities.VisEntity.VersionChangeReset();
            Frontend.View.Base.VisEntities.VisBuilding.VersionChangeReset();
            Frontend.View.Base.VisEntities.VisEntityIndicator.VersionChangeReset();
            Frontend.View.Base.VisEntities.VisUnitFormation.VersionChangeReset();
            Frontend.View.Region.ActionManager.VersionChangeReset();
            Frontend.View.Region.Effects.Actions.TrailActionEffect.VersionChangeReset();
            Frontend.View.Region.Effects.SuperWeapons.SuperWeaponNukeEffect.VersionChangeReset();
            // Nested effect types such as this Explosion, and ProjectileBurstManager further down,
            // are called only here; their outer types also appear in Init and Restart.
            Frontend.View.Region.Effects.SuperWeapons.SuperWeaponNukeEffect.Explosion.VersionChangeReset();
            Frontend.View.Region.Effects.SuperWeapons.SuperWeaponPlayOutNukeEffect.VersionChangeReset();
            Frontend.View.Region.Effects.UnderAttackEffect.VersionChangeReset();
            Frontend.View.Region.Markers.SuperWeaponNukeImpactMarker.VersionChangeReset();
            Frontend.View.Region.VisEntities.VisEntity.VersionChangeReset();
            Frontend.View.CombatView.VersionChangeReset();
            Frontend.View.Combat.Effects.EvacuationTransporterEffect.VersionChangeReset();
            Frontend.View.Combat.Effects.UnitDropEffect.VersionChangeReset();
            Frontend.View.Combat.VisEntities.VisUnit.VersionChangeReset();
            Frontend.View.Combat.VisEntities.VisUnit.ProjectileBurstManager.VersionChangeReset();
            Frontend.View.Combat.VisEntities.VisUnitAir.VersionChangeReset();
            Frontend.View.Combat.VisEntities.VisUnitFormation.VersionChangeReset();
            Frontend.View.Continent.ViewModes.Select.VersionChangeReset();
            Frontend.View.TerrainDecalSystem.TerrainDecal.VersionChangeReset();
            Frontend.View.IntroView.VersionChangeReset();
            Frontend.View.RegionView.VersionChangeReset();
            Frontend.View.Region.ViewModes.Select.VersionChangeReset();
            Frontend.View.Region.VisEntities.VisBase.VersionChangeReset();
            Frontend.View.TerrainGeneratorNew.VersionChangeReset();
            // The nested Instance type of TerrainGeneratorNew gets its own call right after the
            // outer type, and the same pair appears in that order in Init and Restart.
            Frontend.View.TerrainGeneratorNew.Instance.VersionChangeReset();
            GameStaticData.MDAssetReferenceBase.VersionChangeReset();
            GameStaticData.MDCounterAttack.VersionChangeReset();
            GameStaticData.MDBossTableData.VersionChangeReset();
            GameStaticData.MDMain.VersionChangeReset();
            GameStaticData.LoadContext.VersionChangeReset();
            GameStaticData.MDPlayerTechLevel.VersionChangeReset();
            GameStaticData.MDNewsRoom.VersionChangeReset();
            GameStaticData.MDUnit.VersionChangeReset();
            SimulationShared.Combat.CombatEntity.VersionChangeReset();
            SimulationShared.Combat.CombatSimulation.VersionChangeReset();
            SimulationShared.Combat.CombatUtil.VersionChangeReset();
            SimulationShared.Combat.Math.FixedPointMath.VersionChangeReset();
            SimulationShared.Combat.Math.FixedPointVector2.VersionChangeReset();
            SimulationShared.SimProfanityFilter.VersionChangeReset();
            SimulationShared.Support.SupportHelper.VersionChangeReset();
            SimulationShared.RadialSearch.VersionChangeReset();
            SimulationShared.TerritoryCalculator.ObjectID.VersionChangeReset();
            Messenger.Shared.MessengerConfig.VersionChangeReset();
            MessengerFrontend.Data.Channel.VersionChangeReset();
            MessengerFrontend.Data.MessengerManager.VersionChangeReset();
            MessengerFrontend.Data.MessengerManager.StaticStateA.VersionChangeReset();
            MessengerFrontend.Data.MessengerManager.StaticStateB.VersionChangeReset();
            MessengerFrontend.Data.MessengerProfanityFilter.VersionChangeReset();
            MessengerFrontend.MessengerWindow.VersionChangeReset();
            MessengerFrontend.Time.VersionChangeReset();
            // The SyraLin.Math types run as one block here, with Magma.Math.Easing placed among
            // them; in Init and Restart, AxisAngle, the three bounding types, Plane, Ray, SQT,
            // Triangle and Easing move to the trailing group instead.
            SyraLin.Math.AxisAngle.VersionChangeReset();
            SyraLin.Math.Base.Crc32.VersionChangeReset();
            SyraLin.Math.BoundingBox.VersionChangeReset();
            SyraLin.Math.BoundingRect.VersionChangeReset();
            SyraLin.Math.BoundingSphere.VersionChangeReset();
            SyraLin.Math.CoordinateSystem.VersionChangeReset();
            Magma.Math.Easing.VersionChangeReset();
            SyraLin.Math.EulerRotation.VersionChangeReset();
            SyraLin.Math.Interpolation.VersionChangeReset();
            SyraLin.Math.IntVector2.VersionChangeReset();
            SyraLin.Math.MathTools.VersionChangeReset();
            SyraLin.Math.Matrix.VersionChangeReset();
            SyraLin.Math.Matrix3x2.VersionChangeReset();
            SyraLin.Math.Plane.VersionChangeReset();
            SyraLin.Math.Quaternion.VersionChangeReset();
            SyraLin.Math.Ray.VersionChangeReset();
            SyraLin.Math.SQT.VersionChangeReset();
            SyraLin.Math.Triangle.VersionChangeReset();
            SyraLin.Math.Vector2.VersionChangeReset();
            SyraLin.Math.Vector3.VersionChangeReset();
            SyraLin.Math.Vector4.VersionChangeReset();
            Magma.NUI.Node.LayoutData.VersionChangeReset();
            Magma.NUI.Node.SecondaryProperties.VersionChangeReset();
            Magma.NUI.Group.VersionChangeReset();
            Magma.NUI.Layout.Stack.VersionChangeReset();
            Magma.NUI.NodeData.VersionChangeReset();
            Magma.NUI.NuiManager.VersionChangeReset();
            Magma.NUI.ScrollGroup.VersionChangeReset();
            Magma.NUI.Theme.ThemeManager.VersionChangeReset();
            SyraLin.Config.SystemConfiguration.VersionChangeReset();
            SyraLin.Config.ConfigManager.VersionChangeReset();
            SyraLin.Control.Math.ConstantSingle.VersionChangeReset();
            // DebugManager gets a plain Reset call and has no init or restart call in this class.
            SyraLin.Diagnostic.DebugManager.Reset();
            SyraLin.Display.Main.VersionChangeReset();
            SyraLin.Display.OpenGLES2.Device.VertexShaderInputStorage.VersionChangeReset();
            SyraLin.Draw.Node.VersionChangeReset();
            SyraLin.Draw.AnimateSimpleSystemAction.VersionChangeReset();
            SyraLin.Draw.AnimateSystemAction.VersionChangeReset();
            SyraLin.Draw.Components.Billboard.VersionChangeReset();
            SyraLin.Draw.Components.StatefullParticle.VersionChangeReset();
            SyraLin.Draw.Components.StatefullParticleEmitter.VersionChangeReset();
            SyraLin.Draw.Components.StatelessParticle.VersionChangeReset();
            SyraLin.Draw.Components.Trail.VersionChangeReset();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.VersionChangeReset();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.StatelessParticleSystemParameter.VersionChangeReset();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.TrailParameter.VersionChangeReset();
            SyraLin.Draw.FX.EffectSetAction.EffectPlayer.VersionChangeReset();
            SyraLin.Draw.FX.EffectSetAction.MultiLocatorEffectPlayer.VersionChangeReset();
            SyraLin.Draw.FX.MasterActionContext.VersionChangeReset();
            SyraLin.Draw.FX.MasterAction.EmptyDriver.VersionChangeReset();
            SyraLin.Draw.MaterialFactory.VersionChangeReset();
            SyraLin.Draw.NodeList.VersionChangeReset();
            // SyraLin.Scene.Scene and SyraLin.Draw.Scene are two distinct types; both are called
            // in this order here and in Init and Restart.
            SyraLin.Scene.Scene.VersionChangeReset();
            SyraLin.Draw.Scene.VersionChangeReset();
            SyraLin.Draw.TrailDrawable.VersionChangeReset();
            SyraLin.Draw.UI.TextNodeUnbatched.VersionChangeReset();
            SyraLin.Draw.UI.UISystem.VersionChangeReset();
            SyraLin.Geometry.FullIntersection.VersionChangeReset();
            SyraLin.IAP.IAPManager.VersionChangeReset();
            SyraLin.Identity.IdentityManager.VersionChangeReset();
            SyraLin.Input.Android.KeyboardUI.VersionChangeReset();
            SyraLin.Input.Android.KeyboardUI.StaticState.VersionChangeReset();
            SyraLin.Input.InputManager.VersionChangeReset();
            SyraLin.Job.Manager.VersionChangeReset();
            SyraLin.Localization.Localization.VersionChangeReset();
            // DownloadManager2 likewise uses a plain Reset and has no Init or Restart counterpart
            // here, while Transaction right after it uses the VersionChangeReset name.
            SyraLin.Network.DownloadManager2.Reset();
            SyraLin.Network.Transaction.VersionChangeReset();
            SyraLin.Notification.GcmBroadcastReceiver.VersionChangeReset();
            SyraLin.Notification.NotificationManager.VersionChangeReset();
            SyraLin.Skeletalanimation.AnimationBlendTreeSimple.VersionChangeReset();
            SyraLin.Skeletalanimation.TimedAnimationBlendTreeNode.VersionChangeReset();
            SyraLin.Skeletalanimation.ComplexAnimationBlendTreeNode.VersionChangeReset();
            SyraLin.Skeletalanimation.Sampler.VersionChangeReset();
            SyraLin.Skeletalanimation.StackPool.VersionChangeReset();
            SyraLin.Sound.EventProvider.VersionChangeReset();
            // The nested Handle type follows its outer EventProvider directly here, but in Init
            // and Restart it is the very last call.
            SyraLin.Sound.EventProvider.Handle.VersionChangeReset();
            SyraLin.Sound.Identifier.VersionChangeReset();
            SyraLin.Sound.Loading.BankLoader.VersionChangeReset();
            SyraLin.Sound.Manager.VersionChangeReset();
            SyraLin.Sound.Node.VersionChangeReset();
            SyraLin.Sound.Scene.VersionChangeReset();
            SyraLin.Storage.Manager.VersionChangeReset();
            SyraLin.Terrain.DecalSystem.VersionChangeReset();
            SyraLin.Terrain.StaticDecal.VersionChangeReset();
            SyraLin.Tracking.Beldarex.VersionChangeReset();
            SyraLin.UI.UIRender.GlyphJob.VersionChangeReset();
            // The pass ends with GlobalStaticStateA, one window's StaticState holder and
            // GlobalStaticStateB, all running after every engine-library call; none of these three
            // is called in Init or Restart.
            GlobalStaticStateA.VersionChangeReset();
            Frontend.UI.Windows.Base.OrderOffenseUnitConfirmationWindow.StaticState.VersionChangeReset();
            GlobalStaticStateB.VersionChangeReset();
        }

        /// <summary>
        /// Runs only after the Version fields hold the newly chosen build. It calls
        /// VersionChangeRestart on exactly the types Init calls, in the same order, so the two
        /// lists must be edited together. Most UI windows reset above have no restart call here.
        /// </summary>
        private static void Restart()
        {
            // Frontend and game types come first, followed by simulation, messenger, SyraLin and
            // Magma types, then a trailing mixed group of frontend, sound and math types.
            Frontend.Achievements.AchievementController.VersionChangeRestart();
            Frontend.Achievements.StepCondition.VersionChangeRestart();
            Application.VersionChangeRestart();
            Application.PreloadPhase.VersionChangeRestart();
            Frontend.DataExtensions.BaseExtensions.VersionChangeRestart();
            Frontend.DataExtensions.PlayerExtensions.VersionChangeRestart();
            Frontend.Data.BaseListenerController.VersionChangeRestart();
            Frontend.Data.AccountLinking.VersionChangeRestart();
            GameState.Tracker.VersionChangeRestart();
            Frontend.Data.ClientProfanityFilter.VersionChangeRestart();
            Frontend.Data.DataManager.VersionChangeRestart();
            Frontend.Data.LogManager.VersionChangeRestart();
            Frontend.Data.OwnPlayer.VersionChangeRestart();
            Frontend.Data.PakManager.VersionChangeRestart();
            Frontend.Data.UserTracking.VersionChangeRestart();
            Global.VersionChangeRestart();
            Frontend.Helper.BtnBackController.VersionChangeRestart();
            IdentityControl.VersionChangeRestart();
            InputMapper.VersionChangeRestart();
            Frontend.UI.Util.ResourceTooltipManager.VersionChangeRestart();
            Frontend.UI.Windows.Achievements.AchievementsWindow.VersionChangeRestart();
            Frontend.UI.Windows.Base.BaseEntityInformationHUDController.VersionChangeRestart();
            Frontend.UI.Windows.News.NewsWindow.VersionChangeRestart();
            Frontend.UI.Windows.Main.BasicToolTip.VersionChangeRestart();
            Frontend.UI.Windows.WindowTemplateCache.VersionChangeRestart();
            Frontend.UI.Windows.NuiWindowCache.VersionChangeRestart();
            Frontend.View.BaseView.VersionChangeRestart();
            Frontend.View.Base.RequirementMapper.VersionChangeRestart();
            Frontend.View.Region.Effects.SuperWeapons.SuperWeaponNukeEffect.VersionChangeRestart();
            Frontend.View.CombatView.VersionChangeRestart();
            Frontend.View.TerrainDecalSystem.TerrainDecal.VersionChangeRestart();
            Frontend.View.IntroView.VersionChangeRestart();
            Frontend.View.TerrainGeneratorNew.VersionChangeRestart();
            Frontend.View.TerrainGeneratorNew.Instance.VersionChangeRestart();
            GameStaticData.MDAssetReferenceBase.VersionChangeRestart();
            GameStaticData.MDMain.VersionChangeRestart();
            SimulationShared.Combat.CombatEntity.VersionChangeRestart();
            SimulationShared.Combat.Math.FixedPointMath.VersionChangeRestart();
            SimulationShared.Combat.Math.FixedPointVector2.VersionChangeRestart();
            SimulationShared.SimProfanityFilter.VersionChangeRestart();
            SimulationShared.RadialSearch.VersionChangeRestart();
            SimulationShared.TerritoryCalculator.ObjectID.VersionChangeRestart();
            Messenger.Shared.MessengerConfig.VersionChangeRestart();
            MessengerFrontend.Data.MessengerProfanityFilter.VersionChangeRestart();
            MessengerFrontend.MessengerWindow.VersionChangeRestart();
            MessengerFrontend.Time.VersionChangeRestart();
            SyraLin.Math.Base.Crc32.VersionChangeRestart();
            SyraLin.Math.CoordinateSystem.VersionChangeRestart();
            SyraLin.Math.EulerRotation.VersionChangeRestart();
            SyraLin.Math.Interpolation.VersionChangeRestart();
            SyraLin.Math.IntVector2.VersionChangeRestart();
            SyraLin.Math.MathTools.VersionChangeRestart();
            SyraLin.Math.Matrix.VersionChangeRestart();
            SyraLin.Math.Matrix3x2.VersionChangeRestart();
            SyraLin.Math.Quaternion.VersionChangeRestart();
            SyraLin.Math.Vector2.VersionChangeRestart();
            SyraLin.Math.Vector3.VersionChangeRestart();
            SyraLin.Math.Vector4.VersionChangeRestart();
            Magma.NUI.Node.LayoutData.VersionChangeRestart();
            Magma.NUI.Node.SecondaryProperties.VersionChangeRestart();
            Magma.NUI.Group.VersionChangeRestart();
            Magma.NUI.Layout.Stack.VersionChangeRestart();
            Magma.NUI.NodeData.VersionChangeRestart();
            Magma.NUI.NuiManager.VersionChangeRestart();
            Magma.NUI.Theme.ThemeManager.VersionChangeRestart();
            SyraLin.Config.SystemConfiguration.VersionChangeRestart();
            SyraLin.Config.ConfigManager.VersionChangeRestart();
            SyraLin.Control.Math.ConstantSingle.VersionChangeRestart();
            SyraLin.Display.Main.VersionChangeRestart();
            SyraLin.Display.OpenGLES2.Device.VertexShaderInputStorage.VersionChangeRestart();
            SyraLin.Draw.AnimateSimpleSystemAction.VersionChangeRestart();
            SyraLin.Draw.AnimateSystemAction.VersionChangeRestart();
            SyraLin.Draw.Components.Billboard.VersionChangeRestart();
            SyraLin.Draw.Components.StatefullParticle.VersionChangeRestart();
            SyraLin.Draw.Components.StatefullParticleEmitter.VersionChangeRestart();
            SyraLin.Draw.Components.StatelessParticle.VersionChangeRestart();
            SyraLin.Draw.Components.Trail.VersionChangeRestart();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.StatelessParticleSystemParameter.VersionChangeRestart();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.TrailParameter.VersionChangeRestart();
            SyraLin.Draw.FX.EffectSetAction.EffectPlayer.VersionChangeRestart();
            SyraLin.Draw.FX.MasterActionContext.VersionChangeRestart();
            SyraLin.Draw.FX.MasterAction.EmptyDriver.VersionChangeRestart();
            SyraLin.Draw.MaterialFactory.VersionChangeRestart();
            SyraLin.Scene.Scene.VersionChangeRestart();
            SyraLin.Draw.Scene.VersionChangeRestart();
            SyraLin.Draw.TrailDrawable.VersionChangeRestart();
            SyraLin.Draw.UI.TextNodeUnbatched.VersionChangeRestart();
            SyraLin.Draw.UI.UISystem.VersionChangeRestart();
            SyraLin.Geometry.FullIntersection.VersionChangeRestart();
            SyraLin.IAP.IAPManager.VersionChangeRestart();
            SyraLin.Identity.IdentityManager.VersionChangeRestart();
            SyraLin.Input.Android.KeyboardUI.VersionChangeRestart();
            SyraLin.Input.InputManager.VersionChangeRestart();
            SyraLin.Job.Manager.VersionChangeRestart();
            SyraLin.Localization.Localization.VersionChangeRestart();
            SyraLin.Skeletalanimation.AnimationBlendTreeSimple.VersionChangeRestart();
            SyraLin.Skeletalanimation.TimedAnimationBlendTreeNode.VersionChangeRestart();
            SyraLin.Skeletalanimation.ComplexAnimationBlendTreeNode.VersionChangeRestart();
            SyraLin.Skeletalanimation.Sampler.VersionChangeRestart();
            SyraLin.Skeletalanimation.StackPool.VersionChangeRestart();
            SyraLin.Sound.EventProvider.VersionChangeRestart();
            SyraLin.Sound.Identifier.VersionChangeRestart();
            SyraLin.Sound.Loading.BankLoader.VersionChangeRestart();
            SyraLin.Sound.Manager.VersionChangeRestart();
            SyraLin.Sound.Node.VersionChangeRestart();
            SyraLin.Sound.Scene.VersionChangeRestart();
            SyraLin.Storage.Manager.VersionChangeRestart();
            SyraLin.Terrain.StaticDecal.VersionChangeRestart();
            SyraLin.Tracking.Beldarex.VersionChangeRestart();
            SyraLin.UI.UIRender.GlyphJob.VersionChangeRestart();
            // The trailing group, from CRCs through SyraLin.Sound.EventProvider.Handle, is also
            // the tail of Init in the same order; a type added to one list's tail belongs at the
            // same spot in the other.
            CRCs.VersionChangeRestart();
            Frontend.Sound.AudioBanks.VersionChangeRestart();
            Frontend.Sound.AudioEvents.VersionChangeRestart();
            Frontend.View.Base.VisEntities.VisBuilding.VersionChangeRestart();
            Frontend.View.Region.Effects.Actions.TrailActionEffect.VersionChangeRestart();
            Frontend.View.Combat.Effects.UnitDropEffect.VersionChangeRestart();
            Frontend.View.RegionView.VersionChangeRestart();
            Frontend.View.Region.VisEntities.VisBase.VersionChangeRestart();
            SyraLin.Math.AxisAngle.VersionChangeRestart();
            SyraLin.Math.BoundingBox.VersionChangeRestart();
            SyraLin.Math.BoundingRect.VersionChangeRestart();
            SyraLin.Math.BoundingSphere.VersionChangeRestart();
            Magma.Math.Easing.VersionChangeRestart();
            SyraLin.Math.Plane.VersionChangeRestart();
            SyraLin.Math.Ray.VersionChangeRestart();
            SyraLin.Math.SQT.VersionChangeRestart();
            SyraLin.Math.Triangle.VersionChangeRestart();
            // SyraLin.Draw.Node comes near the end here and in Init, while in Reset it opens the
            // SyraLin.Draw group.
            SyraLin.Draw.Node.VersionChangeRestart();
            SyraLin.Sound.EventProvider.Handle.VersionChangeRestart();
        }

        /// <summary>
        /// NoInlining keeps the JIT from folding this method into SwitchToVersion, and
        /// NoOptimization keeps its body from being optimized; Reset and Restart carry no such
        /// attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private static void Init()
        {
            // Runs while Version still holds the outgoing build, before any VersionChangeReset
            // call. Its types and their order match Restart one for one.
            Frontend.Achievements.AchievementController.VersionChangeInit();
            Frontend.Achievements.StepCondition.VersionChangeInit();
            Application.VersionChangeInit();
            Application.PreloadPhase.VersionChangeInit();
            Frontend.DataExtensions.BaseExtensions.VersionChangeInit();
            Frontend.DataExtensions.PlayerExtensions.VersionChangeInit();
            Frontend.Data.BaseListenerController.VersionChangeInit();
            Frontend.Data.AccountLinking.VersionChangeInit();
            GameState.Tracker.VersionChangeInit();
            Frontend.Data.ClientProfanityFilter.VersionChangeInit();
            Frontend.Data.DataManager.VersionChangeInit();
            Frontend.Data.LogManager.VersionChangeInit();
            Frontend.Data.OwnPlayer.VersionChangeInit();
            Frontend.Data.PakManager.VersionChangeInit();
            Frontend.Data.UserTracking.VersionChangeInit();
            Global.VersionChangeInit();
            Frontend.Helper.BtnBackController.VersionChangeInit();
            IdentityControl.VersionChangeInit();
            InputMapper.VersionChangeInit();
            Frontend.UI.Util.ResourceTooltipManager.VersionChangeInit();
            Frontend.UI.Windows.Achievements.AchievementsWindow.VersionChangeInit();
            Frontend.UI.Windows.Base.BaseEntityInformationHUDController.VersionChangeInit();
            Frontend.UI.Windows.News.NewsWindow.VersionChangeInit();
            Frontend.UI.Windows.Main.BasicToolTip.VersionChangeInit();
            Frontend.UI.Windows.WindowTemplateCache.VersionChangeInit();
            Frontend.UI.Windows.NuiWindowCache.VersionChangeInit();
            Frontend.View.BaseView.VersionChangeInit();
            Frontend.View.Base.RequirementMapper.VersionChangeInit();
            Frontend.View.Region.Effects.SuperWeapons.SuperWeaponNukeEffect.VersionChangeInit();
            Frontend.View.CombatView.VersionChangeInit();
            Frontend.View.TerrainDecalSystem.TerrainDecal.VersionChangeInit();
            Frontend.View.IntroView.VersionChangeInit();
            Frontend.View.TerrainGeneratorNew.VersionChangeInit();
            Frontend.View.TerrainGeneratorNew.Instance.VersionChangeInit();
            GameStaticData.MDAssetReferenceBase.VersionChangeInit();
            GameStaticData.MDMain.VersionChangeInit();
            SimulationShared.Combat.CombatEntity.VersionChangeInit();
            SimulationShared.Combat.Math.FixedPointMath.VersionChangeInit();
            SimulationShared.Combat.Math.FixedPointVector2.VersionChangeInit();
            SimulationShared.SimProfanityFilter.VersionChangeInit();
            SimulationShared.RadialSearch.VersionChangeInit();
            SimulationShared.TerritoryCalculator.ObjectID.VersionChangeInit();
            Messenger.Shared.MessengerConfig.VersionChangeInit();
            MessengerFrontend.Data.MessengerProfanityFilter.VersionChangeInit();
            MessengerFrontend.MessengerWindow.VersionChangeInit();
            MessengerFrontend.Time.VersionChangeInit();
            SyraLin.Math.Base.Crc32.VersionChangeInit();
            SyraLin.Math.CoordinateSystem.VersionChangeInit();
            SyraLin.Math.EulerRotation.VersionChangeInit();
            SyraLin.Math.Interpolation.VersionChangeInit();
            SyraLin.Math.IntVector2.VersionChangeInit();
            SyraLin.Math.MathTools.VersionChangeInit();
            SyraLin.Math.Matrix.VersionChangeInit();
            SyraLin.Math.Matrix3x2.VersionChangeInit();
            SyraLin.Math.Quaternion.VersionChangeInit();
            SyraLin.Math.Vector2.VersionChangeInit();
            SyraLin.Math.Vector3.VersionChangeInit();
            SyraLin.Math.Vector4.VersionChangeInit();
            Magma.NUI.Node.LayoutData.VersionChangeInit();
            Magma.NUI.Node.SecondaryProperties.VersionChangeInit();
            Magma.NUI.Group.VersionChangeInit();
            Magma.NUI.Layout.Stack.VersionChangeInit();
            Magma.NUI.NodeData.VersionChangeInit();
            Magma.NUI.NuiManager.VersionChangeInit();
            Magma.NUI.Theme.ThemeManager.VersionChangeInit();
            SyraLin.Config.SystemConfiguration.VersionChangeInit();
            SyraLin.Config.ConfigManager.VersionChangeInit();
            SyraLin.Control.Math.ConstantSingle.VersionChangeInit();
            SyraLin.Display.Main.VersionChangeInit();
            SyraLin.Display.OpenGLES2.Device.VertexShaderInputStorage.VersionChangeInit();
            SyraLin.Draw.AnimateSimpleSystemAction.VersionChangeInit();
            SyraLin.Draw.AnimateSystemAction.VersionChangeInit();
            SyraLin.Draw.Components.Billboard.VersionChangeInit();
            SyraLin.Draw.Components.StatefullParticle.VersionChangeInit();
            SyraLin.Draw.Components.StatefullParticleEmitter.VersionChangeInit();
            SyraLin.Draw.Components.StatelessParticle.VersionChangeInit();
            SyraLin.Draw.Components.Trail.VersionChangeInit();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.StatelessParticleSystemParameter.VersionChangeInit();
            SyraLin.Draw.FX.Effect.DrawNodeFactory.TrailParameter.VersionChangeInit();
            SyraLin.Draw.FX.EffectSetAction.EffectPlayer.VersionChangeInit();
            SyraLin.Draw.FX.MasterActionContext.VersionChangeInit();
            SyraLin.Draw.FX.MasterAction.EmptyDriver.VersionChangeInit();
            SyraLin.Draw.MaterialFactory.VersionChangeInit();
            SyraLin.Scene.Scene.VersionChangeInit();
            SyraLin.Draw.Scene.VersionChangeInit();
            SyraLin.Draw.TrailDrawable.VersionChangeInit();
            SyraLin.Draw.UI.TextNodeUnbatched.VersionChangeInit();
            SyraLin.Draw.UI.UISystem.VersionChangeInit();
            SyraLin.Geometry.FullIntersection.VersionChangeInit();
            SyraLin.IAP.IAPManager.VersionChangeInit();
            SyraLin.Identity.IdentityManager.VersionChangeInit();
            SyraLin.Input.Android.KeyboardUI.VersionChangeInit();
            SyraLin.Input.InputManager.VersionChangeInit();
            SyraLin.Job.Manager.VersionChangeInit();
            SyraLin.Localization.Localization.VersionChangeInit();
            SyraLin.Skeletalanimation.AnimationBlendTreeSimple.VersionChangeInit();
            SyraLin.Skeletalanimation.TimedAnimationBlendTreeNode.VersionChangeInit();
            SyraLin.Skeletalanimation.ComplexAnimationBlendTreeNode.VersionChangeInit();
            SyraLin.Skeletalanimation.Sampler.VersionChangeInit();
            SyraLin.Skeletalanimation.StackPool.VersionChangeInit();
            SyraLin.Sound.EventProvider.VersionChangeInit();
            SyraLin.Sound.Identifier.VersionChangeInit();
            SyraLin.Sound.Loading.BankLoader.VersionChangeInit();
            SyraLin.Sound.Manager.VersionChangeInit();
            SyraLin.Sound.Node.VersionChangeInit();
            SyraLin.Sound.Scene.VersionChangeInit();
            SyraLin.Storage.Manager.VersionChangeInit();
            SyraLin.Terrain.StaticDecal.VersionChangeInit();
            SyraLin.Tracking.Beldarex.VersionChangeInit();
            SyraLin.UI.UIRender.GlyphJob.VersionChangeInit();
            // CRCs opens the trailing group, at the same place it holds in Restart.
            CRCs.VersionChangeInit();
            Frontend.Sound.AudioBanks.VersionChangeInit();
            Frontend.Sound.AudioEvents.VersionChangeInit();
            Frontend.View.Base.VisEntities.VisBuilding.VersionChangeInit();
            Frontend.View.Region.Effects.Actions.TrailActionEffect.VersionChangeInit();
            Frontend.View.Combat.Effects.UnitDropEffect.VersionChangeInit();
            Frontend.View.RegionView.VersionChangeInit();
            Frontend.View.Region.VisEntities.VisBase.VersionChangeInit();
            SyraLin.Math.AxisAngle.VersionChangeInit();
            SyraLin.Math.BoundingBox.VersionChangeInit();
            SyraLin.Math.BoundingRect.VersionChangeInit();
            SyraLin.Math.BoundingSphere.VersionChangeInit();
            Magma.Math.Easing.VersionChangeInit();
            SyraLin.Math.Plane.VersionChangeInit();
            SyraLin.Math.Ray.VersionChangeInit();
            SyraLin.Math.SQT.VersionChangeInit();
            SyraLin.Math.Triangle.VersionChangeInit();
            SyraLin.Draw.Node.VersionChangeInit();
            // The final Init call matches the final Restart call, so both passes end on the same
            // type.
            SyraLin.Sound.EventProvider.Handle.VersionChangeInit();
        }
    }
}
