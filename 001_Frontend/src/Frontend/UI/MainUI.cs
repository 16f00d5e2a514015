/*
 * Builds, owns and drives the windows, tooltips and overlays of the main game screen, and acts as
 * the single entry point other code calls to open, close, update or query them. Init creates every
 * window, or a slightly different set on the Version.UseOldVersion branch, and the static
 * PreloadElements preloads assets for the matching window types. ActivateInternal opens the main
 * window and subscribes to view changes, and CloseAllWindows closes and disposes them again and
 * removes that subscription. Some state spans several calls: a pending request to open the
 * achievement guide, the running 2D fullscreen effects keyed by id, and the time of the last
 * maintenance warning. Every window field is null until Init has run, so the other methods depend
 * on Init having been called first.
 */
using Frontend.Achievements;
using Frontend.Data;
using Frontend.Data.Rankings;
using Frontend.DataExtensions;
using Frontend.UI.Windows;
using Frontend.UI.Windows.AccountLinking;
using Frontend.UI.Windows.Base;
using Frontend.UI.Windows.Inventory;
using Frontend.UI.Windows.Shop;
using Frontend.Sound;
using Frontend.UI.Util;
using Frontend.UI.Windows.Achievements;
using Frontend.UI.Windows.Main;
using Frontend.UI.Windows.Rankings;
using Frontend.View;
using Frontend.View.Region.VisEntities;
using GameState;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Sound;
using SyraLin.Localization;
using SyraLin.Config;
using SyraLin.Util;
using System;
using System.Collections.Generic;
using Frontend.UI.Windows.Alliance;
using Frontend.MDExtensions;
using GameStaticData;
using SimulationShared;
using SimulationShared.Combat;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI
{
    /// <summary>
    /// Uses IsActive from the UI base class to decide whether the achievement guide may open, and
    /// overrides ActivateInternal and OnUIUpdateTick to hook into the base class's activation and
    /// per-tick update.
    /// </summary>
    public class MainUI : UI
    {
        #region Window Declarations

        /// <summary>
        /// Created first in both init methods, because the inventory window and the inventory
        /// button take their element names from this window's Name. Most Update methods below only
        /// forward to it while it is open.
        /// </summary>
        private MainWindow m_MainWindow;
        private ResourcesConfirmationWindow m_ResourcesConfirmationWindow;
        private MissingResourceConfirmationWindow m_MissingResourceConfirmationWindow;
        private MissingCurrencyWindow m_MissingCurrencyWindow;
        /// <summary>
        /// Shown attached to a world object (an IPositionWorld) with a vertical offset, rather than
        /// at a fixed screen position.
        /// </summary>
        private ConfirmationContextWindow<MainUI>                       m_ContextConfirmationWindow;
        // Confirmation with String, Message and OK Button
        private MessageConfirmationWindow<MainUI>                       m_MessageConfirmationWindow;
        // Confirmation of attacking a player and opening the combat Prereplay (Scout Report)
        private AttackConfirmationWindow<MainUI>                        m_AttackConfirmationWindow;
        /// <summary>
        /// Shows short error texts that fade out; ShowFadingErrorText also plays an error sound
        /// when the colour is left at its default.
        /// </summary>
        private FadingErrorTextWindow<MainUI>                          m_FadingErrorTextWindow;
        private AllianceInformationWindow                               m_AllianceInformationWindow;
        private AllianceJoinCreateWindow                                m_AllianceJoinCreateWindow;
        private AllianceMemberRosterWindow                              m_AllianceMemberRosterWindow;
        private AllianceMemberRosterOptionsPopupWindow                  m_AllianceMemberRosterOptionsPopupWindow;
        private TechLevelWindow                                         m_TechLevelWindow;
        private ShopPurchaseConfirmationWindow                          m_ShopPurchaseConfirmationWindow;
        private AchievementsWindow                                      m_AchievementsWindow;
        private AchievementGuideWindow                                  m_AchievementGuideWindow;
        private StartNewGameWindow                                      m_StartNewGameWindow;
        private TransferBaseWindow                                      m_TransferBaseWindow;
        private FilterPopupWindow                                       m_FilterPopupWindow;
        private PremiumCurrencyShopWindow                               m_PremiumCurrencyShopWindow;
        private ShopItemInformationWindow                               m_ShopItemInformationWindow;
        /// <summary>
        /// Assigned only by Init and used by both OpenMissionInfoWindow overloads;
        /// m_AchievementInfoWindow below is the same window type but is assigned only by
        /// InitOldVersion.
        /// </summary>
        private AchievementInfoWindow                                   m_MissionInfoWindow;
        private HPBoostToolTip                                          m_HPBoostToolTip;
        private ProtectionTooltip                                       m_ProtectionTooltip;
        private BasicToolTip                                            m_BasicToolTip;
        private CinematicWindow                                         m_CinematicWindow;
        private AllianceRankingsWindow                                  m_AllianceRankingsWindow;
        private PlayerRankingsWindow                                    m_PlayerRankingsWindow;
        private ConnectDevicesSelectionWindow                           m_ConnectDevicesSelectionWindow;
        private ConnectDevicesWindow                                    m_ConnectDevicesWindow;
        private ConnectDevicesSuccessWindow                             m_ConnectDevicesSuccessWindow;
        /// <summary>
        /// Running 2D collect effects keyed by the caller's unique id; an entry is added when the
        /// effect starts and removed by a queued action once it ends.
        /// </summary>
        private Dictionary<string, FullscreenEffect2DWindow>            m_dFullscreenEffect2DWindows;
        private OptionsWindow                                           m_OptionsWindow;
        private SelectLanguageWindow                                    m_SelectLanguageWindow;
        /// <summary>
        /// Stays null unless DataManager.GlobalCheatsEnabled was set during init, which is why the
        /// cheat methods check it for null before use.
        /// </summary>
        private CheatWindow                                             m_CheatWindow;
        private EnergySavingModeWindow                                  m_EnergySavingModeWindow;
        private CapacityShopWindow                                      m_CapacityShopWindow;
        private ConstructionCraneShopWindow                             m_ConstructionCraneShopWindow;
        private CapacityShopPurchaseConfirmationWindow                  m_CapacityShopPurchaseConfirmationWindow;
        private CreditsWindow                                           m_CreditsWindow;
        private CombatReportWindow                                      m_CombatReport;
        private RateMyAppWindow<MainUI>                                 m_RateMyAppWindow;
        /// <summary>
        /// Not opened anywhere in this class; CloseAllWindows only closes it.
        /// </summary>
        private LoadingOverlayWindow                                    m_LoadingOverLayWindow;
        private SystemWarningTextWindow<MainUI>                         m_SystemWarningTextWindow;
        private UnderAttackOverlayWindow                                m_UnderAttackOverlayWindow;
        private PointsConfirmationWindow                                m_PointsConfirmationWindow;
        private SpeedupConfirmationWindow                               m_SpeedupConfirmationWindow;
        /// <summary>
        /// Built from an element path derived from the main window's Name instead of a reference to
        /// this UI. The InventoryWindowIsOpen property opens and closes it.
        /// </summary>
        private InventoryWindow                                         m_InventoryWindow;
        /// <summary>
        /// UpdateAvailableItemPoints uses this button to show the remaining common and epic item
        /// points as icons.
        /// </summary>
        private InventoryAccessButton                                   m_BtnInventory;
        private ItemConsumedWindow m_ItemConsumedWindow;
        private PlaceItemWindow m_PlaceItemWindow;
        #endregion
        /// <summary>
        /// The value of the now argument at the most recent maintenance warning shown. Starting at
        /// -float.MaxValue makes now minus this value huge, so the first warning shows as soon as
        /// maintenance is scheduled in the future.
        /// </summary>
        public float LastMaintenanceCheckTick = -float.MaxValue;

        /// <summary>
        /// Records one request to open the achievement guide that could not be served when it
        /// arrived, so that a later tick or activation can serve it.
        /// </summary>
        private class GuideWindowOpenInfo2
        {
            /// <summary>
            /// True while a stored request is still waiting; it is cleared as soon as the guide has
            /// been opened from the stored Step and CollectReward.
            /// </summary>
            public bool AwaitingOpen;
            public AchievementStep Step;
            public bool CollectReward;
        }

        /// <summary>
        /// Holds at most one pending guide request. A newer request made while the guide cannot
        /// open replaces an older one that was still waiting.
        /// </summary>
        private GuideWindowOpenInfo2 m_GuideWindowOpenInfo;
        private StarterPackWindow m_StarterPackWindow;
        private BossUnlockWindow m_BossUnlockWindow;
        private RecoverConfirmationWindow m_RecoverConfirmationWindow;

        /// <summary>
        /// Assigned only by InitOldVersion, and opened by OpenAchievementInfoWindow and closed by
        /// CloseAllWindows.
        /// </summary>
        private AchievementInfoWindow m_AchievementInfoWindow;

        /// <summary>
        /// Creates no windows; Init has to run before any other instance member is used.
        /// </summary>
        public MainUI()
        {
        }

        /// <summary>
        /// Constructs every window, passing this UI as the owner to most of them. Construction
        /// order only matters for the main window, which has to exist before the inventory window
        /// and button that take its name.
        /// </summary>
        public void Init()
        {
            // When the flag is set, InitOldVersion builds the window set instead and this method
            // returns. That set has no message confirmation or recover confirmation window and
            // fills m_AchievementInfoWindow rather than m_MissionInfoWindow.
            if (Version.UseOldVersion)
            {
                InitOldVersion ();
                return;
            }
            m_MainWindow = new MainWindow(this);
            m_ContextConfirmationWindow = new ConfirmationContextWindow<MainUI>(this);
            m_MessageConfirmationWindow = new MessageConfirmationWindow<MainUI>(this);
            m_AttackConfirmationWindow = new AttackConfirmationWindow<MainUI>(this, "_Main");
            m_FadingErrorTextWindow = new FadingErrorTextWindow<MainUI>(this, "_Main");
            m_AllianceInformationWindow = new AllianceInformationWindow(this);
            m_AllianceJoinCreateWindow = new AllianceJoinCreateWindow(this);
            m_AllianceMemberRosterWindow = new AllianceMemberRosterWindow(this);
            m_AllianceMemberRosterOptionsPopupWindow = new AllianceMemberRosterOptionsPopupWindow(this);
            m_TechLevelWindow = new TechLevelWindow(this);
            m_AchievementsWindow = new AchievementsWindow(this);
            m_AchievementGuideWindow = new AchievementGuideWindow(this);
            m_MissionInfoWindow = new AchievementInfoWindow(this);
            m_StartNewGameWindow = new StartNewGameWindow(this);
            m_TransferBaseWindow = new TransferBaseWindow(this);
            m_FilterPopupWindow = new FilterPopupWindow(this);
            m_PremiumCurrencyShopWindow = new PremiumCurrencyShopWindow(this);
            m_ShopItemInformationWindow = new ShopItemInformationWindow(this);
            m_StarterPackWindow = new StarterPackWindow(this);
            m_HPBoostToolTip = new HPBoostToolTip(this);
            m_ProtectionTooltip = new ProtectionTooltip(this);
            m_BasicToolTip = new BasicToolTip(this);
            m_CinematicWindow = new CinematicWindow(this);
            m_ShopPurchaseConfirmationWindow = new ShopPurchaseConfirmationWindow(this);
            m_AllianceRankingsWindow = new AllianceRankingsWindow(this);
            m_PlayerRankingsWindow = new PlayerRankingsWindow(this);
            m_ConnectDevicesSelectionWindow = new ConnectDevicesSelectionWindow(this);
            m_ConnectDevicesWindow = new ConnectDevicesWindow(this);
            m_ConnectDevicesSuccessWindow = new ConnectDevicesSuccessWindow(this);
            m_dFullscreenEffect2DWindows = new Dictionary<string, FullscreenEffect2DWindow>();
            m_OptionsWindow = new OptionsWindow(this);
            m_SelectLanguageWindow = new SelectLanguageWindow ( this );
            m_CapacityShopWindow = new CapacityShopWindow ( this );
            m_CapacityShopPurchaseConfirmationWindow = new CapacityShopPurchaseConfirmationWindow ( this );
            m_ConstructionCraneShopWindow = new ConstructionCraneShopWindow(this);
            m_CreditsWindow = new CreditsWindow(this);
            m_CombatReport = new CombatReportWindow(this);
            m_RateMyAppWindow = new RateMyAppWindow<MainUI>(this);
            m_LoadingOverLayWindow = new LoadingOverlayWindow(this);
            m_SystemWarningTextWindow = new SystemWarningTextWindow<MainUI>(this, "_Main");
            // An element path such as "<MainWindow.Name>.wndInventory", so the inventory window
            // resolves as a child of the main window.
            m_InventoryWindow = new InventoryWindow(string.Format("{0}.wndInventory", m_MainWindow.Name));
            m_BtnInventory = new InventoryAccessButton(string.Format("{0}.btnInventory", m_MainWindow.Name));
            m_ResourcesConfirmationWindow = new ResourcesConfirmationWindow(this);
            m_MissingCurrencyWindow = new MissingCurrencyWindow(this);
            m_MissingResourceConfirmationWindow = new MissingResourceConfirmationWindow(this);
            m_ItemConsumedWindow = new ItemConsumedWindow(this);
            m_PlaceItemWindow = new PlaceItemWindow(this);
            m_UnderAttackOverlayWindow = new UnderAttackOverlayWindow(this,"");
            m_BossUnlockWindow = new BossUnlockWindow(this);

            m_PointsConfirmationWindow = new PointsConfirmationWindow(this);
            m_SpeedupConfirmationWindow = new SpeedupConfirmationWindow(this);
            m_RecoverConfirmationWindow = new RecoverConfirmationWindow(this);

            // The cheat window exists only when cheats are enabled globally; PreloadElements
            // checks the same flag so preloading and construction match.
            if (DataManager.GlobalCheatsEnabled)
            {
                m_CheatWindow = new CheatWindow(this);
            }

            m_EnergySavingModeWindow = new EnergySavingModeWindow(this);
        }

        /// <summary>
        /// Static counterpart of Init: reports each window type's elements to the tracker, so it
        /// can run before any MainUI instance exists. The flag check picks the same window set that
        /// Init would build.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            if (Version.UseOldVersion)
            {
                PreloadElementsOldVersion (_tracker);
                return;
            }
            MainWindow.PreloadElements(_tracker);
            ConfirmationContextWindow<MainUI>.PreloadElements(_tracker);
            MessageConfirmationWindow<MainUI>.PreloadElements(_tracker);
            FadingErrorTextWindow<MainUI>.PreloadElements(_tracker);
            AllianceInformationWindow.PreloadElements(_tracker);
            AllianceJoinCreateWindow.PreloadElements(_tracker);
            AllianceMemberRosterWindow.PreloadElements(_tracker);
            AllianceMemberRosterOptionsPopupWindow.PreloadElements(_tracker);
            TechLevelWindow.PreloadElements(_tracker);
            AchievementsWindow.PreloadElements(_tracker);
            AchievementGuideWindow.PreloadElements(_tracker);
            AchievementInfoWindow.PreloadElements(_tracker);
            PremiumCurrencyShopWindow.PreloadElements(_tracker);
            ShopItemInformationWindow.PreloadElements(_tracker);
            HPBoostToolTip.PreloadElements(_tracker);
            ProtectionTooltip.PreloadElements(_tracker);
            BasicToolTip.PreloadElements(_tracker);
            CinematicWindow.PreloadElements(_tracker);
            ShopPurchaseConfirmationWindow.PreloadElements(_tracker);
            StartNewGameWindow.PreloadElements(_tracker);
            TransferBaseWindow.PreloadElements(_tracker);
            FilterPopupWindow.PreloadElements(_tracker);
            AllianceRankingsWindow.PreloadElements(_tracker);
            PlayerRankingsWindow.PreloadElements(_tracker);
            ConnectDevicesSelectionWindow.PreloadElements(_tracker);
            ConnectDevicesWindow.PreloadElements(_tracker);
            ConnectDevicesSuccessWindow.PreloadElements(_tracker);
            FullscreenEffect2DWindow.PreloadElements(_tracker);
            OptionsWindow.PreloadElements(_tracker);
            SelectLanguageWindow.PreloadElements(_tracker);
            CapacityShopWindow.PreloadElements ( _tracker );
            CapacityShopPurchaseConfirmationWindow.PreloadElements ( _tracker );
            ConstructionCraneShopWindow.PreloadElements(_tracker);
            CreditsWindow.PreloadElements(_tracker);
            CombatReportWindow.PreloadElements(_tracker);
            RateMyAppWindow<MainUI>.PreloadElements(_tracker);
            SystemWarningTextWindow<MainUI>.PreloadElements(_tracker);
            ResourcesConfirmationWindow.PreloadElements(_tracker);
            MissingResourceConfirmationWindow.PreloadElements(_tracker);
            UnderAttackOverlayWindow.PreloadElements(_tracker);

            ItemConsumedWindow.PreloadElements(_tracker);
            PlaceItemWindow.PreloadElements(_tracker);
            PointsConfirmationWindow.PreloadElements(_tracker);
            SpeedupConfirmationWindow.PreloadElements(_tracker);
            StarterPackWindow.PreloadElements(_tracker);
            BossUnlockWindow.PreloadElements(_tracker);

            // Same condition that Init uses to decide whether to create the cheat window.
            if (DataManager.GlobalCheatsEnabled)
            {
                CheatWindow.PreloadElements(_tracker);
            }

            EnergySavingModeWindow.PreloadElements(_tracker);
            RecoverConfirmationWindow.PreloadElements(_tracker);
        }

        /// <summary>
        /// Runs each time this UI becomes active. It opens the main window, applies the debug
        /// guide-step setting and (re)subscribes to view changes, then serves a guide request that
        /// was deferred while the UI was inactive.
        /// </summary>
        protected override void ActivateInternal()
        {
            m_MainWindow.Open();

            // The config value counts as on only when it is exactly the string "true"; a missing
            // entry falls back to "false", and other spellings also count as off.
            ToggleDebugShowGuideStep(ConfigManager.GetValue<string>("Debug", "ShowGuideStep", "false").CompareTo("true") == 0);

            // Removing the handler before adding it keeps a single subscription however often the
            // UI is activated; CloseAllWindows removes it again.
            Application.Instance.BeforeViewChanged -= OnApplicationBeforeViewChanged;
            Application.Instance.BeforeViewChanged += OnApplicationBeforeViewChanged;

            // When a window request the open of the AchievementGuideWindow on deactivation
            // of the UI, the open has to be deffered until the UI is activated again.
            if (m_GuideWindowOpenInfo != null && m_GuideWindowOpenInfo.AwaitingOpen && AchievementGuideWindowCanOpen())
            {
                m_AchievementGuideWindow.Open(m_GuideWindowOpenInfo.Step, m_GuideWindowOpenInfo.CollectReward);
                // The pending flag is cleared only after the guide has opened, so if
                // AchievementGuideWindowCanOpen fails now, the request stays stored for
                // OnUIUpdateTick.
                m_GuideWindowOpenInfo.AwaitingOpen = false;
            }
            // With no request waiting, the info is replaced by an empty non-pending object. A
            // request that is still pending is kept as it is so that the tick can retry it.
            if (m_GuideWindowOpenInfo == null || !m_GuideWindowOpenInfo.AwaitingOpen)
            {
                m_GuideWindowOpenInfo = new GuideWindowOpenInfo2
                {
                    AwaitingOpen = false
                };
            }
        }

        /// <summary>
        /// Calls the base tick first, then retries a deferred guide request on every tick until the
        /// open conditions hold.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // Same check and open as in ActivateInternal. A request made while the UI was inactive
            // or blocked is served on the first tick on which all conditions hold.
            if (this.m_GuideWindowOpenInfo != null && this.m_GuideWindowOpenInfo.AwaitingOpen && AchievementGuideWindowCanOpen())
            {
                this.m_AchievementGuideWindow.Open(this.m_GuideWindowOpenInfo.Step, this.m_GuideWindowOpenInfo.CollectReward);
                this.m_GuideWindowOpenInfo.AwaitingOpen = false;
            }
        }

        /// <summary>
        /// Opens the context confirmation above the given world object. The offset is half the
        /// current view's grid resolution on Y, so a grid Y of 4 gives an offset of (0, 2, 0). All
        /// callbacks are forwarded unchanged to the window.
        /// </summary>
        public void OpenConfirmationContextWindow(IPositionWorld _visObject, Func<bool, bool> _callback, Func<bool> _checkOk = null, Func<bool> _checkCancel = null, Action _warningOk = null)
        {
            m_ContextConfirmationWindow.Open(_visObject,
                                             new Vector3(0.0f, Application.Instance.CurrentView.GridResolution.Y / 2.0f, 0.0f),
                                             _callback,
                                             _checkOk,
                                             _checkCancel,  _warningOk);
        }

        public void CloseConfirmationContextWindow()
        {
            m_ContextConfirmationWindow.Close();
        }

        /// <summary>
        /// On the UseOldVersion branch this UI has no message confirmation window of its own, so
        /// the request is passed to the intro view's UI.
        /// </summary>
        public void OpenMessageConfirmationWindow(string _title, string _message, Action<bool> callback)
        {
            if (Version.UseOldVersion)
            {
                OpenMessageConfirmationWindowOldVersion (_title, _message, callback);
                return;
            }
            m_MessageConfirmationWindow.Open(_title, _message, callback);
        }

        /// <summary>
        /// Will open the AttackConfirmationWindow when there is an ongoing attack. If not this function will call the passed AttackFunction.
        /// </summary>
        /// <param name="_allianceOfViewingPlayer">The viewing player, needs to be provided by calling function.</param>
        /// <param name="_targetPlayerState">The player to attack (can't be the same player as allianceOfViewingPlayer).</param>
        /// <param name="_targetNPCBaseState">The npc to attack.</param>
        /// <param name="_attackFunction">The attack function to execute after confirming the AttackConfirmationWindow.</param>
        public void AttackOrOpenAttackConfirmationWindow(IAlliance _allianceOfViewingPlayer, IPlayer _targetPlayerState, INPCBase _targetNPCBaseState, Action _attackFunction)
        {
            // Every attack path first goes through the command-point check. If the player declines
            // that warning, the callback receives false and no attack or attack window follows.
            ConfirmNotMaxedCommandPoints((_bConfirm) =>
            {
                if (_bConfirm)
                {
                    // A target player takes priority. If both targets are null, nothing happens
                    // after the confirmation.
                    if (_targetPlayerState != null)
                    {
                        // Is Fort?
                        if (_targetNPCBaseState != null && _targetNPCBaseState.OwnerPlayerId == _targetPlayerState.PlayerId)
                        {
                            // An NPC base whose owner is the target player is treated as a fort:
                            // the owner alliance of the NPC base is passed, with no name and loot
                            // item id 0.
                            m_AttackConfirmationWindow.AttackOrOpenWindow(_allianceOfViewingPlayer, _targetNPCBaseState.OwnerAllianceId, EEntityType.Fort, "",0, _attackFunction);
                        }
                        else
                        {
                            // A regular player base: the player's alliance id and name are passed,
                            // with loot item id 0.
                            m_AttackConfirmationWindow.AttackOrOpenWindow(_allianceOfViewingPlayer, _targetPlayerState.AllianceId, EEntityType.Base, _targetPlayerState.Name,0, _attackFunction);
                        }
                    }
                    else if (_targetNPCBaseState != null)
                    {
                        // An NPC camp without a target player: the owner alliance of the camp and
                        // its loot item id are passed, with an empty name.
                        m_AttackConfirmationWindow.AttackOrOpenWindow(_allianceOfViewingPlayer, _targetNPCBaseState.OwnerAllianceId, EEntityType.NPCCamp, "", _targetNPCBaseState.IdMDItemLoot, _attackFunction);
                    }
                }
            });
            
        }

        /// <summary>
        /// Takes the target fields directly instead of deriving them from player or NPC state, and
        /// applies the same command-point gate first.
        /// </summary>
        public void AttackOrOpenAttackConfirmationWindow(IAlliance _allianceOfViewingPlayer, long _iTargetAllianceId, EEntityType _type, string _targetPlayerName, int _iLootItemMDId, Action _attackFunction)
        {
            ConfirmNotMaxedCommandPoints((_bConfirm) =>
            {
                if (_bConfirm)
                {
                    m_AttackConfirmationWindow.AttackOrOpenWindow(_allianceOfViewingPlayer, _iTargetAllianceId, _type, _targetPlayerName, _iLootItemMDId, _attackFunction);
                }
            });
        }

        /// <summary>
        /// Calls the callback with true straight away when the own player's command points are at
        /// or above the maximum storage. Otherwise it first shows a warning in the attack
        /// confirmation window and passes the player's choice on. If there is no own player, the
        /// callback is not called at all.
        /// </summary>
        public void ConfirmNotMaxedCommandPoints(Action<bool> _callback)
        {
            IPlayer playerState = DataManager.OwnPlayer;
            if (playerState != null)
            {
                // GetResourceInfo returns a nullable; .Value throws if the player has no entry for
                // command points.
                var resInfo = playerState.GetResourceInfo(EResourceType.CommandPoints).Value;
                // The stored resource info is evaluated at the current server step, so the value
                // includes regeneration up to now.
                var currentCommandPoints = resInfo.GetValue(DataManager.GetCurrentServerStep());

                // Example: with a maximum of 10, a value of 7 opens the warning, while 10 skips it
                // and confirms at once.
                if (currentCommandPoints < playerState.CommandPointResourceMaxStorage)
                {
                    string title = Localization.Translate("AttackConfirmationCommandPointsNotFullTitle");
                    string message = Localization.Translate("AttackConfirmationCommandPointsNotFullMessage");

                    // The window's result is passed through to the caller, so confirming continues
                    // the attack and cancelling stops it.
                    m_AttackConfirmationWindow.Open(title, message, null, _bConfirmed => _callback(_bConfirmed));
                    return;
                }

                _callback(true);
            }
        }

        public void OpenAllianceInformationWindow(long _allianceId, Action<bool> _backBtnCallback = null)
        {
            m_AllianceInformationWindow.Open(_allianceId, _backBtnCallback);
        }

        public void OpenCreditsWindow()
        {
            m_CreditsWindow.Open();
        }

        public void OpenBossUnlockWindow(short _iLootedItemId, CombatController _CombatController, bool _bDebug = false)
        {
            m_BossUnlockWindow.Open(_iLootedItemId, _CombatController, _bDebug);
        }

        public void OpenRateMyAppWindow(string _sTitle, string _sMessage, Action<bool> _callback)
        {
			// Skips the request while the window is already open, so repeated triggers cannot
			// reopen it over itself or replace the callback it is showing.
			if ( !m_RateMyAppWindow.IsOpen )
			{
				m_RateMyAppWindow.Open(_sTitle, _sMessage, _callback);
			}
        }

        public void OpenShopItemInformationWindow(string _sShopProductId)
        {
            m_ShopItemInformationWindow.Open(_sShopProductId);
        }

        public void OpenStarterPackWindow()
        {
            m_StarterPackWindow.Open ();
        }

        /// <summary>
        /// Shows MissionInfoWindow with predefined texnts and such.
        ///  Delegated from inside AchievementsWindow.
        /// </summary>
        public void OpenMissionInfoWindow(EAchievement _eAchievement, EAchievementState _eState)
        {
            m_MissionInfoWindow.Open(_eAchievement, _eState);
        }

        /// <summary>
        /// Overload used for special cases.
        /// </summary>
        public void OpenMissionInfoWindow(string _sTitle, string _sText, double _fExpirationSeconds, string _sTexture, EKind _eKind, DateTime? _expiredDate = null)
        {
            m_MissionInfoWindow.Open(_sTitle, _sText, _fExpirationSeconds, _sTexture, _eKind, _expiredDate);
        }

        public void OpenHPBoostToolTip(int _iBoost, int _iMinBoost, bool _bCenter)
        {
            m_HPBoostToolTip.Open(_iBoost, _iMinBoost, _bCenter);
        }

        public void CloseHPBoostToolTip()
        {
            // The null check lets this run before Init without failing; the same pattern appears
            // in CloseProtectionTooltip.
            if (m_HPBoostToolTip != null)
            {
                m_HPBoostToolTip.Close();
            }
        }

        public void OpenProtectionTooltip(bool _bProtected, long _iProtectionEndStep, bool _bCenter)
        {
            m_ProtectionTooltip.Open(_bProtected, _iProtectionEndStep, _bCenter);
        }

        public void CloseProtectionTooltip()
        {
            if (m_ProtectionTooltip != null)
            {
                m_ProtectionTooltip.Close();
            }
        }

        public void OpenBasicToolTip(EBasicToolTipType _eBasicToolTipType, float _fX, float _fY, string _sTitle, object _content, EBasicToolTipPosition _ePosition = EBasicToolTipPosition.Center)
        {
            m_BasicToolTip.Open(_eBasicToolTipType, _fX, _fY, _sTitle, _content, _ePosition);
        }

        /// <summary>
        /// Looks up the item by id in the static data and shows its translated name and description
        /// in a description tooltip placed above the point. An unknown id shows nothing.
        /// </summary>
        public void ShowConsumableItemTooltip(int _iItemId, float _fX, float _fY)
        {
            var item = MDMain.Instance.Items.GetById(_iItemId);
            if (item != null)
            {
                OpenBasicToolTip(EBasicToolTipType.Description, _fX, _fY, item.GetTranslatedDisplayName(), item.GetTranslatedDescription(), EBasicToolTipPosition.Top);
            }
        }

        public void CloseBasicToolTip()
        {
            // Closes only a tooltip that exists and is open, so calling this repeatedly is
            // harmless.
            if (m_BasicToolTip != null && m_BasicToolTip.IsOpen)
            {
                m_BasicToolTip.Close(false);
            }
        }

        /// <summary>
        /// Refreshes the AllianceInformationWindow if it's still opened
        /// (if the alliance will be left through the AllianceInformationWindow or somewhere else for example in the PlayerInformationWindow)
        /// </summary>
        public void RefreshAllianceInformationWindow()
        {
            if (m_AllianceInformationWindow.IsOpen)
            {
                m_AllianceInformationWindow.RefreshAllianceData();
            }
        }

        public void CloseResourceTooltips()
        {
            // The tooltips are closed through the static ResourceTooltipManager; the main-window
            // check only keeps this from running before Init.
            if (m_MainWindow != null)
            {
                ResourceTooltipManager.CloseResourceToolTips();
            }
        }

        public void OpenTechLevelWindow()
        {
            m_TechLevelWindow.Open();
        }

        public bool IsShopPurchaseConfirmationWindowOpen()
        {
            return m_ShopPurchaseConfirmationWindow.IsOpen;
        }

        public void OpenPremiumCurrencyShopWindow()
        {
            // The base view's building information window is closed first, so it is not left open
            // under the shop.
            Application.Instance.BaseView.UI.CloseBuildingInformationWindow();
            m_PremiumCurrencyShopWindow.Open();
        }

        public void OpenCapacityShopWindow()
        {
            m_CapacityShopWindow.Open();
        }

        public void CloseCapacityShopWindow()
        {
            m_CapacityShopWindow.Close ();
        }

        public void OpenConstructionCraneShopWindow()
        {
            m_ConstructionCraneShopWindow.Open();
        }

        public void OpenCapacityShopPurchaseConfirmationWindow ( int _iStorageItemId, Action<bool> _callback )
        {
            m_CapacityShopPurchaseConfirmationWindow.Open ( _iStorageItemId , _callback );
        }

        /// <summary>
        /// Opens the guide at once when the guide window exists and AchievementGuideWindowCanOpen
        /// allows it. Otherwise the step and reward flag are stored as a pending request, which
        /// ActivateInternal or OnUIUpdateTick serves later.
        /// </summary>
        public void OpenAchievementGuideWindow ( AchievementStep _step, bool _bCollectReward = false )
        {
            if ( m_AchievementGuideWindow != null && AchievementGuideWindowCanOpen() )
            {
                m_AchievementGuideWindow.Open ( _step, _bCollectReward );
            }
            else
            {
                // A fresh object replaces any earlier pending request, so only the latest one is
                // served.
                m_GuideWindowOpenInfo = new GuideWindowOpenInfo2
                {
                    AwaitingOpen = true,
                    CollectReward = _bCollectReward,
                    Step = _step
                };
            }
        }

        public void CloseAchievementGuideWindow()
        {
            if ( m_AchievementGuideWindow != null && m_AchievementGuideWindow.IsOpen )
            {
                m_AchievementGuideWindow.Close ();
            }
        }

        public bool IsAchievementGuideWindowOpen ()
        {
            return ( m_AchievementGuideWindow != null ) && m_AchievementGuideWindow.IsOpen;
        }

        /// <summary>
        /// Unlike IsAchievementGuideWindowOpen, this returns false while the open guide is hidden.
        /// </summary>
        public bool IsAchievementGuideWindowVisible()
        {
            return m_AchievementGuideWindow != null && m_AchievementGuideWindow.IsOpen && !m_AchievementGuideWindow.IsHidden;
        }

        public void OpenRecoverConfirmationWindow(IPlayerMission _mission, int _iPremiumCost, Action<bool> _callback)
        {
            m_RecoverConfirmationWindow.Open(_mission, _iPremiumCost, _callback);
        }

        public void OpenRecoverConfirmationWindow(EResourceType _eType, int _iPremiumCost, bool _bIsPackage, int _fAmount, Action<bool> _callback)
        {
            m_RecoverConfirmationWindow.Open(_eType, _iPremiumCost, _bIsPackage, _fAmount, _callback);
        }

        public void ToggleDebugShowGuideStep(bool _bShow)
        {
        }

        public void ClosePremiumCurrencyShopWindow()
        {
            m_PremiumCurrencyShopWindow.Close();
        }

        public bool PremiumCurrencyShopWindowIsOpen()
        {
            return m_PremiumCurrencyShopWindow.IsOpen;
        }

        public void OpenCheatWindow()
        {
            // The cheat window exists only when cheats were enabled at init; otherwise the call
            // does nothing.
            if (m_CheatWindow != null)
            {
                m_CheatWindow.Open();
            }
        }

        public void SetCheatWindowReportDump(string _sReportDump)
        {
            if (m_CheatWindow != null)
            {
                m_CheatWindow.SetReportDump(_sReportDump);
            }
        }

        /// <summary>
        /// This and the following update methods forward only while the main window is open;
        /// updates that arrive while it is closed are dropped, not queued.
        /// </summary>
        public void UpdateMainWindow()
        {
            if (m_MainWindow.IsOpen)
            {
                m_MainWindow.UpdateWindow();
            }
        }

        public void UpdateTechLevel()
        {
            if (m_MainWindow.IsOpen)
            {
                m_MainWindow.PowerLevelContainer.Update();
            }
        }

        public void UpdateDefender(CombatController _combatController)
        {
            if (m_MainWindow.IsOpen)
            {
                m_MainWindow.UpdateDefenderInfo(_combatController);
            }
        }

        /// <summary>
        /// Lights the inventory button's use-count icons: three for common item points and one for
        /// epic points. The values come from the running combat simulation when there is one, and
        /// from the static combat defaults otherwise.
        /// </summary>
        public void UpdateAvailableItemPoints(CombatController _combatController, bool _bAnimate = false)
        {
            if (Version.UseOldVersion)
            {
                UpdateAvailableItemPointsOldVersion(_combatController, _bAnimate);
                return;
            }

            // While the button's start animation plays, updates are skipped outside the region
            // view; the UseOldVersion variant skips them in every view.
            if (m_BtnInventory.IsPlayingStartAnimation && Application.Instance.CurrentViewType != EViewType.Region)
            {
                return;
            }

            // The static defaults are cast to byte to match the simulation's type; a value above
            // 255 would wrap.
            byte iAvailableItemPointsCommon = (byte)MDMain.Instance.Combat.ItemPointsCommon;
            byte iAvailableItemPointsEpic   = (byte)MDMain.Instance.Combat.ItemPointsEpic;
            // Only a combat controller that has a simulation overrides the defaults; a null
            // controller or simulation keeps them.
            if (_combatController != null && _combatController.Simulation != null)
            {
                iAvailableItemPointsCommon = _combatController.Simulation.ItemPointsCommon;
                iAvailableItemPointsEpic   = _combatController.Simulation.ItemPointsEpic;
            }

            // Each common icon stands for one point. Example: 2 common and 0 epic points gives
            // Common0 and Common1 active, Common2 inactive, and the rare icon inactive.
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Common0, iAvailableItemPointsCommon > 0 ? ItemUseCountIcon.EUseCountIconState.Active : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Common1, iAvailableItemPointsCommon > 1 ? ItemUseCountIcon.EUseCountIconState.Active : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Common2, iAvailableItemPointsCommon > 2 ? ItemUseCountIcon.EUseCountIconState.Active : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
            // The rare icon uses the ActiveEpic state instead of Active and lights up when at
            // least one epic point remains.
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Rare,    iAvailableItemPointsEpic    > 0 ? ItemUseCountIcon.EUseCountIconState.ActiveEpic : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
        }

        public void UpdateDefender(double _fHPBoost, double _fMinBoost, bool _bProtected, long _iProtectionEndStep, short _iTechLevelDefender)
        {
            if (m_MainWindow.IsOpen)
            {
                m_MainWindow.UpdateDefenderInfo(_fHPBoost, _fMinBoost, _bProtected, _iProtectionEndStep, _iTechLevelDefender);
            }
        }

        public void UpdateDefender(string _sPlayerNameDefender, string _sAllianceNameDefender, short _iTechLevelDefender, double _fHPBoost, double _fMinBoost, bool _bProtected, long _iProtectionEndStep)
        {
            if (m_MainWindow.IsOpen)
            {
                m_MainWindow.UpdateDefenderInfo(_sPlayerNameDefender, _sAllianceNameDefender, _iTechLevelDefender, _fHPBoost, _fMinBoost, _bProtected, _iProtectionEndStep);
            }
        }

        public void ShowFadingErrorText(string _sText, string _sColor = "CodeRed")
        {
            // The error sound plays only for the default colour "CodeRed"; texts in any other
            // colour are shown silently.
            if (_sColor == "CodeRed")
            {
                Application.Instance.PlaySoundOnce(AudioEvents.ui_error, null, null, null);
            }
            m_FadingErrorTextWindow.Show(_sText, _sColor);
        }

        public void ShowItemConsumed(int _iItemId)
        {
            m_ItemConsumedWindow.Show(_iItemId);
        }

        public void ShowPlaceItemWindow(int _iItemId)
        {
            m_PlaceItemWindow.Show(_iItemId);
        }

        public void ClosePlaceItemWindow()
        {
            m_PlaceItemWindow.Close();
        }

        public void ShowSystemWarningText(string _sHeader, string _sSubheader, ushort _iSeconds)
        {
            // Unlike the fading error text, the system warning always plays the error sound.
            Application.Instance.PlaySoundOnce(AudioEvents.ui_error, null, null, null);
            m_SystemWarningTextWindow.Show(_sHeader, _sSubheader, _iSeconds);
        }

        public void PlayResourceCollectEffect(EResourceType _type)
        {
            m_MainWindow.PlayResourceCollectEffect(_type);
        }

        /// <summary>
        /// Starts a one-off 2D collect effect in its own fullscreen window, keyed by the unique id.
        /// If an effect with the same id is still running, the call is ignored and _onFinish is
        /// never invoked for it.
        /// </summary>
        public void PlayResourceCollectEffect2D(EResourceType _type, string _sUniqueId, string _sEffectSourcePath, int _iCount, Action _onFinish = null)
        {
            FullscreenEffect2DWindow window;
            if (!m_dFullscreenEffect2DWindows.TryGetValue(_sUniqueId, out window))
            {
                window = new FullscreenEffect2DWindow(this, _sUniqueId);
                // The window is added to the dictionary before the effect starts, so a repeated
                // call with this id is ignored until cleanup removes it.
                m_dFullscreenEffect2DWindows[_sUniqueId] = window;
                window.Open();
                window.PlayResourceCollectEffect2D(_type, _sEffectSourcePath, _iCount, () =>
                {
                    // Cleanup runs as a queued application action rather than inside the effect's
                    // finish callback, so the window is disposed after that callback has returned.
                    // Only then is the id freed and _onFinish called.
                    Application.Instance.EnqueueAction(() =>
                    {
                        window.Dispose();
                        m_dFullscreenEffect2DWindows.Remove(_sUniqueId);
                        if (_onFinish != null)
                        {
                            _onFinish();
                        }
                    });
                });
            }
        }

        public void PlayTechLevelUpEffect()
        {
            m_MainWindow.PlayTechLevelUpEffect();
        }

        public void StopNewBuildingsAvailablAnimation()
        {
            m_MainWindow.StopNewBuildingsAvailablAnimation();
        }

        public void PlayNewBuildingsAvailablAnimation()
        {
            m_MainWindow.PlayNewBuildingsAvailablAnimation();
        }

        public void UpdateUnreadMessageCount(string _unreadCount)
        {
            Application.Instance.Messenger.UpdateMessengerSliderUnreadCount(_unreadCount);
        }

        public void SlideOutMessengerWindow()
        {
            Application.Instance.Messenger.SlideOutMessengerWindow();
        }

        public void SlideInMessengerWindow()
        {
            // Slides the messenger in and then opens it; SlideOutMessengerWindow only slides it
            // out and does not close it.
            Application.Instance.Messenger.SlideInMessengerWindow();
            Application.Instance.Messenger.Open();
        }

        public void ForceCloseMessengerWindow()
        {
            if (m_MainWindow != null)
            {
                m_MainWindow.ForceCloseMessengerWindow();
            }
        }

        public Vector2 GetResourceIconScreenPosition(EResourceType _type)
        {
            return m_MainWindow.GetResourceIconScreenPosition(_type);
        }

        public void SetReturnToOwnBaseAfterCombatReplay(bool _bReturnToOwnBase)
        {
            // Stored on the main window, which uses the flag when a combat replay ends.
            m_MainWindow.ReturnToOwnBaseAfterCombatReplay = _bReturnToOwnBase;
        }

        public void ShowShopPurchaseConfirmationWindow(string _sNativeShopId)
        {
            m_ShopPurchaseConfirmationWindow.Open(_sNativeShopId);
        }

        public Vector2 GetPlayerBarLevelScreenPosition()
        {
            return m_MainWindow.PlayerBarLevelScreenPosition;
        }

        /// <summary>
        /// Closes an open combat report first and keeps at most one rankings window open by closing
        /// the other type before opening the requested one. For any other ranking type only the
        /// combat report is closed.
        /// </summary>
        public void OpenRankingsWindow(ERankingType _eRankingType, long _iFocusId, Action _btnBackCallback = null)
        {
            if (CombatReportWindow.IsOpen)
            {
                CombatReportWindow.Close();
            }

            switch (_eRankingType)
            {
                case ERankingType.Alliance:
                    CloseRankingsWindow(ERankingType.Player);
                    m_AllianceRankingsWindow.Open(_iFocusId, _btnBackCallback);
                    break;
                case ERankingType.Player:
                    CloseRankingsWindow(ERankingType.Alliance);
                    m_PlayerRankingsWindow.Open(_iFocusId, _btnBackCallback);
                    break;
            }
        }

        public void CloseAnyOpenRankingsWindows()
        {
            CloseRankingsWindow(ERankingType.Alliance);
            CloseRankingsWindow(ERankingType.Player);
        }

        /// <summary>
        /// Closes only when the matching window is open; CloseAnyOpenRankingsWindows relies on this
        /// to close both types safely.
        /// </summary>
        public void CloseRankingsWindow(ERankingType _eRankingType)
        {
            switch (_eRankingType)
            {
                case ERankingType.Alliance:
                    if (m_AllianceRankingsWindow.IsOpen)
                    {
                        m_AllianceRankingsWindow.Close();
                    }
                    break;
                case ERankingType.Player:
                    if (m_PlayerRankingsWindow.IsOpen)
                    {
                        m_PlayerRankingsWindow.Close();
                    }
                    break;
            }
        }

        /// <summary>
        /// Any of the three connect contexts opens the connection window with that context and the
        /// back callback. ConnectionSuccess opens the success window, and None or any other value
        /// opens the device selection window.
        /// </summary>
        public void OpenConnectDevicesWindow(EDeviceContext _eConnectionType = EDeviceContext.None, Action _BackButtonCallBack = null)
        {
            switch (_eConnectionType)
            {
                case EDeviceContext.ConnectToApple:
                case EDeviceContext.ConnectToAndroid:
                case EDeviceContext.ConnectToOther:
                    m_ConnectDevicesWindow.Open(_eConnectionType, _BackButtonCallBack);
                    break;
                case EDeviceContext.ConnectionSuccess:
                    m_ConnectDevicesSuccessWindow.Open();
                    break;
                default:
                    m_ConnectDevicesSelectionWindow.Open();
                    break;
            }
        }

        /// <summary>
        /// Shows a maintenance warning that repeats while the scheduled time is still ahead, at
        /// intervals that shorten as it gets closer, compared in the units of now. Once the
        /// maintenance time has passed, nothing is shown.
        /// </summary>
        internal void UpdateServerMaintenanceWarning(float now, DateTime _maintenanceDate, DateTime _utcNow)
        {
            int iInterval = 0;
            // Both dates are compared as given; only the displayed date is converted to local
            // time.
            TimeSpan remaining = _maintenanceDate - _utcNow;
            if (remaining.TotalSeconds > 0)
            {
                string sHeader = Localization.Translate("ServerWillGoOfflineDueToMaintenance");
                string sSubheader = "";
                DateTime localMaintenanceDate = _maintenanceDate.ToLocalTime();

                // Example: 12 minutes ahead repeats every 300 with the date and time, 3 minutes
                // ahead every 60, and 30 seconds ahead every 10 with the translated "NOW" text.
                if (remaining.TotalMinutes > 5)
                {
                    iInterval = 300;
                    sSubheader = Localization.TranslateFormat("AtDate", new object[] { Time.FormatDateTime(localMaintenanceDate, "d"), Time.FormatDateTime(localMaintenanceDate, "T") });
                }
                else if (remaining.TotalMinutes > 1)
                {
                    iInterval = 60;
                    sSubheader = Localization.TranslateFormat("AtDate", new object[] { Time.FormatDateTime(localMaintenanceDate, "d"), Time.FormatDateTime(localMaintenanceDate, "T") });
                }
                else
                {
                    iInterval = 10;
                    sSubheader = Localization.Translate("NOW");
                }

                // The warning shows only once the chosen interval has passed since the last one
                // and the subheader is not blank, for example after an empty translation.
                if (now - LastMaintenanceCheckTick > iInterval && !string.IsNullOrWhiteSpace(sSubheader))
                {
                    // The warning stays for 3 seconds in the combat view and 6 seconds elsewhere.
                    ushort iSeconds = (ushort)(Application.Instance.CurrentViewType == EViewType.Combat ? 3 : 6);
                    ShowSystemWarningText(sHeader, sSubheader, iSeconds);
                    LastMaintenanceCheckTick = now;
                }
            }
        }

        public void ShowCombatReportWindow(Guid _combatReportGuid, SimCombatResult.ECombatReportType _eCombatReportType)
        {
            m_CombatReport.Open(_combatReportGuid, _eCombatReportType);
        }

        public void ShowCombatReportWindow(CombatReport _combatReport)
        {
            m_CombatReport.Open(_combatReport);
        }

        /// <summary>
        /// Wraps the single requirement in a collection and calls the collection overload.
        /// </summary>
        public void OpenMissingCurrencyWindow(string _title, string _message, MDResourceAmount _resourceRequirement, Action<bool> _callback = null)
        {
            var costs = new MDCollection<EResourceType, MDResourceAmount>();
            costs.Add(_resourceRequirement);
            OpenMissingCurrencyWindow(_title, _message, costs, _callback);
        }

        public void OpenMissingCurrencyWindow(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _costs, Action<bool> _callback = null)
        {
            m_MissingCurrencyWindow.Open(_title, _message, _costs, _callback);
        }

        /// <summary>
        /// Runs before every view change: it closes open tooltips and the premium shop, updates
        /// whether energy-save mode may start, and closes the inventory through the property
        /// setter.
        /// </summary>
        private void OnApplicationBeforeViewChanged()
        {
            Application.Instance.CloseAnyOpenToolTip();
            Application.Instance.ClosePremiumCurrencyShopWindow();
            Application.Instance.UpdateCanEnterEnergySaveMode();
            InventoryWindowIsOpen = false;
        }

        /// <summary>
        /// The guide may open only while no building level-up window is open in the base view, this
        /// UI is active, and the view is not combat unless the combat result window is already
        /// showing.
        /// </summary>
        private bool AchievementGuideWindowCanOpen()
        {
            return !Application.Instance.BaseView.UI.IsBuildingLevelUpWindowOpen() &&
                   (
                       Application.Instance.CurrentViewType != EViewType.Combat ||
                       Application.Instance.CombatView.IsCombatResultWindowOpen()
                   ) && IsActive;
        }

        public void OpenGlobalOptionsWindow()
        {
            m_OptionsWindow.Open();
        }

        public void OpenSelectLanguageWindow()
        {
            m_SelectLanguageWindow.Open ();
        }

        public void OpenAccountOptionsWindow(Action _backButtonCallback)
        {
           // Delegates to the intro view's UI and marks the options screen as the context from
           // which it was opened.
           Application.Instance.IntroView.UI.OpenAccountOptionsWindow(_backButtonCallback, OptionsWindow.EOpeningContext.Options);
        }

        public void OpenStartNewGameWindow(PlayerServer[] _activeServers, Action _backButtonCallback)
        {
            // This and the following Open methods do nothing while their window is already open,
            // so the arguments of the window that is showing are not replaced.
            if(!m_StartNewGameWindow.IsOpen)
            {
                m_StartNewGameWindow.Open(_activeServers, _backButtonCallback);
            }
        }

        public void OpenTransferBaseWindow(PlayerServer[] _activeServers, Action _backButtonCallback)
        {
            if(!m_TransferBaseWindow.IsOpen)
            {
                m_TransferBaseWindow.Open(_activeServers, _backButtonCallback);
            }
        }

        public void OpenFilterPopupWindow( string _sTitle, string[] _ItemNames, bool _bLocalize, Action<string> _onClickCallback)
        {
            if(!m_FilterPopupWindow.IsOpen)
            {
                m_FilterPopupWindow.Open(_sTitle, _ItemNames, _bLocalize, _onClickCallback);
            }
        }

        public void OpenAchievementsWindow()
        {
            if(!m_AchievementsWindow.IsOpen)
            {
                m_AchievementsWindow.Open();
            }
        }

        public void AchievementsWindowUpdateAchievement(IPlayerAchievement _avm)
        {
            // Forwards updates only to an open achievements window; closed windows are expected to
            // read fresh data when they open.
            if(m_AchievementsWindow.IsOpen)
            {
                m_AchievementsWindow.UpdateAchievement(_avm);
            }
        }

        public void OpenAllianceJoinCreateWindow(Action _backBtnCallback)
        {
            if(!m_AllianceJoinCreateWindow.IsOpen)
            {
                m_AllianceJoinCreateWindow.Open(_backBtnCallback);
            }
        }

        public void OpenAllianceMemberRosterWindow(IAlliance _alliance, Action _btnBackCallback)
        {
            if(!m_AllianceMemberRosterWindow.IsOpen)
            {
                m_AllianceMemberRosterWindow.Open(_alliance, _btnBackCallback);
            }
        }

        public void OpenAllianceMemberRosterOptionsPopupWindow(IAlliance _alliance, IAllianceMember _ownMember, IAllianceMember _allianceMember, Action _ParentCallback, Action<bool> _closeCallback = null)
        {
            if(!m_AllianceMemberRosterOptionsPopupWindow.IsOpen)
            {
                m_AllianceMemberRosterOptionsPopupWindow.Open(_alliance, _ownMember, _allianceMember, _ParentCallback, _closeCallback);
            }
        }

        /// <summary>
        /// Reading returns whether the inventory window is open, or false before it exists. Setting
        /// true opens it and setting false closes it.
        /// </summary>
        public bool InventoryWindowIsOpen
        {
            get
            {
                // On this branch the helper reads the window directly and has no null check.
                if (Version.UseOldVersion)
                {
                    return IsInventoryWindowOpenOldVersion();
                }
                var isOpen = false;
                if (m_InventoryWindow != null)
                {
                    isOpen = m_InventoryWindow.IsOpened;
                }

                return isOpen;
            }
            // The setter is not guarded by the current state, so setting true while open calls
            // Open again.
            set
            {
                if (value)
                {
                    CombatController combatController = null;
                    var appi = Application.Instance;
                    // The combat controller is passed only when attacking in the combat view; in
                    // every other view or combat mode the window opens with null.
                    if (appi.CurrentViewType == EViewType.Combat &&
                        appi.CombatView.CombatMode == ECombatMode.Attack)
                    {
                        combatController = appi.CombatView.CombatController;
                    }
                    m_InventoryWindow.Open(combatController);

                }
                else
                {
                    m_InventoryWindow.Close();
                }
            }
        }

        public InventoryWindow InventoryWindow
        {
            get { return m_InventoryWindow; }
        }

        public CombatReportWindow CombatReportWindow
        {
            get { return m_CombatReport; }
        }

        public CinematicWindow CinematicWindow
        {
            get { return m_CinematicWindow; }
        }

        public MainWindow MainWindow
        {
            get { return m_MainWindow; }
        }

        public EnergySavingModeWindow EnergySavingModeWindow
        {
            get { return m_EnergySavingModeWindow; }
        }

        public UnderAttackOverlayWindow UnderAttackOverlayWindow
        {
            get { return m_UnderAttackOverlayWindow; }
        }

        /// <summary>
        /// The skin the UI is shown in; Vegas unless another is selected.
        /// </summary>
        public EUiSkinType SelectedSkin { get; set; }

        public PointsConfirmationWindow PointsConfirmationWindow
        {
            get { return m_PointsConfirmationWindow; }
        }

        public SpeedupConfirmationWindow SpeedupConfirmationWindow
        {
            get { return m_SpeedupConfirmationWindow; }
        }

       
        public InventoryAccessButton InventoryAccessButton
        {
            get { return m_BtnInventory; }
        }

        public AchievementsWindow AchievementsWindow
        {
            get { return m_AchievementsWindow; }
        }

        /// <summary>
        /// Builds the window set for the UseOldVersion flag. Compared with Init it has no message
        /// confirmation or recover confirmation window, and it puts the achievement info window
        /// into m_AchievementInfoWindow instead of m_MissionInfoWindow.
        /// </summary>
        public void InitOldVersion ()
        {
            m_MainWindow = new MainWindow(this);
            m_ContextConfirmationWindow = new ConfirmationContextWindow<MainUI>(this);
            m_AttackConfirmationWindow = new AttackConfirmationWindow<MainUI>(this, "_Main");
            m_FadingErrorTextWindow = new FadingErrorTextWindow<MainUI>(this, "_Main");
            m_AllianceInformationWindow = new AllianceInformationWindow(this);
            m_AllianceJoinCreateWindow = new AllianceJoinCreateWindow(this);
            m_AllianceMemberRosterWindow = new AllianceMemberRosterWindow(this);
            m_AllianceMemberRosterOptionsPopupWindow = new AllianceMemberRosterOptionsPopupWindow(this);
            m_TechLevelWindow = new TechLevelWindow(this);
            m_AchievementsWindow = new AchievementsWindow(this);
            m_AchievementGuideWindow = new AchievementGuideWindow(this);
            m_AchievementInfoWindow = new AchievementInfoWindow(this);
            m_StartNewGameWindow = new StartNewGameWindow(this);
            m_TransferBaseWindow = new TransferBaseWindow(this);
            m_FilterPopupWindow = new FilterPopupWindow(this);
            m_PremiumCurrencyShopWindow = new PremiumCurrencyShopWindow(this);
            m_ShopItemInformationWindow = new ShopItemInformationWindow(this);
            m_StarterPackWindow = new StarterPackWindow(this);
            m_HPBoostToolTip = new HPBoostToolTip(this);
            m_ProtectionTooltip = new ProtectionTooltip(this);
            m_BasicToolTip = new BasicToolTip(this);
            m_CinematicWindow = new CinematicWindow(this);
            m_ShopPurchaseConfirmationWindow = new ShopPurchaseConfirmationWindow(this);
            m_AllianceRankingsWindow = new AllianceRankingsWindow(this);
            m_PlayerRankingsWindow = new PlayerRankingsWindow(this);
            m_ConnectDevicesSelectionWindow = new ConnectDevicesSelectionWindow(this);
            m_ConnectDevicesWindow = new ConnectDevicesWindow(this);
            m_ConnectDevicesSuccessWindow = new ConnectDevicesSuccessWindow(this);
            m_dFullscreenEffect2DWindows = new Dictionary<string, FullscreenEffect2DWindow>();
            m_OptionsWindow = new OptionsWindow(this);
            m_SelectLanguageWindow = new SelectLanguageWindow ( this );
            m_CapacityShopWindow = new CapacityShopWindow ( this );
            m_CapacityShopPurchaseConfirmationWindow = new CapacityShopPurchaseConfirmationWindow ( this );
            m_ConstructionCraneShopWindow = new ConstructionCraneShopWindow(this);
            m_CreditsWindow = new CreditsWindow(this);
            m_CombatReport = new CombatReportWindow(this);
            m_RateMyAppWindow = new RateMyAppWindow<MainUI>(this);
            m_LoadingOverLayWindow = new LoadingOverlayWindow(this);
            m_SystemWarningTextWindow = new SystemWarningTextWindow<MainUI>(this, "_Main");
            m_InventoryWindow = new InventoryWindow(string.Format("{0}.wndInventory", m_MainWindow.Name));
            m_BtnInventory = new InventoryAccessButton(string.Format("{0}.btnInventory", m_MainWindow.Name));
            m_ResourcesConfirmationWindow = new ResourcesConfirmationWindow(this);
            m_MissingCurrencyWindow = new MissingCurrencyWindow(this);
            m_MissingResourceConfirmationWindow = new MissingResourceConfirmationWindow(this);
            m_ItemConsumedWindow = new ItemConsumedWindow(this);
            m_PlaceItemWindow = new PlaceItemWindow(this);
            m_UnderAttackOverlayWindow = new UnderAttackOverlayWindow(this,"");
            m_BossUnlockWindow = new BossUnlockWindow(this);

            m_PointsConfirmationWindow = new PointsConfirmationWindow(this);
            m_SpeedupConfirmationWindow = new SpeedupConfirmationWindow(this);
            if (DataManager.GlobalCheatsEnabled)
            {
                m_CheatWindow = new CheatWindow(this);
            }

            m_EnergySavingModeWindow = new EnergySavingModeWindow(this);
        }

        /// <summary>
        /// Preloads the window types for InitOldVersion's set, leaving out the recover confirmation
        /// window and the message confirmation window type.
        /// </summary>
        public static void PreloadElementsOldVersion (PreloadTracker _tracker)
        {
            MainWindow.PreloadElements(_tracker);
            ConfirmationContextWindow<MainUI>.PreloadElements(_tracker);
            FadingErrorTextWindow<MainUI>.PreloadElements(_tracker);
            AllianceInformationWindow.PreloadElements(_tracker);
            AllianceJoinCreateWindow.PreloadElements(_tracker);
            AllianceMemberRosterWindow.PreloadElements(_tracker);
            AllianceMemberRosterOptionsPopupWindow.PreloadElements(_tracker);
            TechLevelWindow.PreloadElements(_tracker);
            AchievementsWindow.PreloadElements(_tracker);
            AchievementGuideWindow.PreloadElements(_tracker);
            AchievementInfoWindow.PreloadElements(_tracker);
            PremiumCurrencyShopWindow.PreloadElements(_tracker);
            ShopItemInformationWindow.PreloadElements(_tracker);
            HPBoostToolTip.PreloadElements(_tracker);
            ProtectionTooltip.PreloadElements(_tracker);
            BasicToolTip.PreloadElements(_tracker);
            CinematicWindow.PreloadElements(_tracker);
            ShopPurchaseConfirmationWindow.PreloadElements(_tracker);
            StartNewGameWindow.PreloadElements(_tracker);
            TransferBaseWindow.PreloadElements(_tracker);
            FilterPopupWindow.PreloadElements(_tracker);
            AllianceRankingsWindow.PreloadElements(_tracker);
            PlayerRankingsWindow.PreloadElements(_tracker);
            ConnectDevicesSelectionWindow.PreloadElements(_tracker);
            ConnectDevicesWindow.PreloadElements(_tracker);
            ConnectDevicesSuccessWindow.PreloadElements(_tracker);
            FullscreenEffect2DWindow.PreloadElements(_tracker);
            OptionsWindow.PreloadElements(_tracker);
            SelectLanguageWindow.PreloadElements(_tracker);
            CapacityShopWindow.PreloadElements ( _tracker );
            CapacityShopPurchaseConfirmationWindow.PreloadElements ( _tracker );
            ConstructionCraneShopWindow.PreloadElements(_tracker);
            CreditsWindow.PreloadElements(_tracker);
            CombatReportWindow.PreloadElements(_tracker);
            RateMyAppWindow<MainUI>.PreloadElements(_tracker);
            SystemWarningTextWindow<MainUI>.PreloadElements(_tracker);
            ResourcesConfirmationWindow.PreloadElements(_tracker);
            MissingResourceConfirmationWindow.PreloadElements(_tracker);
            UnderAttackOverlayWindow.PreloadElements(_tracker);

            ItemConsumedWindow.PreloadElements(_tracker);
            PlaceItemWindow.PreloadElements(_tracker);
            PointsConfirmationWindow.PreloadElements(_tracker);
            SpeedupConfirmationWindow.PreloadElements(_tracker);
            StarterPackWindow.PreloadElements(_tracker);
            BossUnlockWindow.PreloadElements(_tracker);

            if (DataManager.GlobalCheatsEnabled)
            {
                CheatWindow.PreloadElements(_tracker);
            }

            EnergySavingModeWindow.PreloadElements(_tracker);
        }

        /// <summary>
        /// Closes the windows this UI owns, disposes the running effect windows and unsubscribes
        /// from view changes. Overridable, so a subclass can add its own windows.
        /// </summary>
        protected virtual void CloseAllWindows()
        {
            m_AllianceInformationWindow.Close();
            m_AllianceJoinCreateWindow.Close(true,false);
            m_AllianceMemberRosterOptionsPopupWindow.Close();
            m_AllianceMemberRosterWindow.Close();
            m_ContextConfirmationWindow.Close();
            m_TechLevelWindow.Close();
            m_ShopItemInformationWindow.Close();
            m_StarterPackWindow.Close();

            m_AchievementInfoWindow.Close();
            m_AchievementsWindow.Close();
            m_MainWindow.Close();
            m_PremiumCurrencyShopWindow.Close();
            m_AllianceRankingsWindow.Close();
            m_PlayerRankingsWindow.Close();
            m_ConnectDevicesSelectionWindow.Close();
            m_ConnectDevicesWindow.Close();
            m_HPBoostToolTip.Close();
            m_ProtectionTooltip.Close();
            m_OptionsWindow.Close();
            m_SelectLanguageWindow.Close ();
            m_EnergySavingModeWindow.Close();
            m_CapacityShopWindow.Close ();
            m_CapacityShopPurchaseConfirmationWindow.Close ();
            m_ConstructionCraneShopWindow.Close();
            m_CombatReport.Close();
            m_StartNewGameWindow.Close();
            m_PointsConfirmationWindow.Close();
            m_LoadingOverLayWindow.Close();
            m_SpeedupConfirmationWindow.Close();
            m_ResourcesConfirmationWindow.Close();
            m_MissingCurrencyWindow.Close();
            m_MissingResourceConfirmationWindow.Close();
            m_InventoryWindow.Close();
            m_BossUnlockWindow.Close();
            m_PlaceItemWindow.Close(); 

            // Each running effect window is closed and disposed here. Their queued cleanup actions
            // are not cancelled.
            foreach (KeyValuePair<string, FullscreenEffect2DWindow> kvp in m_dFullscreenEffect2DWindows)
            {
                kvp.Value.Close();
                kvp.Value.Dispose();
            }

            // Cleared after the loop, because removing entries while enumerating the dictionary
            // would throw.
            m_dFullscreenEffect2DWindows.Clear();

            // Matches the subscription made in ActivateInternal, so a closed UI stops reacting to
            // view changes until it is activated again.
            Application.Instance.BeforeViewChanged -= OnApplicationBeforeViewChanged;

        }

        /// <summary>
        /// Variant without the warning callback: it passes null for it and uses the same half-grid
        /// vertical offset.
        /// </summary>
        public void OpenConfirmationContextWindow(IPositionWorld _visObject, Func<bool, bool> _callback, Func<bool> _checkOk = null, Func<bool> _checkCancel = null)
        {
            m_ContextConfirmationWindow.Open(_visObject,
                                             new Vector3(0.0f, Application.Instance.CurrentView.GridResolution.Y / 2.0f, 0.0f),
                                             _callback,
                                             _checkOk,
                                             _checkCancel,
                                             null);
        }

        /// <summary>
        /// Used by OpenMessageConfirmationWindow on the UseOldVersion branch, where this UI has no
        /// message confirmation window of its own.
        /// </summary>
        public void OpenMessageConfirmationWindowOldVersion (string _title, string _message, Action<bool> callback)
        {
            Application.Instance.IntroView.UI.OpenMessageConfirmationWindow(_title, _message, callback);
        }

        /// <summary>
        /// Uses m_AchievementInfoWindow, which only InitOldVersion assigns; OpenMissionInfoWindow
        /// is the path that uses the window Init creates.
        /// </summary>
        public void OpenAchievementInfoWindow(EAchievement _eAchievement, EAchievementState _eState)
        {
            m_AchievementInfoWindow.Open(_eAchievement, _eState);
        }
       
        /// <summary>
        /// Same icon logic as UpdateAvailableItemPoints, but it skips updates during the start
        /// animation in every view, not only outside the region view.
        /// </summary>
        public void UpdateAvailableItemPointsOldVersion(CombatController _combatController, bool _bAnimate = false)
        {
            if(m_BtnInventory.IsPlayingStartAnimation)
            {
                return;
            }

            byte iAvailableItemPointsCommon = (byte)MDMain.Instance.Combat.ItemPointsCommon;
            byte iAvailableItemPointsEpic   = (byte)MDMain.Instance.Combat.ItemPointsEpic;
            if(_combatController != null && _combatController.Simulation != null)
            {
                iAvailableItemPointsCommon = _combatController.Simulation.ItemPointsCommon;
                iAvailableItemPointsEpic   = _combatController.Simulation.ItemPointsEpic;
            }

            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Common0, iAvailableItemPointsCommon > 0 ? ItemUseCountIcon.EUseCountIconState.Active : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Common1, iAvailableItemPointsCommon > 1 ? ItemUseCountIcon.EUseCountIconState.Active : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Common2, iAvailableItemPointsCommon > 2 ? ItemUseCountIcon.EUseCountIconState.Active : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
            m_BtnInventory.SetUseCountIconState(InventoryAccessButton.EUseCountIcon.Rare,    iAvailableItemPointsEpic    > 0 ? ItemUseCountIcon.EUseCountIconState.ActiveEpic : ItemUseCountIcon.EUseCountIconState.Inactive, _bAnimate);
        }

        /// <summary>
        /// Without a callback, both of these overloads open the missing-currency window with no
        /// result handler.
        /// </summary>
        public void OpenMissingCurrencyWindow(string _title, string _message, MDResourceAmount _resourceRequirement)
        {
            var costs = new MDCollection<EResourceType, MDResourceAmount>();
            costs.Add(_resourceRequirement);
            OpenMissingCurrencyWindow(_title, _message, costs);
        }

        public void OpenMissingCurrencyWindow(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _costs)
        {
            m_MissingCurrencyWindow.Open(_title, _message, _costs);
        }

        /// <summary>
        /// Reads the window's state directly, so it must not be called before init.
        /// </summary>
        public bool IsInventoryWindowOpenOldVersion()
        {
            return m_InventoryWindow.IsOpened;
        }
    }
}
