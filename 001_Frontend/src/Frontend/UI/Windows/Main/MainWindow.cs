/*
 * Runs the main game HUD: resource bars, the player badge and defender info, the attack, support
 * and military-point buttons, the achievement, inventory and recon buttons, and the screen areas
 * the HUD covers. Data comes from DataManager's own-player, base and target state and from view
 * and achievement events, and leaves as NUI proxy changes sent through NuiManager.SendUpdate. Open
 * subscribes to player, base, view and achievement events and Close removes most of them;
 * OnViewChanged and OnModeChanged pick the visible view group, and the per-frame and per-tick
 * hooks refresh bars, incoming attacks and the scout attack button. UpdateAttackTarget fills the
 * target base and player fields that the attack cost, the attack-blocked reason and the support
 * button all read. When Version.UseOldVersion is set, the entry points hand off to the _Old
 * methods near the end, which follow the same flow with small differences.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Sound;
using Frontend.UI.Util;
using Frontend.UI.Windows.Inventory;
using Frontend.UI.Windows.Support;
using Frontend.View;
using Frontend.View.Region.VisEntities;
using GameState;
using GameStateServer;
using GameStateUser;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.CustomerSupport.Helpshift;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared.Combat;
using SimulationShared.Support;
using ETargetType = SimulationShared.Combat.CombatSetup.ETargetType;

#endregion

namespace Frontend.UI.Windows.Main
{
    /// <summary>
    /// Window built from the "GUI/Main/MainWindow.raw.nui" layout on the MainUI layer. It also acts
    /// as the base-tech-level data provider for the achievement guide and as a screen-restriction
    /// provider that reports HUD rectangles to the UI screen manager.
    /// </summary>
    public class MainWindow : Window<MainUI>, IAchievementDataProviderBaseTechLevel, IUIScreenRestrictionProvider
    {
        // UI data variables
        GameState.IBase m_Base;
        /// <summary>
        /// Player base being scouted or visited. UpdateAttackTarget clears it on each refresh and
        /// OnGetBasesState sets it. After that refresh, at most one of this and
        /// m_TargetNPCBaseState is non-null, because the switch there picks one branch by base
        /// type.
        /// </summary>
        GameState.IBase m_TargetBaseState;
        /// <summary>
        /// Owner of the current target, filled in later by the asynchronous OnGetPlayersState
        /// callback. It is passed to the attack confirmation and used when the badge name is
        /// clicked.
        /// </summary>
        GameState.IPlayer m_TargetPlayerState;
        /// <summary>
        /// NPC base being scouted or visited. Its OwnerPlayerId decides whether support can be sent
        /// to it and whether an owner lookup is started.
        /// </summary>
        GameState.INPCBase m_TargetNPCBaseState;
        /// <summary>
        /// Alliance of the own player, or null when the player has no alliance (AllianceId &lt;= 0)
        /// or the world is not loaded. Recomputed in Open and OnPlayerChanged and handed to the
        /// attack confirmation window.
        /// </summary>
        IAlliance m_AllianceOfViewingPlayer;
        /// <summary>
        /// Speedup-resource cost of attacking the current target, set by UpdateAttackCosts. It
        /// keeps its previous value when no target is set. AttackBase compares it with the player's
        /// stock and the scout view label shows it.
        /// </summary>
        double m_CurrentAttackCost;
        /// <summary>
        /// Set to true as soon as CheckIncomingAttacks issues its combat-information request, so
        /// later ticks do not send the request again for the same attack. Cleared only when the
        /// base reports IncomingAttackId 0.
        /// </summary>
        bool m_bIsAttackerNameSet;
        /// <summary>
        /// Maps an element path suffix (appended to Name) to the FTUE component that unlocks it.
        /// TryCheckUIUnlocks opens each window only while its component is unlocked.
        /// </summary>
        Dictionary<string, EUIUnlockableComponents> m_dUnlockableWindows;
        /// <summary>
        /// Same idea as m_dUnlockableWindows, but for switches. TryCheckUIUnlocks sets index 1 when
        /// the component is unlocked and 0 otherwise.
        /// </summary>
        Dictionary<string, EUIUnlockableComponents> m_dUnlockableSwitches;
        /// <summary>
        /// Localized reason why an attack is blocked. An empty string means attacking is allowed;
        /// the click and release handlers show it as fading error text when it is not empty.
        /// </summary>
        string m_sAttackBlockedReason;
        /// <summary>
        /// Attacker name resolved by CheckIncomingAttacks. UpdateScoutViewAttackButtonState uses it
        /// in the "UnderAttackByX" message only after m_bIsAttackerNameSet is true.
        /// </summary>
        string m_sCurrentAttackerName;
        /// <summary>
        /// The CommandPoints and SupportPoints entries hold PointsContainerBottom instances, and
        /// several members cast them back. Those casts throw if either entry is replaced by a plain
        /// ResourceContainer.
        /// </summary>
        Dictionary<EResourceType, ResourceContainer> m_dResourceToDisplayInfo; // key is resource type, ResourceInfo containing display variables
        /// <summary>
        /// Screen-space rectangle of the whole window, updated when the window itself reports a
        /// size change. OnInputDeviceUp uses its centre to place the crane tooltip relative to the
        /// window.
        /// </summary>
        BoundingRect m_Rect;
        /// <summary>
        /// Screen centre of the player level widget. It stays Vector2.Zero until the first
        /// wndPlayerBarLevel size event arrives.
        /// </summary>
        Vector2 m_PlayerBarLevelScreenPosition = Vector2.Zero;

        /// <summary>
        /// Rounded HP boost percentage of the shown defender. It is cached together with the three
        /// fields below so the btnHPBoost and btnProtection tooltips show the same values as the
        /// labels.
        /// </summary>
        int m_iTargetHPBoost;
        int m_iTargetHPBoostMin;
        bool m_bTargetProtected;
        /// <summary>
        /// Server step at which the defender's protection ends. A value above the current server
        /// step counts as protected even when m_bTargetProtected is false.
        /// </summary>
        long m_iTargetProtectionEndStep;
        /// <summary>
        /// Both military flags start true on purpose. HideMilitaryButton does nothing when the flag
        /// is already false, so the two hide calls in Open only send their hide updates and remove
        /// their restriction areas because of this starting value.
        /// </summary>
        bool m_bMilitaryOffenseButtonVisible = true;
        bool m_bMilitaryDefenseButtonVisible = true;
        /// <summary>
        /// DataRetrieved returns false while this is true.
        /// </summary>
        bool m_bOffenseArmyFinishRequested = false;
        /// <summary>
        /// The setter sends an update only when the value changes, so with this default only the
        /// first false assignment reaches the NUI.
        /// </summary>
        bool m_bFreeBuildingCranesVisible = true; // Default visibility:True
        /// <summary>
        /// Set by SetView. It is true when the badge shows the own player: in the region view and
        /// in own-base mode. Badge clicks and player/base change handlers check it before
        /// refreshing the own badge.
        /// </summary>
        bool m_bOwnPlayerBadge;
        /// <summary>
        /// Attacker base and player ids taken from the incoming combat setup, -1 when unknown. A
        /// click on lblAttackInfo opens the attacker's base only when both are positive.
        /// </summary>
        long m_iAttackerBaseId = -1;
        long m_iAttackerPlayerId = -1;
        /// <summary>
        /// Last selected region entity. Changing the selection also re-runs
        /// UpdateMilitaryInformation.
        /// </summary>
        VisEntity m_SelectedRegionEntity;
        /// <summary>
        /// Screen centre of each resource icon, recorded in OnSizeChanged.
        /// GetResourceIconScreenPosition returns Vector2.Zero for a type that has not been reported
        /// yet.
        /// </summary>
        Dictionary<EResourceType, Vector2> m_ResourceIconScreenPosition = new Dictionary<EResourceType, Vector2>();
        /// <summary>
        /// TryCheckUIUnlocks keeps re-sending unlock states until the player has completed the FTUE
        /// and this cached value has reached FTUEComplete.
        /// </summary>
        EFTUEProgress m_eCurrentPlayerProgress; // Used to check if ui needs an update for this active windows.
        /// <summary>
        /// Cached visibility of wndPlayerBar, so WndPlayerBarVisible sends an update only on
        /// change.
        /// </summary>
        bool m_bWndPlayerBarVisible = true;
        /// <summary>
        /// Nullable so the first assignment always goes through the setter, even when it is false.
        /// That first pass sets the window state and the screen area once.
        /// </summary>
        bool? m_bWndInventoryButtonVisible = null;
        /// <summary>
        /// Cached starter-pack button visibility. The setter sends an update only when this value
        /// changes.
        /// </summary>
        bool m_bWndStarterPackButtonVisible = true;
        /// <summary>
        /// Power/tech level widget. Open initialises it and the frame, tick, badge and defender
        /// updates drive it.
        /// </summary>
        LevelContainer m_PowerLevelContainer;
        AchievementButton m_AchievementButton;
        /// <summary>
        /// Names of restriction areas that are active now. A name is reported only when it is both
        /// in this list and in m_UIScreenRestrictionAreas, and the list order sets the order of the
        /// report.
        /// </summary>
        List<string> m_UIScreenRestrictionAreaNames = new List<string>();
        /// <summary>
        /// Last known screen rectangle for each area name. It is kept after a name is removed, so
        /// adding the name again can report it at once.
        /// </summary>
        Dictionary<string, BoundingRect> m_UIScreenRestrictionAreas = new Dictionary<string, BoundingRect>();
        /// <summary>
        /// UTC time when the accelerate-combat button was pressed. OnButtonReleased compares
        /// against it to tell a tap (under 400 ms) from a hold.
        /// </summary>
        DateTime m_AccelerateCombatCheckTime;
        /// <summary>
        /// Recon button state computed in CheckButtonVisibility. UpdateFreeScansCount also uses it
        /// to hide the free-scan badge while recon is disabled.
        /// </summary>
        bool m_bReconButtonEnabled;

        /// <summary>
        /// Raised when the set of reported areas changes: a name is added whose rectangle is
        /// already known, an active name is removed, or an active area gets a new rectangle.
        /// </summary>
        public event Changed UIScreenRestrictionAreasChanged;

        /// <summary>
        /// Builds the lookup tables, the display containers and the size and drag handlers. It
        /// subscribes to Application.ViewChanged once here, not in Open, so view changes reach this
        /// window for the object's lifetime. Open later adds the click and input handlers.
        /// </summary>
        public MainWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/Main/MainWindow.raw.nui", EWindowLayer.MainUI, "", true)
        {
            // dictionary for resource info
            m_dResourceToDisplayInfo = new Dictionary<EResourceType, ResourceContainer>
                                           {
                                               {EResourceType.GrindResource, new ResourceContainer(Name + ".FillingBarLabelResourceGrinding", EResourceType.GrindResource)},
                                               {EResourceType.ProgressResource, new ResourceContainer(Name + ".FillingBarLabelResourceProgression", EResourceType.ProgressResource)},
                                               {EResourceType.SpeedupResource, new ResourceContainer(Name + ".FillingBarLabelResourceSpeedUp", EResourceType.SpeedupResource)},
                                               {EResourceType.Premium, new ResourceContainer(Name + ".FillingBarLabelResourceCurrency", EResourceType.Premium)},
                                               {EResourceType.Coolant, new ResourceContainer(Name + ".FillingBarLabelResourceCoolant", EResourceType.Coolant)},
                                               { EResourceType.SupportPoints, new PointsContainerBottom(Name + ".SupportPoints", EResourceType.SupportPoints)},
                                               { EResourceType.CommandPoints, new PointsContainerBottom(Name + ".CommandPoints", EResourceType.CommandPoints)},
                                           };

            // Key suffixes are appended to Name in TryCheckUIUnlocks to form the full element path
            // of each window.
            m_dUnlockableWindows = new Dictionary<string, EUIUnlockableComponents>
                {
                    {".grpMainWindow.grpMainControls.grpLowerLeftButtons.wndLowerLeftButtons.grpVBox.grpButtonNavigation@wndSwitchViewButton", EUIUnlockableComponents.BaseScoutNextFTUECampButton}
                };
            // Each switch here is shown at index 1 once its FTUE component is unlocked. The
            // accelerate-combat switch is tied to the PlayerNamePlate component.
            m_dUnlockableSwitches = new Dictionary<string, EUIUnlockableComponents>
                                        {
                                            {".grpMainWindow.grpMainControls.grpLowerRightButtons.wndButtonBottomRight.swtView.grpBase@swtOptions", EUIUnlockableComponents.OptionButton},
                                            {".grpMainWindow.grpResources.swtResourceBar.grpResourceBarLabels@swtResourceBarSpeedupVisible", EUIUnlockableComponents.ResourceSpeedup},
                                            {".grpMainWindow.grpResources.swtResourceBar.grpResourceBarLabels@swtResourceBarProgressVisible", EUIUnlockableComponents.ResourceProgress},
                                            {"@swtAccelerateCombat", EUIUnlockableComponents.PlayerNamePlate},
                                            {".grpMainWindow.grpMainControls.grpLowerRightButtons.wndButtonBottomRight.swtView.grpRegion@swtReconButtonVisible", EUIUnlockableComponents.ConsumableSystem},
                                        };

            // add highlight - key: element name, value: animation name
            AchievementHighlightMap = new Dictionary<string, string>
                                          {
                                              {"@btnSwitchView", "btnAniSwitchView"},
                                              {"@btnAttack", "btnAniAttack"}
                                          };

            // Must run after m_dResourceToDisplayInfo is filled, because it looks up the two
            // points containers in it.
            ReattachCombatPointsListener();
            // Both helper widgets get the window Name so they can build their element paths below
            // it.
            m_PowerLevelContainer = new LevelContainer(Name);
            m_AchievementButton = new AchievementButton(Name);

            // define event handler
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;
            // The three drag events drive the cheat pie gesture. Each handler first checks
            // CanDragCheatWindowOpen.
            EventHandlers[EventType.BeginDrag] =OnBeginDrag;
            EventHandlers[EventType.Dragged] = OnDragged;
            EventHandlers[EventType.EndDrag] = OnEndDrag;
            // Kept for the object's lifetime and not tied to Open and Close, so OnViewChanged runs
            // whenever the application switches views.
            Application.Instance.ViewChanged += OnViewChanged;
        }

        /// <summary>
        /// Removing and then adding the handler keeps exactly one subscription per container, even
        /// though ShowMilitaryButton calls this each time a button appears. Removing a delegate
        /// that was never added is a no-op in C#.
        /// </summary>
        void ReattachCombatPointsListener()
        {
            ResourceContainer commandPoints;
            // TryGetValue keeps this safe if either points entry is missing from the table.
            if (m_dResourceToDisplayInfo.TryGetValue(EResourceType.CommandPoints, out commandPoints))
            {
                commandPoints.ProducingChanged -= OnResourceProducingChanged;
                commandPoints.ProducingChanged += OnResourceProducingChanged;
            }

            ResourceContainer supportPoints;
            if (m_dResourceToDisplayInfo.TryGetValue(EResourceType.SupportPoints, out supportPoints))
            {
                supportPoints.ProducingChanged -= OnResourceProducingChanged;
                supportPoints.ProducingChanged += OnResourceProducingChanged;
            }
        }

        /// <summary>
        /// Any change in production on the command or support points container asks the achievement
        /// controller to re-evaluate the current achievement.
        /// </summary>
        void OnResourceProducingChanged(ResourceContainer _param)
        {
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }

        // used by popupmanager
        public static void PreloadElements(PreloadTracker _tracker)
        {
            // Registers the same layout file the constructor passes to the base class, so the
            // popup manager can load it ahead of time.
            AddTemplate(_tracker, "GUI/Main/MainWindow.raw.nui", false);
        }

        /// <summary>
        /// Prepares and shows the HUD and hooks it to game data. Steps that need IsOpen (the unlock
        /// check) come after Open(false), and registering with the screen manager comes after the
        /// restriction areas are added.
        /// </summary>
        public void Open()
        {
            // With the old-version flag set, all setup is done by Open_Old instead.
            if (Version.UseOldVersion)
            {
                Open_Old();
                return;
            }
            // The resource tooltip manager is initialised before any tooltip click can arrive.
            ResourceTooltipManager.Init();
            
            // Hides both military buttons. Because both flags start true this sends real hide
            // updates; UpdateMilitaryInformation shows them again later when their research
            // buildings exist.
            HideMilitaryButton(true);
            HideMilitaryButton(false);

          
            // Resets the HUD visuals in one batch. The white-out image is made visible and each
            // animation is parked at the start of its track; the badge is switched to the own
            // player and filled in.
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        BitmapProxy lImgWhiteOut = factory.Create<BitmapProxy>(Name + ".imgWhiteOut@");
                        lImgWhiteOut.Visible = true;

                        AnimationProxy aniWhiteOut = factory.Create<AnimationProxy>(Name + ".aniWhiteOut@");
                        // A state with StartTrack None and NextTrack CustomNBegin is used
                        // throughout this class to hold an animation at the start of a track.
                        // CustomNBegin to CustomNEnd plays it.
                        aniWhiteOut.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                        AnimationProxy aniBarOverglow = factory.Create<AnimationProxy>(Name + "@aniBarOverglow");
                        aniBarOverglow.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                        AnimationProxy aniCombatFrame = factory.Create<AnimationProxy>(Name, "aniCombatFrame@");
                        aniCombatFrame.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                        AnimationProxy aniAccelerateBubble = factory.Create<AnimationProxy>(Name, "@aniAccelerateBubble");
                        // The accelerate bubble is parked on track 1, which OnButtonReleased plays
                        // after a short tap.
                        aniAccelerateBubble.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };

                        SwitchProxy lOwnPlayerSwt = factory.Create<SwitchProxy>(Name + "@swtOwnPlayer");
                        lOwnPlayerSwt.CurrentIndex = 0;
                        UpdatePlayerBadge(DataManager.OwnPlayer.Name, DataManager.OwnPlayer.AllianceName);
                    });

            if (DataManager.OwnPlayer != null)
            {
                // The power level widget is initialised only when an own player exists.
                m_PowerLevelContainer.Init();
                DataManager.OwnPlayer.OnChange += OnPlayerChanged;
                DataManager.OwnPlayer.GetMainBase().OnChange += OnPlayerBaseChanged;
                // The alliance is looked up only when the world exists and the player belongs to
                // an alliance; otherwise it is null.
                if (DataManager.World != null && DataManager.OwnPlayer.AllianceId > 0)
                {
                    m_AllianceOfViewingPlayer = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
                }
                else
                {
                    m_AllianceOfViewingPlayer = null;
                }

                // Once the messenger is unlocked, its slider opens right away with its close
                // button hidden.
                if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton))
                {
                    Application.Instance.Messenger.MessengerSliderOpen();
                    Application.Instance.Messenger.ShowCloseButtonX(false);
                }
            }
            // Both subscriptions are removed again in Close.
            Application.Instance.BaseView.BaseChanged += OnBaseViewBaseChanged;
            Application.Instance.RegionView.SelectedEntityChanged += OnSelectedRegionEntityChanged;

            UpdateAchievementButton();
            UpdateCoolantResourceBarVisibility();

            // define event handler
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClick;
            EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;
            EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
            EventHandlers[EventType.ButtonPressed] = OnButtonPressed;
            EventHandlers[EventType.ButtonReleased] = OnButtonReleased;

            // connect achievement callback functions
            AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
            AchievementController.Instance.AchievementAdded += OnAchievementAdded;
            AchievementController.Instance.AchievementRemoved += OnAchievementRemoved;
            AchievementController.Instance.AchievementChanged += OnAchievementChanged;
            AchievementController.Instance.NewAchievementCountChanged += UpdateNewAchievementCounts;
            AchievementController.Instance.MissionAdded += OnMissionAdded;
            AchievementController.Instance.MissionChanged += OnMissionChanged;
            AchievementController.Instance.MissionRemoved += OnMissionRemoved;

            // Clears any leftover achievement bubble from an earlier session.
            m_AchievementButton.ResetBubble();

            // send the open update
            Open(false);

            if (DataManager.OwnPlayer != null)
            {
                TryCheckUIUnlocks();

                // Caches the FTUE progress the unlock check just used.
                m_eCurrentPlayerProgress = (EFTUEProgress)DataManager.OwnPlayer.FTUEProgress;
            }

            // Achievement guide is dependent on base techlevel.
            AchievementController.Instance.RegisterDataProvider(this);

            // The indices must be in sync with component position in camp scene.
            AddUIScreenRestrictionArea("wndPlayerBar"); // UiScreenRestrictionAreaScreenSpaceIndex = 0
            // These names are active from now on, but they are reported only after OnSizeChanged
            // has stored a rectangle for each.
            AddUIScreenRestrictionArea("wndButtonBottomRight"); // UiScreenRestrictionAreaScreenSpaceIndex = 1
            AddUIScreenRestrictionArea("wndLowerLeftButtons"); // UiScreenRestrictionAreaScreenSpaceIndex = 2

            // Registering after the areas are added means the first query from the screen manager
            // already sees them.
            Application.Instance.UIScreenManager.RegisterProvider(this);

            // Jumps the new-buildings alert animation to its end frame so no alert is left
            // showing.
            StopNewBuildingsAvailablAnimation();

            ((PointsContainerBottom) m_dResourceToDisplayInfo[EResourceType.CommandPoints]).PendingServerCallback = false;
            ((PointsContainerBottom)m_dResourceToDisplayInfo[EResourceType.SupportPoints]).PendingServerCallback = false;
        }

        /// <summary>
        /// Undoes most of what Open set up. m_Base is unhooked and set to null so OnViewChanged
        /// fetches the own base again after the next open.
        /// </summary>
        public void Close()
        {
            if (Version.UseOldVersion)
            {
                Close_Old();
                return;
            }
            // m_Base is hooked lazily by OnViewChanged, so it may still be null here.
            if (m_Base != null)
            {
                m_Base.OnChange -= OnBaseChange;
                m_Base = null;
            }

            // The input handlers installed in Open are removed so no clicks are handled while
            // closed.
            EventHandlers[EventType.ButtonPressed] = null;
            EventHandlers[EventType.ButtonReleased] = null;
            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.MouseButtonUp] = null;
            EventHandlers[EventType.TouchEnd] = null;

            // The main base is null-checked before unhooking, because the base may be gone by the
            // time the window closes.
            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
                GameState.IBase MainBase = DataManager.OwnPlayer.GetMainBase();
                if (MainBase != null)
                {
                    MainBase.OnChange -= OnPlayerBaseChanged;
                }
            }
            Application.Instance.BaseView.BaseChanged -= OnBaseViewBaseChanged;
            Application.Instance.RegionView.SelectedEntityChanged -= OnSelectedRegionEntityChanged;

            AchievementController.Instance.AchievementAdded -= OnAchievementAdded;
            AchievementController.Instance.AchievementRemoved -= OnAchievementRemoved;
            AchievementController.Instance.AchievementChanged -= OnAchievementChanged;
            AchievementController.Instance.NewAchievementCountChanged -= UpdateNewAchievementCounts;

            AchievementController.Instance.MissionAdded -= OnMissionAdded;
            AchievementController.Instance.MissionChanged -= OnMissionChanged;

            // Sends the close update before the data provider and screen provider are removed.
            Close(false);

            AchievementController.Instance.DeregisterDataProvider(this);

            Application.Instance.UIScreenManager.DeregisterProvider(this);

            // The messenger window and its slider close together with the HUD.
            ForceCloseMessengerWindow();
        }

        /// <summary>
        /// Hiding deregisters the screen provider so hidden HUD rectangles stop restricting the
        /// screen. Show registers it again.
        /// </summary>
        public void Hide()
        {
            Hide(false);
            Application.Instance.UIScreenManager.DeregisterProvider(this);
        }

        /// <summary>
        /// Shows the window and registers the screen provider again.
        /// </summary>
        public void Show()
        {
            Show(false, false);
            Application.Instance.UIScreenManager.RegisterProvider(this);
        }

        /// <summary>
        /// Runs the per-frame bar animation. A points container is skipped while its military
        /// button is hidden, and the inventory button animates only where items can be used.
        /// </summary>
        public override void OnNextFrame(float _fDeltaTime)
        {
            base.OnNextFrame(_fDeltaTime);

            // update the bar interpolation im each frame
            IPlayer currentPlayer = DataManager.OwnPlayer;
            IInventory playerInventory = DataManager.User.Inventory;
            // Returns before any bar work when there is no own player or no inventory.
            if (currentPlayer == null || playerInventory == null)
            {
                return;
            }

            foreach (ResourceContainer container in m_dResourceToDisplayInfo.Values)
            {
                bool bValidResource = true;
                // Only the two points types depend on button visibility; every other resource type
                // is always animated.
                switch (container.Type)
                {
                    case EResourceType.CommandPoints:
                        if (!m_bMilitaryOffenseButtonVisible)
                        {
                            bValidResource = false;
                        }
                        break;
                    case EResourceType.SupportPoints:
                        if(!m_bMilitaryDefenseButtonVisible)
                        {
                            bValidResource = false;
                        }
                        break;
                }

                if (bValidResource)
                {
                    container.OnNextFrame(_fDeltaTime);
                }
            }

            // The power level widget animates every frame, whatever military buttons are shown.
            m_PowerLevelContainer.OnNextFrame(_fDeltaTime);

            // Limit item updates to combat / scout base views.
            InventoryAccessButton uiInventoryAccessButton = UI.InventoryAccessButton;
            Application app = Application.Instance;
            // The inventory access button animates only in combat or in the scout base view, which
            // matches where items can be used.
            if (uiInventoryAccessButton != null &&
                (app.CurrentViewType == EViewType.Combat ||
                (app.CurrentViewType == EViewType.Base && app.BaseView.Mode == EBaseViewMode.Scout)))
            {
                uiInventoryAccessButton.OnNextFrame(_fDeltaTime);
            }
        }

        /// <summary>
        /// Slower periodic refresh. It is skipped entirely while disconnected, apart from the base
        /// tick.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // Stop UI updates if not connected
            if (!DataManager.IsConnected)
            {
                return;
            }

            // Each resource container refreshes its own values every tick, whether its bar is
            // visible or not.
            foreach (ResourceContainer container in m_dResourceToDisplayInfo.Values)
            {
                container.OnUIUpdateTick();
            }

            // View-specific checks come before the badge, the achievement button and the power
            // level refresh.
            UpdateWindowOnTick();

            UpdateHelpshiftBadge();

            m_AchievementButton.OnTick();

            // update power level status periodically to make distant cards show up..
            m_PowerLevelContainer.OnUIUpdateTick();
        }

        /// <summary>
        /// Switch index 1 shows the support badge with a "!" label while the badge counter is
        /// positive; index 0 hides it.
        /// </summary>
        private void UpdateHelpshiftBadge()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        SwitchProxy lSwtHelpshiftBadge = factory.Create<SwitchProxy>(string.Format("{0}@swtHelpshiftBadge", Name));
                        if (Helpshift.BadgeCounter > 0)
                        {
                            lSwtHelpshiftBadge.CurrentIndex = 1;
                            LabelProxy lblHelpshiftBadge = factory.Create<LabelProxy>(string.Format("{0}@lblHelpshiftBadge", Name));
                            lblHelpshiftBadge.Text = "!";
                        }
                        else
                        {
                            lSwtHelpshiftBadge.CurrentIndex = 0;
                        }
                    });
        }

        /// <summary>
        /// Picks the checks that fit the current view. Region checks incoming attacks, support
        /// rewards and free scans; the scout base view checks attacks and the attack button; combat
        /// replay checks attacks. Every view then refreshes the support button and the military
        /// buttons.
        /// </summary>
        private void UpdateWindowOnTick()
        {
            switch (Application.Instance.CurrentViewType)
            {
                case EViewType.Region:
                    CheckIncomingAttacks();
                    CheckCollectSupportReward();
                    UpdateFreeScansCount();
                    break;
                case EViewType.Base:
                    if (Application.Instance.BaseView.Mode == EBaseViewMode.Scout)
                    {
                        CheckIncomingAttacks();
                        UpdateScoutViewAttackButtonState();
                    }
                    break;
                case EViewType.Combat:
                    if (Application.Instance.CombatView.CombatMode == ECombatMode.Replay)
                    {
                        CheckIncomingAttacks();
                    }

                    // In combat, the retreat button is enabled exactly when the combat view
                    // reports it can retreat.
                    NuiManager.Instance.SendUpdate(
                        factory =>
                            {
                                var btnRetreatCombat = factory.Create<ButtonProxy>(Name + "@btnRetreatCombat");
                                btnRetreatCombat.Enabled = Application.Instance.CombatView.CanRetreat;
                            });
                    break;
            }
            UpdateSupportButton();
            UpdateMilitaryInformation();
        }

        /// <summary>
        /// Full refresh, including the unbuilt-buildings counter and the crane display. It returns
        /// early without an own player or a main base, because both counters need them.
        /// </summary>
        public void UpdateWindow()
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer == null)
            {
                return;
            }

            GameState.IBase ownBase = ownPlayer.GetMainBase();
            if (ownBase == null)
            {
                return;
            }

            UpdateWindowOnTick();

            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        // Max buildings depends on FTUE progress when looking at the own base, and
                        // uses the unrestricted total otherwise.
                        int lBuilt = Frontend.View.Base.RequirementMapper.GetTotalAmountBuilt();
                        int lMax = 0;

                        if (Application.Instance.BaseView.IsOwnPlayerBase)
                        {
                            lMax = Frontend.View.Base.RequirementMapper.GetTotalAmountMax((EFTUEProgress) ownPlayer.FTUEProgress);
                        }
                        else
                        {
                            lMax = Frontend.View.Base.RequirementMapper.GetTotalAmountMax();
                        }

                        // Example: max 20, built 15 gives rest 5; if 2 buildings are under initial
                        // construction the label shows 3 and switch index 1 shows it. With 5 under
                        // construction the label shows 0 and index 0 hides the counter. When rest
                        // starts at or below 0, the label is not touched at all.
                        int lRest = lMax - lBuilt;

                        SwitchProxy swtBuildingsLeft = factory.Create<SwitchProxy>(Name + "@swtUnbuiltBuildings");

                        if (lRest > 0)
                        {
                            lRest -= ownBase.GetBuildingsUnderInitialConstructionCount(); // shall be displayed as like it was already built for the user

                            LabelProxy lblUnbuiltBuildings = factory.Create<LabelProxy>(Name + "@lblUnbuiltBuildings");
                            lblUnbuiltBuildings.Text = lRest.ToString();

                            if (lRest > 0)
                            {
                                swtBuildingsLeft.CurrentIndex = 1;
                            }
                            else
                            {
                                swtBuildingsLeft.CurrentIndex = 0;
                            }
                        }
                        else
                        {
                            swtBuildingsLeft.CurrentIndex = 0;
                        }

                        // The crane label and shop button are not updated during combat.
                        if (Application.Instance.CurrentViewType != EViewType.Combat)
                        {
                            LabelProxy freeConstructionCranes = factory.Create<LabelProxy>(string.Format("{0}@lblFreeConstructionCranes", Name));
                            // Shown as "free / max", e.g. "1 / 2" with one of two cranes idle.
                            freeConstructionCranes.Text = string.Format("{0} / {1}", ownPlayer.GetAmountFreeConstructionCranes(), ownPlayer.ParallelBuildCountMax);

                            SwitchProxy freeConstructionCranesShopButtonVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtBtnConstructionCraneShopVisible", Name));
                            // Index 0 while the purchasable crane maximum differs from the current
                            // parallel build count, index 1 when they are equal.
                            freeConstructionCranesShopButtonVisible.CurrentIndex = ownPlayer.GetMaxAmountPurchasableConstructionCranes() != ownPlayer.ParallelBuildCountMax ? 0 : 1;
                        }
                    });
        }

        /// <summary>
        /// Points the badge at the own player and shows the own main base's defense boost and
        /// protection.
        /// </summary>
        public void UpdateOwnPlayerBadge()
        {
            if (Version.UseOldVersion)
            {
                UpdateOwnPlayerBadge_Old();
                return;
            }
            if (DataManager.OwnPlayer != null)
            {
                IPlayer currentPlayer = DataManager.OwnPlayer;
                GameState.IBase MainBase = currentPlayer.GetMainBase();

                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            // Index 0 of swtOwnPlayer is the own-player badge.
                            var btnPlayerName = factory.Create<SwitchProxy>(Name + "@swtOwnPlayer");
                            btnPlayerName.CurrentIndex = 0;
                        });

                UpdatePlayerBadge(currentPlayer.Name, currentPlayer.AllianceName);
                // Refreshes the power level widget with the player's current values.
                m_PowerLevelContainer.Update();

                if (MainBase != null)
                {
                    // The boost value is sampled at the current server step. The HQ level is
                    // passed as the defender's tech level.
                    UpdateDefenderInfo(MainBase.GetDefenseBoostInfo().GetValue(DataManager.GetCurrentServerStep()), MainBase.DefenseBoostMin, MainBase.IsProtected,
                        MainBase.ProtectionEndStep, (short)currentPlayer.GetMainBase().PlayerHqLevel);
                }
            }
        }

        /// <summary>
        /// Only ProgressResource has an overglow effect; other types do nothing. The element path
        /// uses the literal "MainWindow" rather than Name.
        /// </summary>
        public void PlayCollectResourceOverglow(EResourceType _type)
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        if (_type == EResourceType.ProgressResource)
                        {
                            AnimationProxy aniBarOverglow = factory.Create<AnimationProxy>("MainWindow@FillingBarLabelResourceProgression.aniBarOverglow");
                            aniBarOverglow.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
                        }
                    });
        }

        /// <summary>
        /// Changes only the alliance label; the player name label keeps its current text.
        /// </summary>
        public void UpdatePlayerBadge(string s_AllianceName)
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        LabelProxy lblAllianceName = factory.Create<LabelProxy>(Name + "@lblAllianceName");
                        lblAllianceName.Text = s_AllianceName;
                    });
        }

        /// <summary>
        /// Sets both badge labels in one update.
        /// </summary>
        public void UpdatePlayerBadge(string _sPlayerName, string s_AllianceName)
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        LabelProxy lblPlayerName = factory.Create<LabelProxy>(Name + "@lblPlayerName");
                        lblPlayerName.Text = _sPlayerName;

                        LabelProxy lblAllianceName = factory.Create<LabelProxy>(Name + "@lblAllianceName");
                        lblAllianceName.Text = s_AllianceName;
                    });
        }

        /// <summary>
        /// Fills the badge and defender info from a combat. The badge first gets the owner name
        /// with an empty alliance, then an asynchronous lookup overwrites it with the player's name
        /// and alliance if found. The synchronous call below also overwrites the badge, so the last
        /// write decides what is shown.
        /// </summary>
        public void UpdateDefenderInfo(CombatController _combatController)
        {
            UpdatePlayerBadge(_combatController.DefenderOwnerPlayerName, "");
            m_PowerLevelContainer.UpdateOtherPowerlevel(_combatController.Simulation.Setup.DefenderTechLevel);

            GameStateAccess.GetPlayersState(_combatController.DefenderPlayerId, false,
                player =>
                    {
                if(player != null)
                {
                    UpdatePlayerBadge(player.Name, player.AllianceName);
                }
            });

            // True when the defender is the viewing player, which makes the name show as the
            // translated "You".
            bool bIsThisPlayer = _combatController.DefenderPlayerId == DataManager.OwnPlayer.PlayerId;
            string sPlayerName = "";

            if(_combatController.DefenderPlayerId > 0) // defender is a player attack, attacking player base
            {
                sPlayerName = bIsThisPlayer ? Localization.Translate("You") : _combatController.DefenderPlayerName;
            }
            else if(_combatController.DefenderOwnerPlayerId > 0) // defender is a player attack, attacking alien base
            {
                sPlayerName = Localization.TranslateFormat("XsFort", _combatController.DefenderOwnerPlayerName);
            }
            else // defender is a npc attack
            {
                // NPC bases get a translated display name from their NPC base type.
                sPlayerName = CombatReport.GetTranslatedNPCBaseDisplayName((ENPCBaseType)_combatController.Simulation.Setup.NpcBaseType);
            }
            // Boost and minimum are both DefenderBoostPercent, so the declining-boost label stays
            // hidden. Protection is false with end step 0, so the protected flag cannot show in
            // combat.
            UpdateDefenderInfo(sPlayerName, "", _combatController.Simulation.Setup.DefenderTechLevel,
                _combatController.Simulation.Setup.DefenderBoostPercent, _combatController.Simulation.Setup.DefenderBoostPercent, false, 0);
        }

        /// <summary>
        /// Sets the badge and then the boost, protection and tech level display for a defender
        /// passed in by value.
        /// </summary>
        public void UpdateDefenderInfo(string _sPlayerNameDefender, string _sAllianceNameDefender, short _iTechLevelDefender,
            double _fHPBoost, double _fMinBoost, bool _bProtected, long _iProtectionEndStep)
        {
            UpdatePlayerBadge(_sPlayerNameDefender, _sAllianceNameDefender);
            UpdateDefenderInfo(_fHPBoost, _fMinBoost, _bProtected, _iProtectionEndStep, _iTechLevelDefender);
            m_iTargetHPBoost = (int)Math.Round(_fHPBoost);
            m_iTargetHPBoostMin = (int)Math.Round(_fMinBoost);
            m_bTargetProtected = _bProtected;
            m_iTargetProtectionEndStep = _iProtectionEndStep;
        }

        /// <summary>
        /// Caches the rounded values and chooses one of three states. Protected, or a protection
        /// end step after now, gives index 1 with the protected text. Otherwise a positive boost
        /// gives index 0, and anything else gives index 2. Example: boost 30.4 and minimum 10.6
        /// round to 30 and 11; the boost label shows 30, and since 11 &lt; 30 the declining switch
        /// shows "11%".
        /// </summary>
        public void UpdateDefenderInfo(double _fHPBoost, double _fMinBoost, bool _bProtected, long _iProtectionEndStep, short _iTechLevelDefender)
        {
            m_iTargetHPBoost = (int)Math.Round(_fHPBoost);
            m_iTargetHPBoostMin = (int)Math.Round(_fMinBoost);
            m_bTargetProtected = _bProtected;
            m_iTargetProtectionEndStep = _iProtectionEndStep;

            // The server step is read once, outside the update callback, so the protection test
            // compares against a single step.
            long iServerStep = DataManager.GetCurrentServerStep();
            // Check to show flag if protected or not
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        SwitchProxy lSwtHPBoostProtection = factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");

                        if (m_bTargetProtected || m_iTargetProtectionEndStep > iServerStep)
                        {
                            lSwtHPBoostProtection.CurrentIndex = 1;
                            var lblProtection = factory.Create<LabelProxy>(Name + "@lblProtected");
                            lblProtection.Text = Localization.Translate("ProtectedFromAttacks");
                        }
                        else if (m_iTargetHPBoost > 0)
                        {
                            SwitchProxy swtDecliningBoost = factory.Create<SwitchProxy>(Name + "@swtDecliningBoost");
                            LabelProxy lblHPBoost = factory.Create<LabelProxy>(Name + "@lblHPBoost");

                            lSwtHPBoostProtection.CurrentIndex = 0;
                            lblHPBoost.Text = Localization.TranslateFormat("PlusXHPBoost", Numbers.Format(m_iTargetHPBoost));
                            // A minimum below the current boost means the boost will decline, so
                            // the minimum is shown; otherwise index 1 hides the declining label.
                            if (m_iTargetHPBoostMin < m_iTargetHPBoost)
                            {
                                LabelProxy lblDecliningBoost = factory.Create<LabelProxy>(Name + "@lblDecliningBoost");

                                swtDecliningBoost.CurrentIndex = 0;
                                lblDecliningBoost.Text = string.Format("{0}%", Numbers.Format(m_iTargetHPBoostMin));
                            }
                            else
                            {
                                swtDecliningBoost.CurrentIndex = 1;
                            }
                        }
                        else
                        {
                            lSwtHPBoostProtection.CurrentIndex = 2;
                        }
                    });
            // The other-player power level is updated last with the defender's tech level.
            m_PowerLevelContainer.UpdateOtherPowerlevel(_iTechLevelDefender);
        }

        /// <summary>
        /// Works out why an attack on the scouted target would be blocked and draws the attack
        /// button to match. The first flag found in a fixed order wins: own target, boss level,
        /// protected, alliance range, attack range, fuel rod range, under attack, just finished, no
        /// offense units, missing command points, invalid. Example: Protected together with
        /// OutOfAttackRange gives only the protected message.
        /// </summary>
        void UpdateScoutViewAttackButtonState()
        {
            EPlayerAttackValidation lAttackState;
            IPlayer currentPlayer = DataManager.OwnPlayer;

            lAttackState = currentPlayer.CanAttack();
            int iLootItemId = 0;

            double fOtherPlayerTechLevel = 0;

            // A player base target takes priority over an NPC target. With neither set, the state
            // is Invalid.
            if(m_TargetBaseState != null) // get states from bases
            {
                lAttackState = currentPlayer.CanAttackTarget(m_TargetBaseState, out fOtherPlayerTechLevel);
            }
            else if(m_TargetNPCBaseState != null)
            {
                lAttackState = currentPlayer.CanAttackTarget(m_TargetNPCBaseState, out fOtherPlayerTechLevel);
                // Only NPC targets have a loot item id. The boss-level message uses it to find the
                // matching boss entry and its required attack level.
                iLootItemId = m_TargetNPCBaseState.IdMDItemLoot;
            }
            else
            {
                lAttackState = EPlayerAttackValidation.Invalid;
            }

            // Reset on each call so a condition that has cleared no longer blocks the button.
            m_sAttackBlockedReason = string.Empty;

            if ((lAttackState & EPlayerAttackValidation.PlayerOwnsTarget) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("AttackErrorOwnFort");
            }

            else if ((lAttackState & EPlayerAttackValidation.BossLevelTooHigh) != 0)
            {
                m_sAttackBlockedReason = Localization.TranslateFormat("AttackErrorBossLevelTooHighXRequired",
                    GameStaticData.MDMain.Instance.BossData.FirstOrDefault(el => el.LootItem.ReferenceId == iLootItemId).AttackLevelRequierement);
            }

            else if ((lAttackState & EPlayerAttackValidation.Protected) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("AttackErrorTargetProtected");
            }

            else if ((lAttackState & EPlayerAttackValidation.OutOfAllianceRange) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("OutOfAllianceAttackRange");
            }

            else if ((lAttackState & EPlayerAttackValidation.OutOfAttackRange) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("OutOfAttackRange");
            }

            else if ((lAttackState & EPlayerAttackValidation.OutOfFuelRodRange) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("OutOfFuelRodRange");
            }

            else if ((lAttackState & EPlayerAttackValidation.UnderAttack) != 0)
            {
                // Until CheckIncomingAttacks has a name the generic message is used; after that
                // the attacker is named.
                if (!m_bIsAttackerNameSet)
                {
                    m_sAttackBlockedReason = Localization.Translate("UnderAttack");
                }
                else
                {
                    m_sAttackBlockedReason = Localization.TranslateFormat("UnderAttackByX", m_sCurrentAttackerName);
                }
            }

            else if ((lAttackState & EPlayerAttackValidation.AttackJustFinished) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("AttackErrorAttackJustFinished");
            }

            else if ((lAttackState & EPlayerAttackValidation.NoOffenseUnits) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("AttackErrorNoOffense");
            }
            else if ((lAttackState & EPlayerAttackValidation.MissingCommandPoints) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("AttackErrorMissingCommandPoints");
            }

            else if ((lAttackState & EPlayerAttackValidation.Invalid) != 0)
            {
                m_sAttackBlockedReason = Localization.Translate("AttackErrorGeneral");
            }

            // All button visuals are sent in one update.
            NuiManager.Instance.SendUpdate(
                factory =>
                {
                    // The old-version visuals are drawn by UpdateScoutViewAttackButtonState_Old
                    // inside this same factory callback.
                    if (Version.UseOldVersion)
                    {
                        UpdateScoutViewAttackButtonState_Old(factory, currentPlayer);
                        return;
                    }
                    // the child already exists here so use only element lookup without sending creation info
                    string btnAttack = Name + "@btnAttack";

                    string bgNormal = null;
                    string bgPress = null;
                    string bgHover = null;
                    string bgDisabled = null;

                    bool bOffenseFinishRequested = DataRetrieved();

                    SwitchProxy btnAttackSwitch = factory.Create<SwitchProxy>(Name + "@lgAttackButton");
                    btnAttackSwitch.CurrentIndex = (string.IsNullOrEmpty(m_sAttackBlockedReason) && !bOffenseFinishRequested) ? 0 : 1;

                    SwitchProxy btnAttackDisabled = factory.Create<SwitchProxy>(string.Format("{0}@swtAttackDisabled", Name));
                    // swtAttackDisabled shows the disabled overlay (index 1) only when a real
                    // blocking reason exists.
                    bool bAttackblocked = !string.IsNullOrEmpty(m_sAttackBlockedReason);
                    if (bAttackblocked || bOffenseFinishRequested)
                    {
                        bgNormal = "IconAttackMainbtnNormal";
                        bgHover = bgPress = "IconAttackMainbtnPressed";
                        bgDisabled = "BtnIconAttackDisabled";
                        btnAttackDisabled.CurrentIndex = bAttackblocked ? 1 : 0;
                    }
                    else
                    {
                        // Empty texture names are sent when the attack is available.
                        bgNormal = "";
                        bgHover = bgPress = "";
                        bgDisabled = "";
                        btnAttackDisabled.CurrentIndex = 0;
                    }

                    // The four state images of the attack button all take the textures chosen
                    // above.
                    BitmapProxy btnAttackNormal = factory.Create<BitmapProxy>(btnAttack + ".imgNormal");
                    btnAttackNormal.Texture = bgNormal;
                    BitmapProxy btnAttackPressed = factory.Create<BitmapProxy>(btnAttack + ".imgPressed");
                    btnAttackPressed.Texture = bgPress;
                    BitmapProxy btnAttackHighlight = factory.Create<BitmapProxy>(btnAttack + ".imgHighlight");
                    btnAttackHighlight.Texture = bgHover;
                    BitmapProxy btnAttackDisabledImg = factory.Create<BitmapProxy>(btnAttack + ".imgDisabled");
                    btnAttackDisabledImg.Texture = bgDisabled;

                    SwitchProxy swtShowSpeed = factory.Create<SwitchProxy>(Name + "@swtShowAttackCosts");
                    // The attack cost row is shown (index 0) only once the speedup resource is
                    // unlocked.
                    swtShowSpeed.CurrentIndex = currentPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup) ? 0 : 1;

                    LabelProxy lblAttackResourceCost = factory.Create<LabelProxy>(Name + ".lblAttackResourceCost@");
                    // The cost is rounded before formatting, e.g. 12.6 shows as 13.
                    lblAttackResourceCost.Text = Numbers.Format(Math.Round(m_CurrentAttackCost), Numbers.ERoundingMode.Floor);
                    // The cost is drawn white when the player holds enough speedup resource, and
                    // in the missing-resource colour otherwise.
                    lblAttackResourceCost.TextColor = currentPlayer.HasResources(EResourceType.SpeedupResource, (float)m_CurrentAttackCost) ? "CodeWhite" : "CodeNoResWithDiamonds";
                });
        }

        /// <summary>
        /// Closes both the messenger window and its slider. Close calls this as its last step.
        /// </summary>
        public void ForceCloseMessengerWindow()
        {
            Application.Instance.Messenger.Close();
            Application.Instance.Messenger.MessengerSliderClose();
        }

        /// <summary>
        /// Shows each military button only while its research building exists and is not under
        /// construction, and only in the base or region view. In the scout base view both are
        /// hidden. The offense (AVM) button goes with the offense research building and the support
        /// button with the defense one.
        /// </summary>
        public void UpdateMilitaryInformation()
        {
            IPlayer currentPlayer = DataManager.OwnPlayer;
            if (currentPlayer != null)
            {
                GameState.IBase MainBase = currentPlayer.GetBase(currentPlayer.MainBase);
                if (MainBase != null)
                {
                    Application app = Application.Instance;
                    IBuilding defenseResearchBuilding = MainBase.GetDefenseResearchBuilding();
                    bool bShowSupportButton = defenseResearchBuilding != null && !defenseResearchBuilding.IsConstructionRunning &&
                        (app.CurrentViewType == EViewType.Base || app.CurrentViewType == EViewType.Region);

                    IBuilding offenseResearchBuilding = MainBase.GetOffenseResearchBuilding();
                    bool bShowAvmButton = offenseResearchBuilding != null && !offenseResearchBuilding.IsConstructionRunning &&
                        (app.CurrentViewType == EViewType.Base || app.CurrentViewType == EViewType.Region);

                    if (app.CurrentViewType == EViewType.Base && app.BaseView.Mode == EBaseViewMode.Scout)
                    {
                        bShowSupportButton = false;
                        bShowAvmButton = false;
                    }

                    // The first argument is _bIsDefense, so false is the offense (command points)
                    // button and true is the support button.
                    UpdateMilitaryButton(false, bShowAvmButton);
                    UpdateMilitaryButton(true, bShowSupportButton);
                }
            }
        }

        /// <summary>
        /// Shows or hides one military button. The show and hide methods each do nothing when the
        /// button is already in the requested state.
        /// </summary>
        void UpdateMilitaryButton(bool _bIsDefense, bool _bIsVisible)
        {
            if (_bIsVisible)
            {
                ShowMilitaryButton(_bIsDefense);
            }
            else
            {
                HideMilitaryButton(_bIsDefense);
            }
        }

        /// <summary>
        /// Asks the points windows and their icons to report their size again, which feeds
        /// OnSizeChanged and the restriction-area rectangles. The request goes through
        /// Application.EnqueueAction instead of being sent inline.
        /// </summary>
        void UpdateWindowSizePoints()
        {
            Application.Instance.EnqueueAction(() => NuiManager.Instance.SendUpdate(
                (_factory =>
                    {
                        WindowProxy lWndBottomPoints = _factory.Create<WindowProxy>(Name + ".wndBottomPoints@");
                        lWndBottomPoints.SendSizeChangedEvent();

                        WindowProxy lWndSupportPoints = _factory.Create<WindowProxy>(Name + ".wndSupportPoints@");
                        lWndSupportPoints.SendSizeChangedEvent();

                        WindowProxy lWndSupportIcon = _factory.Create<WindowProxy>(Name + ".SupportPoints.wndIcon@");
                        lWndSupportIcon.SendSizeChangedEvent();

                        WindowProxy lWndAVMPoints = _factory.Create<WindowProxy>(Name + ".wndCommandPoints@");
                        lWndAVMPoints.SendSizeChangedEvent();

                        WindowProxy lWndAVMIcon = _factory.Create<WindowProxy>(Name + ".CommandPoints.wndIcon@");
                        lWndAVMIcon.SendSizeChangedEvent();
                    })));
        }

        /// <summary>
        /// Shows one military button and its production animation. It only acts when the button is
        /// hidden. The visible flag and restriction areas are set inside the update callback, so
        /// they change when the factory callback runs.
        /// </summary>
        private void ShowMilitaryButton(bool _bIsDefense)
        {
            bool oldVis = _bIsDefense ? m_bMilitaryDefenseButtonVisible : m_bMilitaryOffenseButtonVisible;

            if (!oldVis)
            {
                NuiManager.Instance.SendUpdate(
                    _factory =>
                        {
                            var resourceInfo = DataManager.OwnPlayer.GetResourceInfo(_bIsDefense ? EResourceType.SupportPoints : EResourceType.CommandPoints).Value;
                            double lResourcesMax = _bIsDefense ? DataManager.OwnPlayer.SupportPointResourceMaxStorage : DataManager.OwnPlayer.CommandPointResourceMaxStorage;
                            string aniTag = _bIsDefense ? "aniSupportPoints" : "aniCommandPoints";
                            string swtTag = _bIsDefense ? "swtSupport" : "swtOffense";

                            // Both military animations live under MainWindow.grpMilitaryButtons
                            // and are addressed with the literal window name.
                            var aniControl = _factory.Create<AnimationProxy>(string.Format("MainWindow.grpMilitaryButtons@{0}", aniTag));
                            aniControl.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.Custom0End };

                            double lResourceCount = resourceInfo.GetValue(DataManager.GetCurrentServerStep());

                            string swtUpdate = _bIsDefense ? "swtIncludeAvmAniDefense" : "swtIncludeAvmAniOffense";
                            var includeAvmUpdate = _factory.Create<SwitchProxy>(string.Format("MainWindow@{0}", swtUpdate));
                            includeAvmUpdate.CurrentIndex = 1;

                            var swtControl = _factory.Create<SwitchProxy>(string.Format("MainWindow@{0}", swtTag));
                            swtControl.CurrentIndex = 1;
                            // The shared bottom-points area becomes active together with the area
                            // of the button being shown.
                            AddUIScreenRestrictionArea("wndBottomPoints");

                            if (_bIsDefense)
                            {
                                m_bMilitaryDefenseButtonVisible = true;
                                AddUIScreenRestrictionArea("wndSupportPoints");
                            }
                            else
                            {
                                m_bMilitaryOffenseButtonVisible = true;
                                AddUIScreenRestrictionArea("wndCommandPoints");
                            }
                        });
                // After showing, sizes are requested again so the newly active areas get
                // rectangles, and the production listener is attached again.
                UpdateWindowSizePoints();
                ReattachCombatPointsListener();
            }
        }

        /// <summary>
        /// Mirror of ShowMilitaryButton. It acts only when the button is visible, parks the
        /// animation at its start, switches the button off, removes its areas and closes its points
        /// tooltip.
        /// </summary>
        private void HideMilitaryButton(bool _bIsDefense)
        {
            bool oldVis = _bIsDefense ? m_bMilitaryDefenseButtonVisible : m_bMilitaryOffenseButtonVisible;

            if (oldVis)
            {
                NuiManager.Instance.SendUpdate(
                    _factory =>
                        {
                            string aniTag = _bIsDefense ? "aniSupportPoints" : "aniCommandPoints";
                            string swtTag = _bIsDefense ? "swtSupport" : "swtOffense";

                            var aniControl = _factory.Create<AnimationProxy>(string.Format("MainWindow.grpMilitaryButtons@{0}", aniTag));
                            aniControl.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                            string swtUpdate = _bIsDefense ? "swtIncludeAvmAniDefense" : "swtIncludeAvmAniOffense";
                            var includeAvmUpdate = _factory.Create<SwitchProxy>(string.Format("MainWindow@{0}", swtUpdate));
                            includeAvmUpdate.CurrentIndex = 0;

                            var swtControl = _factory.Create<SwitchProxy>(string.Format("MainWindow@{0}", swtTag));
                            swtControl.CurrentIndex = 0;
                            RemoveUIScreenRestrictionArea("wndBottomPoints");

                            if (_bIsDefense)
                            {
                                m_bMilitaryDefenseButtonVisible = false;
                                RemoveUIScreenRestrictionArea("wndSupportPoints");
                                // The open points tooltip of the hidden button is closed so it
                                // does not stay on screen without its button.
                                ResourceTooltipManager.CloseTextToolTipClick(".SupportPoints.PointsToolTip");
                            }
                            else
                            {
                                m_bMilitaryOffenseButtonVisible = false;
                                RemoveUIScreenRestrictionArea("wndCommandPoints");
                                ResourceTooltipManager.CloseTextToolTipClick(".CommandPoints.PointsToolTip");
                            }
                        });
                // Sizes are requested again so the remaining areas report current rectangles.
                UpdateWindowSizePoints();
            }
        }

        /// <summary>
        /// Redraws the achievement button from the achievement controller's current state.
        /// </summary>
        public void UpdateAchievementButton()
        {
            m_AchievementButton.UpdateUI();
        }

        public void PlayRecoverableEffect()
        {
            m_AchievementButton.PlayRecoverableEffect();
        }

        /// <summary>
        /// Recomputes the attack cost for whichever target is set, with a player base taking
        /// priority. When neither is set the old cost is kept.
        /// </summary>
        private void UpdateAttackCosts()
        {
            // update cost display
            if (m_TargetBaseState != null)
            {
                m_CurrentAttackCost = DataManager.OwnPlayer.GetAttackCost(m_TargetBaseState);
            }
            else if (m_TargetNPCBaseState != null)
            {
                m_CurrentAttackCost = DataManager.OwnPlayer.GetAttackCost(m_TargetNPCBaseState);
            }
        }

        /// <summary>
        /// Refreshes the support button in the base view only. Nothing is sent when there is no own
        /// player or no current support info. It is visible when the defense research building
        /// exists and is finished, the view is not scout, and the support rules below allow it.
        /// </summary>
        public void UpdateSupportButton()
        {
            if (Application.Instance.CurrentViewType == EViewType.Base)
            {
                IPlayer ownPlayer = DataManager.OwnPlayer;

                if (ownPlayer != null)
                {
                    GameState.IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
                    IBuilding rtbBuilding = mainBase != null ? mainBase.GetDefenseResearchBuilding() : null;

                    bool bShowSupportButton = rtbBuilding != null && !rtbBuilding.IsConstructionRunning;

                    // some states we don't want to display at all
                    EBaseViewMode viewMode = Application.Instance.BaseView.Mode;
                    // The support button never shows in the scout view.
                    if (viewMode == EBaseViewMode.Scout) // never on scout
                    {
                        bShowSupportButton = false;
                    }

                    ESupportSentState _sentToOtherState = ESupportSentState.NotSet;
                    int iCurrentSupportPercentage = 0;

                    short iCurrentSupportSendable = 0;
                    bool bSupportButtonCheckmarkVisible = false;
                    int iSwtSupportButtonCheckmarkTypeIndex = 0;

                    SupportInfoResult supportInfo = Application.Instance.BaseView.CurrentSupportInfo;
                    if (supportInfo != null)
                    {
                        // Update current non-player (enemy or npc) state.
                        _sentToOtherState = (ESupportSentState) supportInfo.SupportSentState;
                        iCurrentSupportPercentage = supportInfo.SupportStrengthPercent;
                        // Sendable support is limit minus already sent, e.g. limit 50 and sent 20
                        // give 30.
                        iCurrentSupportSendable = (short)(supportInfo.SupportLimit - supportInfo.SupportSent);

                        // Disable support button visibility if
                        if (bShowSupportButton && Application.Instance.BaseView.Mode == EBaseViewMode.OwnBase)
                        {
                            // We already send support to another base and cannot give more support.
                            if (_sentToOtherState == ESupportSentState.SomeSentNoneAllowed)
                            {
                                bShowSupportButton = false;
                            }
                            // We will not be allowed to send the next support to the other player. Prevent player from sending all free SP instantly to one
                            // player (after that, it would have been impossible to give support to another player base without waiting).
                            else if (_sentToOtherState == ESupportSentState.SomeSentMoreAllowed && ownPlayer.GetResourceCount(EResourceType.SupportPoints) < iCurrentSupportSendable)
                            {
                                bShowSupportButton = false;
                            }
                        }

                        // Set support button checkbox visibility and type.
                        if (supportInfo.SupportSentState == (int) ESupportSentState.SomeSentNoneAllowed)
                        {
                            bSupportButtonCheckmarkVisible = true;
                            iSwtSupportButtonCheckmarkTypeIndex = 0;
                        }
                        else if (iCurrentSupportSendable == 0)
                        {
                            bSupportButtonCheckmarkVisible = true;
                            iSwtSupportButtonCheckmarkTypeIndex = 1;
                        }

                        bool bSupportButtonEnabled = true;

                        if (Application.Instance.BaseView.CurrentBaseType == ETargetType.NPCBase)
                        {
                            // SP cannot to be gifted to NPC'S besides those who are currently player controlled.
                            if (m_TargetNPCBaseState == null || m_TargetNPCBaseState.OwnerPlayerId <= 0)
                            {
                                bShowSupportButton = false;
                            }
                        }

                        NuiManager.Instance.SendUpdate(
                            factory =>
                                {
                                    SwitchProxy swtSupport = factory.Create<SwitchProxy>(Name + "@swtSupportVisible");
                    
                                    if (bShowSupportButton)
                                    {
                                        swtSupport.CurrentIndex = 1;

                                        ButtonProxy btnSupportBase = factory.Create<ButtonProxy>(Name + "@btnSupportBase");

                                        btnSupportBase.Enabled = bSupportButtonEnabled;

                                        SupportIcons.ButtonIcon currentButtonTexture;
                                        if (supportInfo != null)
                                        {
                                            // The button textures follow the support strength and
                                            // whether the current base already has support.
                                            currentButtonTexture = SupportIcons.GetButtonTextureBySupportStrength(
                                                supportInfo.SupportStrengthPercent,
                                                DataManager.Support.HasSupport(Application.Instance.BaseView.CurrentBaseId));

                                            BitmapProxy imgNormal = factory.Create<BitmapProxy>(string.Format("{0}@btnSupportBase.imgNormal", Name));
                                            imgNormal.Texture = currentButtonTexture.BtnTextureNormal;

                                            BitmapProxy imgPressed = factory.Create<BitmapProxy>(string.Format("{0}@btnSupportBase.imgPressed", Name));
                                            imgPressed.Texture = currentButtonTexture.BtnTexturePressed;

                                            BitmapProxy imgHighlight = factory.Create<BitmapProxy>(string.Format("{0}@btnSupportBase.imgHighlight", Name));
                                            imgHighlight.Texture = currentButtonTexture.BtnTextureHighlight;

                                            BitmapProxy imgDisabled = factory.Create<BitmapProxy>(string.Format("{0}@btnSupportBase.imgDisabled", Name));
                                            imgDisabled.Texture = currentButtonTexture.BtnTextureDisabled;
                                        }

                                        LabelProxy lblSupportButtonPercentage = factory.Create<LabelProxy>(string.Format("{0}@lblSupportButtonPercentage", Name));
                                        // The percentage label shows the current support strength.
                                        lblSupportButtonPercentage.Text = Localization.TranslateFormat("XPercent", iCurrentSupportPercentage.ToString());

                                        // The sendable counter shows only when at least one point
                                        // can still be sent.
                                        bool bSupportButtonSendAvailable = bShowSupportButton && iCurrentSupportSendable > 0;
                                        SwitchProxy swtSupportButtonSendableVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtSupportButtonSendableVisible", Name));
                                        swtSupportButtonSendableVisible.CurrentIndex = bSupportButtonSendAvailable ? 1 : 0;

                                        LabelProxy lblSupportButtonSendable = factory.Create<LabelProxy>(string.Format("{0}@lblSupportButtonSendable", Name));
                                        lblSupportButtonSendable.Text = iCurrentSupportSendable.ToString();

                                        SwitchProxy swtSupportButtonCheckmarkVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtSupportButtonCheckmarkVisible", Name));
                                        swtSupportButtonCheckmarkVisible.CurrentIndex = bSupportButtonCheckmarkVisible ? 1 : 0;

                                        SwitchProxy swtSupportButtonCheckmarkType = factory.Create<SwitchProxy>(string.Format("{0}@swtSupportButtonCheckmarkType", Name));
                                        swtSupportButtonCheckmarkType.CurrentIndex = iSwtSupportButtonCheckmarkTypeIndex;
                                    }
                                    else
                                    {
                                        swtSupport.CurrentIndex = 0;
                                    }
                                });
                    }
                }
            }
        }

        /// <summary>
        /// Switch index 1 shows the exit button that returns to the own base after a replay.
        /// </summary>
        public void UpdateExitFromReplayButton()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        SwitchProxy swtExitFromCombatReplay = factory.Create<SwitchProxy>(Name + "@swtExitFromCombatReplay");
                        // Index 1 when ReturnToOwnBaseAfterCombatReplay is set, index 0 otherwise.
                        swtExitFromCombatReplay.CurrentIndex = ReturnToOwnBaseAfterCombatReplay ? 1 : 0;
                    });
        }

        /// <summary>
        /// The coolant bar shows only while the player's coolant delta is positive; with no player
        /// it is hidden.
        /// </summary>
        void UpdateCoolantResourceBarVisibility()
        {
            if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.CoolantResourceDelta > 0)
            {
                SetSingleResourceBarVisible(EResourceType.Coolant, true);
            }
            else
            {
                SetSingleResourceBarVisible(EResourceType.Coolant, false);
            }
        }

        /// <summary>
        /// Refreshes everything that depends on the own player: the target, support, coolant,
        /// buttons, scans, alliance, badge and messenger permissions. It then re-runs the mode
        /// layout. FTUE camp progress is refreshed only up to
        /// S2_AfterDefeatAllSteelCampsAndBossCamp1.
        /// </summary>
        private void OnPlayerChanged(ChangeReason _reason)
        {
            UpdateAttackTarget();
            UpdateSupportButton();
            UpdateCoolantResourceBarVisibility();
            CheckButtonVisibility();
            UpdateFreeScansCount();

            // The alliance is recomputed the same way as in Open, so joining or leaving an
            // alliance takes effect here.
            if (DataManager.World != null && DataManager.OwnPlayer != null && DataManager.OwnPlayer.AllianceId > 0)
            {
                m_AllianceOfViewingPlayer = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
            }
            else
            {
                m_AllianceOfViewingPlayer = null;
            }
            if (m_bOwnPlayerBadge)
            {
                UpdateOwnPlayerBadge();
            }

            // The messenger permissions follow the player's FTUE unlocks and alliance feature.
            Application.Instance.Messenger.CanReceiveMessagesEnabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton);
            Application.Instance.Messenger.CanJoinCreateAlliancesEnabled = DataManager.OwnPlayer.HasAllianceFeatureUnlocked();
            Application.Instance.Messenger.CanShowOtherPlayers = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.PlayerInfoScreenButtonsExceptAlliance);
            // Re-applies the view group and resource bar visibility for the current mode.
            OnModeChanged();

            if (DataManager.OwnPlayer.FTUEProgress <= (int)EFTUEProgress.S2_AfterDefeatAllSteelCampsAndBossCamp1)
            {
                UpdateFTUECampsProgress();
            }
        }

        /// <summary>
        /// A change on the own main base refreshes the power level, the free scan count and the own
        /// badge if it is shown.
        /// </summary>
        private void OnPlayerBaseChanged(ChangeReason _reason)
        {
            m_PowerLevelContainer.UpdateBaseChanged();
            UpdateFreeScansCount();

            if (m_bOwnPlayerBadge)
            {
                UpdateOwnPlayerBadge();
            }
        }
        /// <summary>
        /// Tracks attacks on the own base. On a new attack the flag is set first, so following
        /// ticks do not request again, and the combat details are fetched asynchronously. When the
        /// base no longer reports an attack, the banner and attacker ids are cleared. A failed
        /// request leaves the flag set, so there is no retry until IncomingAttackId returns to 0.
        /// </summary>
        private void CheckIncomingAttacks()
        {
            if (m_Base != null)
            {
                if (m_Base.IncomingAttackId > 0 && !m_bIsAttackerNameSet)
                {
                        m_bIsAttackerNameSet = true;
                    // GameStateCommand takes a begin delegate that starts the channel call and an
                    // end delegate that receives the result.
                    DataManager.GameStateCommand(
                        (ar) =>
                            {
                                DataManager.GameStateChannel.BeginGetCombatInformation(m_Base.IncomingAttackId, ar, null);
                            },
                        (ar) =>
                            {
                                SpectateCombatResult result = DataManager.GameStateChannel.EndGetCombatInformation(ar);
                                int iCmdResult = (int)result.CommandResult;

                                if(iCmdResult == (int)GameStateServer.ECommandResult.CommandResult_Ok)
                                {
                                    string attackerPlayername = result.AttackerPlayerName;
                                    // NPC attackers are shown with the translated NPC faction name
                                    // instead of a player name.
                                    if (m_Base.IncomingAttackIsNPC)
                                    {
                                        attackerPlayername = Localization.Translate("npcFaction");
                                    }

                                    m_sCurrentAttackerName = attackerPlayername;
                                    m_bIsAttackerNameSet = true;

                                    // The serialized combat setup gives the attacker's base and
                                    // player ids used when lblAttackInfo is clicked.
                                    CombatSetup combatSetup = CombatSetup.Deserialize(result.CombatState.CombatSetup);
                                    m_iAttackerBaseId = combatSetup.AttackerBaseId;
                                    m_iAttackerPlayerId = combatSetup.AttackerPlayerId;

                                    NuiManager.Instance.SendUpdate(
                                        factory =>
                                            {
                                                LabelProxy lblAttackInfo = factory.Create<LabelProxy>(Name + "@lblAttackInfo");
                                                lblAttackInfo.Text = Localization.TranslateFormat("AttackInfo", attackerPlayername);

                                                // Index 1 shows the "base is attacked" banner.
                                                SwitchProxy swtBaseIsAttacked = factory.Create<SwitchProxy>(Name + "@swtBaseIsAttacked");
                                                swtBaseIsAttacked.CurrentIndex = 1;
                                            });
                                }
                            });
                }
                else if (m_Base.IncomingAttackId == 0 && m_bIsAttackerNameSet)
                {
                    NuiManager.Instance.SendUpdate(
                        factory =>
                            {
                                LabelProxy lblAttackInfo = factory.Create<LabelProxy>(Name + "@lblAttackInfo");
                                lblAttackInfo.Text = string.Empty;

                                SwitchProxy swtBaseIsAttacked = factory.Create<SwitchProxy>(Name + "@swtBaseIsAttacked");
                                swtBaseIsAttacked.CurrentIndex = 0;
                            });
                    m_bIsAttackerNameSet = false;
                    m_iAttackerBaseId = -1;
                    m_iAttackerPlayerId = -1;
                }
            }
        }

        /// <summary>
        /// Switch index 1 shows the collect-reward control while the player has at least one
        /// support reward.
        /// </summary>
        private void CheckCollectSupportReward()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        SwitchProxy swtCollectSupportReward = factory.Create<SwitchProxy>(Name + "@swtCollectSupportReward");
                        swtCollectSupportReward.CurrentIndex = DataManager.OwnPlayer.AllSupportRewards.Count() > 0 ? 1 : 0;
                    });
        }

        /// <summary>
        /// Shows the cheat pie when a permitted drag begins.
        /// </summary>
        private void OnBeginDrag(EventProperties _eventProperties)
        {
            if (CanDragCheatWindowOpen(_eventProperties))
            {
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            SwitchProxy swtCheatPieVisible = factory.Create<SwitchProxy>(Name + "@swtCheatPieVisible");
                            swtCheatPieVisible.CurrentIndex = 1;
                        });
            }
        }

        /// <summary>
        /// Hides the cheat pie when the drag ends.
        /// </summary>
        private void OnEndDrag(EventProperties _eventProperties)
        {
            if (CanDragCheatWindowOpen(_eventProperties))
            {
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            SwitchProxy swtCheatPieVisible = factory.Create<SwitchProxy>(Name + "@swtCheatPieVisible");
                            swtCheatPieVisible.CurrentIndex = 0;
                        });
            }
        }

        /// <summary>
        /// Fills the cheat pie as the pointer moves right; reaching half the screen width opens the
        /// cheat window. Example: width 1280 and x 320 give 320/640 = 0.5, so the slider shows 500
        /// of 1000; any x at or beyond 640 clamps to 1.
        /// </summary>
        private void OnDragged(EventProperties _eventProperties)
        {
            if (CanDragCheatWindowOpen(_eventProperties))
            {
                float fScreenWidth = Application.Instance.ViewportWidth;
                var data = (MouseEventData) _eventProperties.Data;
                float fX = data.X;

                float fVal = fX / (fScreenWidth / 2);
                fVal = Math.Min(fVal, 1.0f); // clamp to 1

                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            SliderProxy lSldCheatPie = factory.Create<SliderProxy>(Name + "@sldCheatPie");
                            lSldCheatPie.Value = (int)(1000 * fVal);
                            lSldCheatPie.Maximum = 1000;
                        });

                // The pie is hidden before the cheat window opens.
                if (fVal == 1.0f)
                {
                    NuiManager.Instance.SendUpdate(
                        factory =>
                            {
                                SwitchProxy lSwtCheatPieVisible = factory.Create<SwitchProxy>(Name + "@swtCheatPieVisible");
                                lSwtCheatPieVisible.CurrentIndex = 0;
                            });
                    UI.OpenCheatWindow();
                }
            }
        }

        /// <summary>
        /// Allowed only with global cheats enabled. The drag must start on btnPlayerName, or during
        /// a combat replay on an element whose path contains wndSwitchViewButton.
        /// </summary>
        private bool CanDragCheatWindowOpen(EventProperties _eventProperties)
        {
            return DataManager.GlobalCheatsEnabled &&
                     (_eventProperties.SourceName == "btnPlayerName" ||
                         (Application.Instance.CurrentViewType == EViewType.Combat &&
                          Application.Instance.CombatView.CombatMode == ECombatMode.Replay &&
                          _eventProperties.SourcePath.Contains("wndSwitchViewButton")));
        }

        /// <summary>
        /// Routes a click by source name. Clicks inside the inventory window go to it first and
        /// never reach the switch below.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnButtonClicked_Old(_eventProperties);
                return;
            }
            // Inventory.
            if (_eventProperties.SourcePath.Contains(".wndInventory."))
            {
                UI.InventoryWindow.OnControlClicked(_eventProperties);
                return;
            }

            Application app = Application.Instance;

            switch (_eventProperties.SourceName)
            {
                case "btnStarterPack":
                    {
                        UI.OpenStarterPackWindow();
                        break;
                    }
                // Switch-view cycles between views. Region goes to the own base (or to spectating
                // if the base is under attack). Base goes to region and hides the military
                // buttons. Combat stops spectating if needed and goes to region. Continent and
                // World do nothing.
                case "btnSwitchView":
                    // switch views back / forward between base, continent, etc.
                    switch (app.CurrentViewType)
                    {
                        case EViewType.Continent:
                        case EViewType.World:
                            break;
                        case EViewType.Region:
                            SwitchToOwnBaseView();
                            break;
                        case EViewType.Base:
                            if (app.BaseView.Mode == EBaseViewMode.Scout)
                            {
                                // Leaving a scouted base logs the scout event with "region".
                                app.BaseView.GenerateScoutEvent("region");
                            }

                            app.SwitchToView(EViewType.Region, null, null, null);
                            HideMilitaryButton(true);
                            HideMilitaryButton(false);
                            break;
                        case EViewType.Combat:
                            if (app.CombatView.CombatMode == ECombatMode.Spectate)
                            {
                                app.CombatView.CombatController.StopSpectatingCombat();
                            }

                            app.SwitchToView(EViewType.Region, null, null, null);
                            break;
                    }
                    break;

                case "btnScoutFTUECamp":
                    {
                        // The first entry's Item1 is the target camp id. FirstOrDefault gives 0
                        // when the list is empty, and that 0 is then passed as the base id.
                        List<Tuple<long, int>> listReconCamps = DataManager.OwnPlayer.GetNextFTUECamps(20, 1, EAvmRegionObjectType.Any, 0, 30, 0, EResourceType.None, false, ERegionObjectCheckDirection.Any); // ok

                        long iTargetBaseId;
                        iTargetBaseId = listReconCamps.ConvertAll(_el => _el.Item1).FirstOrDefault();

                        Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.Scout, iTargetBaseId, ETargetType.NPCBase));
                        break;
                    }

                case "btnBackToBase":
                    {
                        // swicht back to own base
                        Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, DataManager.OwnPlayer.MainBase, ETargetType.PlayerBase));
                        break;
                    }

                case "btnRetreatCombat":
                    {
                            // Retreat is handled only in attack mode; other combat modes ignore
                            // the click.
                            if (app.CombatView.CombatMode == ECombatMode.Attack)
                            {
                                app.CombatView.UI.OnRetreatButtonClicked();
                            }
                        }
                        break;

                case "btnSpectate":
                    {
                        app.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, m_Base.Id, ETargetType.PlayerBase));
                        break;
                    }

                case "btnOpenShop":
                    {
                        // switch to premium currency shop
                        app.BaseView.UI.CloseAllContextWindows(false);
                        app.BaseView.SelectedEntity = null;
                        app.BaseView.UI.OpenShopWindow();
                        break;
                    }

                case "btnAttack":
                    {
                        // Clicks act only when nothing blocks the attack, and only in the base
                        // view's scout mode. Any blocking reason is shown as red fading text.
                        if (string.IsNullOrEmpty(m_sAttackBlockedReason))
                        {
                            EViewType nextMode = app.CurrentViewType;
                            switch (nextMode)
                            {
                                case EViewType.Base: // own base view
                                    switch (app.BaseView.Mode)
                                    {
                                        case EBaseViewMode.Scout: // scout base view
                                            // Once the region button is unlocked, the attack needs
                                            // loaded target data and goes through the confirmation
                                            // window, which calls AttackBase. Before that,
                                            // AttackBase runs directly.
                                            if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                                            {
                                                if (DataRetrieved())
                                                {
                                                    app.MainUI.AttackOrOpenAttackConfirmationWindow(m_AllianceOfViewingPlayer, m_TargetPlayerState, m_TargetNPCBaseState, AttackBase);
                                                }
                                            }
                                            else
                                            {
                                                AttackBase();
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            app.MainUI.ShowFadingErrorText(m_sAttackBlockedReason, "CodeRed");
                        }
                        break;
                    }
                case "btnSlideOutWindow":
                    {
                        // The first path match picks the tooltip. Resource bars are checked before
                        // the points windows.
                        if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceGrinding"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceGrindingToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceProgression"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceProgressionToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceSpeedUp"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceSpeedUpToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCurrency"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceCurrencyToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCoolant"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceCoolantToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("wndCommandPoints"))
                        {
                            ResourceTooltipManager.HandlePointsTooltipClick(".CommandPoints.PointsToolTip");
                        }
                        else if (_eventProperties.SourcePath.Contains("wndSupportPoints"))
                        {
                            ResourceTooltipManager.HandlePointsTooltipClick(".SupportPoints.PointsToolTip");
                        }
                        break;
                    }

                case "btnGlobalOptions":
                    {
                        UI.OpenGlobalOptionsWindow();
                        break;
                    }

                case "btnAchievements":
                    {
                        UI.OpenAchievementsWindow();
                        break;
                    }

                case "btnOpenTechLevelWindow":
                    {
                        UI.OpenTechLevelWindow();
                        break;
                    }

                // The badge click opens the info for whoever the badge shows. The own badge opens
                // the own player's info. In combat the defender's info opens, unless the player is
                // attacking. Otherwise the scouted player or NPC base info opens.
                case "btnPlayerName":
                    {
                        // on own player base map
                        if (m_bOwnPlayerBadge && DataManager.OwnPlayer != null)
                        {
                            app.RegionView.UI.OpenBaseInformationFromPlayer(DataManager.OwnPlayer.PlayerId, null);
                        }
                        // when spectating a combat on a foreign player base (or fort), clicking the name plate should open the players villa
                        else if (app.CurrentViewType == EViewType.Combat)
                        {
                            if (app.CombatView.CombatController != null)
                            {
                                // While the player is attacking, the badge click does nothing.
                                if (app.CombatView.CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId &&
                                    app.CombatView.CombatMode == ECombatMode.Attack)
                                {
                                    break;
                                }

                                // A defending player base opens player info; any other defender
                                // type opens the outpost window by base id.
                                if (app.CombatView.CurrentBaseType == CombatSetup.ETargetType.PlayerBase)
                                {
                                    app.RegionView.UI.OpenBaseInformationFromPlayer(app.CombatView.CombatController.Simulation.Setup.DefenderPlayerId, null);
                                }
                                else
                                {
                                    app.RegionView.UI.OutpostInformationWindow.Open(app.CombatView.CombatController.Simulation.Setup.DefenderBaseId);
                                }
                            }
                        }
                            // when browsing any other base
                        else if (m_TargetPlayerState != null)
                        {
                            app.RegionView.UI.OpenBaseInformationFromPlayer(m_TargetPlayerState.PlayerId, null);
                        }
                        else if (m_TargetNPCBaseState != null)
                        {
                            app.RegionView.UI.OutpostInformationWindow.Open(m_TargetNPCBaseState.Id);
                        }
                        break;
                    }

                case "btnRegionView":
                    {
                        app.SwitchToView(EViewType.Region, null, null, null);
                        break;
                    }

                case "btnBaseView":
                    {
                        SwitchToOwnBaseView();
                        break;
                    }
                case "btnPremiumCurrencyShop":
                    {
                        UI.OpenPremiumCurrencyShopWindow();
                        break;
                    }

                case "btnSupportBase":
                    {
                        app.BaseView.UI.OpenSupportMenuWindow(app.BaseView.CurrentBaseId, app.BaseView.CurrentBaseType);
                        UpdateSupportButton(); // update the button, so that support has been given immediately---dont wait for server reply
                        break;
                    }

                case "btnSupportRewardNext":
                    {
                        OnClickBtnSupportRewardNext();
                        break;
                    }

                case "btnSupportRewardCollectAll":
                    {
                        OnClickBtnSupportRewardCollectAll();
                        break;
                    }

                case "btnSpeedUp":
                case "btnStartProduction":
                    {
                        // A source path containing "SupportPoints" marks the support (defense)
                        // button; anything else is the command points button.
                        bool isSupportButton = _eventProperties.SourcePath.Contains("SupportPoints");
                            OnMilitaryButtonClicked(_eventProperties.SourceName, isSupportButton);
                            break;
                        }

                case "btnHPBoost":
                    {
                        // The tooltip uses the rounded values cached by UpdateDefenderInfo.
                        Application.Instance.MainUI.OpenHPBoostToolTip(m_iTargetHPBoost, m_iTargetHPBoostMin, false);
                        break;
                    }

                case "btnProtection":
                    {
                        Application.Instance.MainUI.OpenProtectionTooltip(m_bTargetProtected, m_iTargetProtectionEndStep, false);
                        break;
                    }

                case "btnAllianceInfo":
                    {
                        // Players with an alliance see its info; others get the join/create
                        // window.
                        if (DataManager.OwnPlayer.AllianceId > 0)
                        {
                            app.MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId, null);
                        }
                        else
                        {
                            app.MainUI.OpenAllianceJoinCreateWindow(null);
                        }
                        break;
                    }
                case "btnConstructionCraneShop":
                    {
                        UI.OpenConstructionCraneShopWindow();
                        break;
                    }
                case "btnInventory":
                    {
                        OnClickBtnInventory();
                        break;
                    }
                case "btnRecon":
                    {
                            Application.Instance.RegionView.UI.OpenReconWindow();
                            break;
                        }
            }
        }

        /// <summary>
        /// Holding the accelerate button speeds up combat. The press time is recorded for the tap
        /// check on release and the combat frame animation plays track 0.
        /// </summary>
        private void OnButtonPressed(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnAccelerateCombat")
            {
                m_AccelerateCombatCheckTime = DateTime.UtcNow;
                Application.Instance.CombatView.AccelerateCombat = true;
                NuiManager.Instance.SendUpdate(
                    _factory =>
                    {
                        var aniCombatFrame = _factory.Create<AnimationProxy>(Name, "aniCombatFrame@");
                        aniCombatFrame.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.Custom0End };
                    });
            }
        }

        /// <summary>
        /// Toggles the inventory window. In attack mode any item placement in progress is stopped
        /// so it does not continue behind the toggled window.
        /// </summary>
        private void OnClickBtnInventory()
        {
            UI.InventoryWindowIsOpen = !UI.InventoryWindowIsOpen;
            CombatView combatView = Application.Instance.CombatView;
            if (combatView.CombatMode == ECombatMode.Attack)
            {
                combatView.StopConsumableItemPlacement();
            }
        }

        /// <summary>
        /// Explains why a disabled control cannot be used. The guide force-click message takes
        /// precedence; inventory controls go to the inventory window; three buttons have their own
        /// messages; other controls are ignored.
        /// </summary>
        private void OnControlDisabledClick(EventProperties _eventProperties)
        {
            if (IsUnderGuideForceClick)
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorFollowGuide"), "CodeRed");
                return;
            }

            // Inventory.
            if (_eventProperties.SourcePath.Contains(".wndInventory."))
            {
                UI.InventoryWindow.OnControlDisabledClicked(_eventProperties);
                return;
            }

            if (_eventProperties.SourceName.Equals("btnScoutFTUECamp"))
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorFollowGuide"), "CodeRed");
                return;
            }

            if (_eventProperties.SourceName.Equals("btnRecon"))
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorReconButtonUnlockedAfterDefeatingVeteranBase"), "CodeRed");
                return;
            }

            if (_eventProperties.SourceName.Equals("btnSwitchView"))
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
                return;
            }
        }

        /// <summary>
        /// Releasing the accelerate button stops acceleration and plays the frame's track 1. A
        /// release within 400 ms also plays the bubble hint, e.g. 250 ms does and 600 ms does not.
        /// </summary>
        void OnButtonReleased(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnAccelerateCombat")
            {
                var delta = DateTime.UtcNow - m_AccelerateCombatCheckTime;
                if (delta.TotalMilliseconds < 400)
                {
                    NuiManager.Instance.SendUpdate(
                        _factory =>
                        {
                            var aniAccelerateBubble = _factory.Create<AnimationProxy>(Name, "aniAccelerateBubble@");
                            aniAccelerateBubble.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom1Begin, NextTrack = EAnimationTrack.Custom1End };
                        });
                }
                Application.Instance.CombatView.AccelerateCombat = false;

                NuiManager.Instance.SendUpdate(
                    _factory =>
                    {
                        var aniCombatFrame = _factory.Create<AnimationProxy>(Name, "aniCombatFrame@");
                        aniCombatFrame.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom1Begin, NextTrack = EAnimationTrack.Custom1End };
                    });
            }
        }

        /// <summary>
        /// Handles pointer or touch release. Inside the crane group it opens a tooltip placed
        /// relative to the window centre, e.g. centre (640,360) and tap (100,650) give (-540,290).
        /// Otherwise the attack button shows its block reason and the attack label opens the
        /// attacker's base. In attack combat the release position is always forwarded to the combat
        /// view as well.
        /// </summary>
        private void OnInputDeviceUp(EventProperties _eventProperties)
        {
            if (_eventProperties.SourcePath.Contains(".grpFreeConstructionCranes"))
            {
                var data = (MouseEventData) _eventProperties.Data;
                int fX = data.X - (int) m_Rect.Center.X;
                int fY = data.Y - (int) m_Rect.Center.Y;

                // The tooltip body is the owned-crane count and the description, separated by two
                // [br] line breaks.
                string description = string.Format("{0}[br][br]{1}", Localization.TranslateFormat("TT Cranes owned:", DataManager.OwnPlayer.ParallelBuildCountMax),
                    Localization.Translate("TT Free Construction Cranes Description"));
                Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, fX, fY,
                    Localization.Translate("TT Free Construction Cranes Headline"), description, EBasicToolTipPosition.BottomLeft);
            }
            else
            {
                switch (_eventProperties.SourceName)
                {
                    case "btnAttack":
                        {
                            if (!string.IsNullOrEmpty(m_sAttackBlockedReason))
                            {
                                Application.Instance.MainUI.ShowFadingErrorText(m_sAttackBlockedReason, "CodeRed");
                            }
                            break;
                        }

                    case "lblAttackInfo":
                        {
                            // Needs both ids, so it works only after CheckIncomingAttacks has
                            // resolved the attack.
                            if (m_iAttackerBaseId > 0 && m_iAttackerPlayerId > 0)
                            {
                                Application.Instance.RegionView.UI.BaseInformationWindow.Open(m_iAttackerBaseId);
                            }
                            break;
                        }
                }
            }

            // Runs for every release, including ones handled above, so combat placement still
            // receives the position.
            if (Application.Instance.CurrentViewType == EViewType.Combat)
            {
                CombatView cv = Application.Instance.CombatView;
                if (cv.CombatMode == ECombatMode.Attack)
                {
                    var data = (MouseEventData) _eventProperties.Data;
                    cv.OnMainWindowInputDeviceUp(new Vector2(data.X, data.Y));
                }
            }
        }

        /// <summary>
        /// Recomputes the cost and, if the player has less speedup resource than the cost, asks for
        /// confirmation first. The combat view opens only when the confirmation returns true.
        /// </summary>
        private void AttackBase()
        {
            if (DataManager.OwnPlayer != null)
            {
                UpdateAttackCosts();

                double fPlayerSpeedupResource = DataManager.OwnPlayer.GetResourceCount(EResourceType.SpeedupResource);

                if (fPlayerSpeedupResource < m_CurrentAttackCost)
                {
                    Application.Instance.BaseView.UI.OpenAttackBaseMissingResourcesConfirmationWindow(m_CurrentAttackCost,
                        bActionResult =>
                            {
                                if (bActionResult)
                                {
                                    SwitchToAttackView();
                                }
                            });
                }
                else
                {
                    SwitchToAttackView();
                }
            }
        }

        /// <summary>
        /// Starts the attack on the base shown in the base view. A scouted base logs the "attack"
        /// scout event, and the attack sound plays before the view switches.
        /// </summary>
        private void SwitchToAttackView()
        {
            if (Application.Instance.CurrentViewType == EViewType.Base && Application.Instance.BaseView.Mode == EBaseViewMode.Scout)
            {
                Application.Instance.BaseView.GenerateScoutEvent("attack");
            }

            Application.Instance.PlaySoundOnce(AudioEvents.ui_region_attack);
            Application.Instance.SwitchToView(EViewType.Combat,
                new CombatViewParameter(ECombatMode.Attack, Application.Instance.BaseView.CurrentBaseId, Application.Instance.BaseView.CurrentBaseType));
        }

        /// <summary>
        /// Converts each reported local rectangle to screen space with Matrix3x2.TransformRect and
        /// the node-to-screen matrix. The first branches record the window rectangle and icon
        /// centres. The switch at the end runs for every event and updates the restriction area of
        /// any tracked window.
        /// </summary>
        private void OnSizeChanged(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnSizeChanged_Old(_eventProperties);
                return;
            }
            if (_eventProperties.SourcePath.Contains(".wndInventory."))
            {
                UI.InventoryWindow.OnSizeChanged(_eventProperties);
            }
            else if (_eventProperties.SourceName == Name)
            {
                var eventData = (WindowSizeEventData) _eventProperties.Data;
                m_Rect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
            }
            else if (_eventProperties.SourceName == "wndIcon")
            {
                var eventData = (WindowSizeEventData) _eventProperties.Data;
                BoundingRect screenRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);

                // The first path match wins, so the specific filling bar names are checked before
                // the broader SupportPoints and CommandPoints substrings.
                if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceGrinding"))
                {
                    m_ResourceIconScreenPosition[EResourceType.GrindResource] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceProgression"))
                {
                    m_ResourceIconScreenPosition[EResourceType.ProgressResource] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceSpeedUp"))
                {
                    m_ResourceIconScreenPosition[EResourceType.SpeedupResource] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCurrency"))
                {
                    m_ResourceIconScreenPosition[EResourceType.Premium] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCoolant"))
                {
                    m_ResourceIconScreenPosition[EResourceType.Coolant] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("SupportPoints"))
                {
                    m_ResourceIconScreenPosition[EResourceType.SupportPoints] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("CommandPoints"))
                {
                    m_ResourceIconScreenPosition[EResourceType.CommandPoints] = screenRect.Center;
                }
            }
            else if (_eventProperties.SourceName == "wndPlayerBarLevel")
            {
                // The player level widget centre doubles as the XP icon position.
                var eventData = (WindowSizeEventData) _eventProperties.Data;
                BoundingRect screenRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
                m_ResourceIconScreenPosition[EResourceType.XP] = screenRect.Center;
                m_PlayerBarLevelScreenPosition = screenRect.Center;
            }

            switch (_eventProperties.SourceName)
            {
                case "wndPlayerBar":
                case "wndResourceBar":
                case "wndButtonBottomRight":
                case "wndSupportPoints":
                case "wndCommandPoints":
                case "wndBottomPoints":
                case "wndLowerLeftButtons": // Attached to screen-space collision.
                case "wndInventoryButtonVisible": // Attached to screen-space collision.
                    var eventData = (WindowSizeEventData) _eventProperties.Data;
                    BoundingRect screenRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
                    // An unchanged rectangle leaves the restriction areas untouched.
                    ChangeUIScreenRestrictionAreaSize(_eventProperties.SourceName, screenRect);
                    break;
            }
        }

        /// <summary>
        /// While the own base is under attack this opens the spectate view instead of the base.
        /// Otherwise it opens the own base and refreshes the own badge.
        /// </summary>
        void SwitchToOwnBaseView()
        {
            if (m_Base != null && m_Base.IncomingAttackId > 0)
            {
                Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, m_Base.Id, ETargetType.PlayerBase));
            }
            else
            {
                Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, DataManager.OwnPlayer.MainBase, ETargetType.PlayerBase, false));
                UpdateOwnPlayerBadge();
            }
        }

        /// <summary>
        /// Speeds up or starts production on the command or support points container. After a
        /// speed-up in the scout view the attack button is re-evaluated, since the
        /// missing-command-points reason may no longer hold.
        /// </summary>
        private void OnMilitaryButtonClicked(string _sourceName, bool _bIsDefense)
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            GameState.IBase mainBase = ownPlayer.GetBase(ownPlayer.MainBase);
            EResourceType eType = _bIsDefense ? EResourceType.SupportPoints : EResourceType.CommandPoints;
            var lResourceInfo = ownPlayer.GetResourceInfo(eType);

            var lResourceValue = lResourceInfo.Value;
            double lResourcesMax;
            if (eType == EResourceType.SupportPoints)
            {
                lResourcesMax = DataManager.OwnPlayer.SupportPointResourceMaxStorage;
            }
            else
            {
                lResourcesMax = DataManager.OwnPlayer.CommandPointResourceMaxStorage;
            }

            // The cast relies on both points entries being PointsContainerBottom.
            PointsContainerBottom container = (PointsContainerBottom) m_dResourceToDisplayInfo[eType];

            switch (_sourceName)
            {
                case "btnSpeedUp":
                    {
                        container.FinishProduction(() =>
                        {
                            if (Application.Instance.CurrentViewType == EViewType.Base && Application.Instance.BaseView.Mode == EBaseViewMode.Scout)
                            {
                                UpdateScoutViewAttackButtonState();
                            }
                        });
                        break;
                    }
                case "btnStartProduction":
                    {
                        container.StartProduction();
                        break;
                    }
            }
        }

        private void OnClickBtnSupportRewardNext()
        {
            Application.Instance.RegionView.UI.FocusNearestSupportMarker();
        }

        private void OnClickBtnSupportRewardCollectAll()
        {
            Application.Instance.RegionView.UI.CollectAllSupportRewards();
        }

        /// <summary>
        /// Recomputes which HUD buttons are visible for the current view, mode and FTUE unlocks,
        /// sends them in one update, and then re-runs the unlock check. With bViewChanged set it
        /// also enables or disables the switch-view button.
        /// </summary>
        private void CheckButtonVisibility(bool bViewChanged = false)
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer != null)
            {
                GameState.IBase mainBase = ownPlayer.GetMainBase();

                Application app = Application.Instance;
                EViewType currentViewType = app.CurrentViewType;
                EBaseViewMode baseViewMode = app.BaseView.Mode;
                ECombatMode combatMode = app.CombatView.CombatMode;

                // Combat counts as "scout or visit" here, so the achievement and alliance buttons
                // are hidden during combat too.
                bool isOnScoutOrVisitBase = (currentViewType == EViewType.Base &&
                                               (baseViewMode == EBaseViewMode.Scout || baseViewMode == EBaseViewMode.VisitBase)) ||
                                              currentViewType == EViewType.Combat;

                bool bAchievementButtonVisible = (!isOnScoutOrVisitBase) &&
                                                  ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.AchievementButton);

                bool bAllianceInfoButtonVisible = ownPlayer.HasAllianceFeatureUnlocked() && (!isOnScoutOrVisitBase) &&
                                                    (app.BaseView.CurrentBaseType != ETargetType.OwnFort);

                // The accelerate-combat switch follows the achievement button unlock.
                bool bAccelerateButtonVisible = ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.AchievementButton);

                FreeBuildingCranesVisible =
                    (currentViewType == EViewType.Region || (currentViewType == EViewType.Base && baseViewMode == EBaseViewMode.OwnBase)) &&
                    ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.FreeConstructionCranes);

                WndStarterPackButtonVisible = (currentViewType == EViewType.Base && baseViewMode == EBaseViewMode.OwnBase &&
                                               Application.Instance.ClientPremiumCurrencyShop.IsStarterPackOfferAvailable());

                // && binds tighter than ||, so the inner part reads (base and scout) or (combat
                // and attack); region needs no mode.
                WndInventoryButtonVisible =
                    (currentViewType == EViewType.Region ||
                     (currentViewType == EViewType.Base && baseViewMode == EBaseViewMode.Scout ||
                      currentViewType == EViewType.Combat && combatMode == ECombatMode.Attack)) &&
                    ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.Inventory);

                // Recon is enabled only at S4_AfterRaidConsumable progress or once FTUE is complete.
                m_bReconButtonEnabled = ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ConsumableSystem) &&
                                        (ownPlayer.FTUEProgress == (int) EFTUEProgress.S4_AfterRaidConsumable ||
                                         ownPlayer.FTUEProgress >= (int) EFTUEProgress.FTUEComplete);

                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            // achievement button
                            if (bAchievementButtonVisible)
                            {
                                m_AchievementButton.ShowButton(factory);
                            }
                            else
                            {
                                m_AchievementButton.HideButton(factory);
                            }

                            // alliance button
                            SwitchProxy swtAllianceButtonVisible = factory.Create<SwitchProxy>(Name + ".swtAllianceButtonVisible@");
                            swtAllianceButtonVisible.CurrentIndex = bAllianceInfoButtonVisible ? 1 : 0;

                            // accelerateCombat button
                            SwitchProxy _swtAccelerateCombat = factory.Create<SwitchProxy>(Name, "swtAccelerateCombat@");
                            _swtAccelerateCombat.CurrentIndex = bAccelerateButtonVisible ? 1 : 0;

                            ButtonProxy btnRecon = factory.Create<ButtonProxy>(Name + ".btnRecon@");
                            btnRecon.Enabled = m_bReconButtonEnabled;

                            if (bViewChanged)
                            {
                                // Disabled only while spectating before the region button is
                                // unlocked.
                                bool bSwitchViewButtonEnabled = (currentViewType == EViewType.Combat && combatMode == ECombatMode.Spectate &&
                                                                  !DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                                                                    ? false
                                                                    : true;
                                ButtonProxy btnSwitchView = factory.Create<ButtonProxy>(Name + ".btnSwitchView@");
                                btnSwitchView.Enabled = bSwitchViewButtonEnabled;
                            }
                        });

                // Runs after the visibility update so unlocked elements are shown or hidden in the
                // same pass.
                TryCheckUIUnlocks();
            }
        }

        /// <summary>
        /// Re-sends unlock states until the FTUE is finished and the cached progress has reached
        /// FTUEComplete; after that this part is skipped. The messenger visibility is refreshed on
        /// every call.
        /// </summary>
        private void TryCheckUIUnlocks()
        {
            // only check unlocks if this window is opened, else a registered change later is needed
            if (IsOpen && DataManager.OwnPlayer != null)
            {
                if (!DataManager.OwnPlayer.HasFTUECompleted() || m_eCurrentPlayerProgress != EFTUEProgress.FTUEComplete)
                {
                    m_eCurrentPlayerProgress = (EFTUEProgress)DataManager.OwnPlayer.FTUEProgress;

                    NuiManager.Instance.SendUpdate(
                        factory =>
                            {
                                foreach (var keyvalue in m_dUnlockableWindows)
                                {
                                    // Checked again inside the callback, since the window or
                                    // player may have changed by the time the update runs.
                                    if (IsOpen && DataManager.OwnPlayer != null)
                                    {
                                        WindowProxy lUnlockWindow = factory.Create<WindowProxy>(Name + keyvalue.Key);
                                        lUnlockWindow.IsOpened = (DataManager.OwnPlayer.HasFTUEComponentUnlocked(keyvalue.Value));
                                    }
                                }

                                foreach (var keyvalue in m_dUnlockableSwitches)
                                {
                                    if (IsOpen && DataManager.OwnPlayer != null)
                                    {
                                        var lUnlockSwitch = factory.Create<SwitchProxy>(Name + keyvalue.Key);
                                        lUnlockSwitch.CurrentIndex = (DataManager.OwnPlayer.HasFTUEComponentUnlocked(keyvalue.Value) ? 1 : 0);
                                    }
                                }
                            });
                }
            }
            UpdateMessengerButtonVisibility();
        }

        /// <summary>
        /// The messenger slider shows once it is unlocked, but not while a card shop or the
        /// achievement guide is open, unless the messenger itself is already open. Before unlock it
        /// stays closed.
        /// </summary>
        public void UpdateMessengerButtonVisibility()
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (!IsOpen || ownPlayer == null)
            {
                return;
            }
                                    
            Application app = Application.Instance;

            bool bMessengerVisible = true;
            if (ownPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton))
            {
                    if (!app.Messenger.IsOpen)
                {
                    if (app.AnyCardShopWindowIsOpen)
                        {
                        bMessengerVisible = false;
                    }

                    if (bMessengerVisible && UI.IsAchievementGuideWindowVisible())
                        {
                        bMessengerVisible = false;
                    }
                        }
            }
            else
            {
                bMessengerVisible = false;
            }

            if (bMessengerVisible)
            {
                app.Messenger.MessengerSliderOpen();
            }
            else
            {
                app.Messenger.MessengerSliderClose();
            }
        }

        /// <summary>
        /// Rebuilds the HUD for the new view. It re-subscribes the mode listeners, hooks the own
        /// base once, sets the view group and boost relation, then refreshes buttons, the window,
        /// the military buttons, inventory and scans. The Intro view returns before any of this.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            if (Version.UseOldVersion)
            {
                OnViewChanged_Old(sender, e);
                return;
            }
            Application app = Application.Instance;

            // remove old listeners
            app.BaseView.ModeChanged -= OnModeChanged;
            app.CombatView.ModeChanged -= OnModeChanged;

            // update player and base
            if (DataManager.OwnPlayer != null && m_Base == null)
            {
                GameState.IBase ownBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
                if (ownBase != null)
                {
                    m_Base = ownBase;
                    m_Base.OnChange += OnBaseChange;
                }
            }

            // unhighlight main button
            bool bHighlightMainButton = false;

            // reference the main window for the nui animation
            switch (app.CurrentViewType)
            {
                case EViewType.Intro:
                    return; // nothing to do here

                case EViewType.Region:
                    SetView("grpRegion");
                    WndPlayerBarVisible = true;
                    DefBoostIsEnemyTarget = false;
                    break;
                case EViewType.Base:
                    // The target is refreshed before OnModeChanged so the scout layout has current
                    // target data.
                    UpdateAttackTarget();
                    OnModeChanged();
                    if (app.BaseView.Mode == EBaseViewMode.Scout)
                    {
                        // In scout mode the boost display switches to the enemy style and the main
                        // button is highlighted.
                        DefBoostIsEnemyTarget = true;
                        bHighlightMainButton = true;
                    }
                    else if (app.BaseView.Mode == EBaseViewMode.OwnBase)
                    {
                        DefBoostIsEnemyTarget = false;
                    }
                    app.BaseView.ModeChanged += OnModeChanged;
                    break;

                case EViewType.Combat:
                    OnModeChanged(); // will call CheckButtonVisibility();
                    DefBoostIsEnemyTarget = true;
                    app.CombatView.ModeChanged += OnModeChanged;
                    if (app.CombatView.CombatMode == ECombatMode.Attack)
                    {
                        bHighlightMainButton = true;
                    }
                    break;
            }

            AchievementController.Instance.UpdateCurrentAchievement(false);
            TrySetForceClickMode();
            // Re-enables the achievement button in case an earlier force-click state disabled it.
            TrySetAchievementForceClickEnabledState(true); // Allow the use of the achievement button again, if previously disabled.

            CheckButtonVisibility(true);

            // A respawned own base opens the relocate window on any view change.
            if (m_Base != null && m_Base.IsRespawned)
            {
                app.RegionView.UI.OpenRelocateBaseWindow();
            }

            UpdateWindow();
            UpdateMilitaryInformation();

            // Item points come from the current combat controller, and the item count is
            // refreshed.
            if (WndInventoryButtonVisible)
            {
                UI.UpdateAvailableItemPoints(app.CombatView.CombatController);
                UI.InventoryAccessButton.UpdateItemAmount();
            }

            // so that the player is aware that he can attack if he can, even if no events came in
            if (bHighlightMainButton)
            {
                UI.InventoryAccessButton.PlayAnimation();
            }

            UpdateFreeScansCount();
        }

        /// <summary>
        /// Selects the swtView group for the current base or combat mode. Spectate and replay hide
        /// the resource bars and the player bar. The region view falls through with resources
        /// shown.
        /// </summary>
        void OnModeChanged()
        {
            bool bShowResources = true;

            switch (Application.Instance.CurrentViewType)
            {
                case EViewType.Base:
                    switch (Application.Instance.BaseView.Mode)
                    {
                        case EBaseViewMode.OwnBase:
                            SetView("grpBase");
                            break;
                        case EBaseViewMode.Scout:
                            SetView("grpScout");
                            break;
                        case EBaseViewMode.VisitBase:
                            SetView("grpVisitBase");
                            break;
                    }
                    break;
                case EViewType.Combat:
                    switch (Application.Instance.CombatView.CombatMode)
                    {
                        case ECombatMode.Attack:
                            SetView("grpCombat");
                            break;
                        case ECombatMode.Spectate:
                            // The false argument hides the resource bars inside SetView as well.
                            SetView("grpSpectate", false);
                            bShowResources = false;
                            break;
                        case ECombatMode.Replay:
                            SetView("grpCombatReplay", false);
                            // Replay also refreshes the exit-from-replay button.
                            UpdateExitFromReplayButton();
                            bShowResources = false;
                            break;
                    }
                    break;
            }

            // Button visibility is recomputed before the player bar flag is applied.
            CheckButtonVisibility();
            WndPlayerBarVisible = bShowResources;
        }

        /// <summary>
        /// A respawned own base opens the relocate window, except during combat. The attack target
        /// is refreshed afterwards.
        /// </summary>
        private void OnBaseChange(ChangeReason _reason)
        {
            if (m_Base.IsRespawned && Application.Instance.CurrentViewType != EViewType.Combat)
            {
                    Application.Instance.RegionView.UI.OpenRelocateBaseWindow();
            }
            UpdateAttackTarget();
        }

        /// <summary>
        /// A change of region selection also re-runs the military button check.
        /// </summary>
        private void OnSelectedRegionEntityChanged(VisEntity _oldEntity, VisEntity _newEntity)
        {
            m_SelectedRegionEntity = _newEntity;
            UpdateMilitaryInformation();
        }

        /// <summary>
        /// A different base in the base view means a new attack target.
        /// </summary>
        private void OnBaseViewBaseChanged()
        {
            UpdateAttackTarget();
        }

        private void OnAchievementAdded(IPlayerAchievement _avm)
        {
            m_AchievementButton.OnAchievementChanged(_avm);
            UpdateAchievementButton();
        }

        private void OnAchievementRemoved(IPlayerAchievement _avm)
        {
            UpdateAchievementButton();
        }

        /// <summary>
        /// FTUE camp progress is also refreshed on achievement change, up to
        /// S2_AfterDefeatAllSteelCampsAndBossCamp1.
        /// </summary>
        private void OnAchievementChanged(IPlayerAchievement _avm)
        {
            m_AchievementButton.OnAchievementChanged(_avm);
            UpdateAchievementButton();

            if (DataManager.OwnPlayer.FTUEProgress <= (int)EFTUEProgress.S2_AfterDefeatAllSteelCampsAndBossCamp1)
            {
                UpdateFTUECampsProgress();
            }
        }

        private void UpdateNewAchievementCounts()
        {
            UpdateAchievementButton();
        }

        /// <summary>
        /// Counts the scan settings that are free at the current server step and shows the count on
        /// the recon badge while recon is enabled. With the inventory button hidden the badge is
        /// left as it is.
        /// </summary>
        private void UpdateFreeScansCount()
        {
            if (WndInventoryButtonVisible && DataManager.OwnPlayer != null)
            {
                int iFreeScans = 0;

            
                long currentServerStep = DataManager.GetCurrentServerStep();

                // Each value of EScanSetting is tested, so a new enum member is counted
                // automatically.
                foreach (EScanSetting scanSetting in Enum.GetValues(typeof(EScanSetting)))
                {
                    if (DataManager.OwnPlayer.ScanItemIsFree(scanSetting, currentServerStep))
                    {
                        iFreeScans++;
                    }
                }
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {

                            SwitchProxy lSwtReconScans = factory.Create<SwitchProxy>(Name + "@swtReconScans");
                            // The badge needs at least one free scan and an enabled recon button.
                            if (iFreeScans > 0 && m_bReconButtonEnabled)
                            {
                                lSwtReconScans.CurrentIndex = 1;

                                LabelProxy lLblReconScans = factory.Create<LabelProxy>(Name + "@lblReconScans");
                                lLblReconScans.Text = iFreeScans.ToString();
                            }
                            else
                            {
                                lSwtReconScans.CurrentIndex = 0;
                            }
                        });
            }
        }

        private void OnCurrentAchievementChanged()
        {
            m_AchievementButton.OnCurrentAchievementChanged();
            UpdateAchievementButton();
        }

        private void OnMissionChanged(IPlayerMission _mission)
        {
            m_AchievementButton.OnMissionChanged(_mission);
        }

        private void OnMissionAdded(IPlayerMission _mission)
        {
            m_AchievementButton.OnMissionAdded(_mission);
        }

        private void OnMissionRemoved(IPlayerMission _mission)
        {
            m_AchievementButton.OnMissionRemoved(_mission);
        }

        /// <summary>
        /// Resets and reloads the target in the base view's scout and visit modes; other views and
        /// modes keep the old target. Only player and NPC base types load a target, so any other
        /// type leaves all three fields null.
        /// </summary>
        private void UpdateAttackTarget()
        {
            Application app = Application.Instance;
            if (app.CurrentViewType == EViewType.Base)
            {
                if (app.BaseView.Mode == EBaseViewMode.Scout || app.BaseView.Mode == EBaseViewMode.VisitBase)
                {
                    m_TargetBaseState = null;
                    m_TargetPlayerState = null;
                    m_TargetNPCBaseState = null;

                    switch (app.BaseView.CurrentBaseType)
                    {
                        case ETargetType.PlayerBase:
                            OnGetBasesState(app.BaseView.GameBase);
                            break;
                        case ETargetType.NPCBase:
                            OnGetNPCBasesState(app.BaseView.NpcBase);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the NPC base. When a player owns it, that owner is looked up asynchronously to
        /// fill m_TargetPlayerState and the alliance label. The alliance label first shows the NPC
        /// faction, then the cost, attack button and support button are refreshed.
        /// </summary>
        void OnGetNPCBasesState(GameState.INPCBase _baseData)
        {
            m_TargetNPCBaseState = _baseData;

            if (_baseData != null && _baseData.OwnerPlayerId > 0)
            {
                // set up other player's alliance - if it's an alien npc base
                GameStateAccess.GetPlayersState(_baseData.OwnerPlayerId, false, OnGetPlayersState);
            }
            UpdatePlayerBadge(Localization.Translate("npcFaction"));
            UpdateAttackCosts();
            UpdateScoutViewAttackButtonState();
            UpdateSupportButton();
        }

        /// <summary>
        /// Stores the player base, starts the asynchronous owner lookup, and refreshes the cost,
        /// attack button and support button without waiting for it.
        /// </summary>
        void OnGetBasesState(GameState.IBase _baseData)
        {
            m_TargetBaseState = _baseData;

            if (_baseData != null)
            {
                GameStateAccess.GetPlayersState(_baseData.PlayerId, false, OnGetPlayersState);
            }
            UpdateAttackCosts();
            UpdateScoutViewAttackButtonState();
            UpdateSupportButton();
        }

        /// <summary>
        /// Called when the owner lookup returns. A null result is ignored. Otherwise the alliance
        /// label and target player are set, and the attack button is re-evaluated with the owner
        /// known.
        /// </summary>
        private void OnGetPlayersState(IPlayer _playerData)
        {
            if (_playerData != null)
            {
                UpdatePlayerBadge(_playerData.AllianceName);
                m_TargetPlayerState = _playerData;
                UpdateScoutViewAttackButtonState();
            }
        }

        /// <summary>
        /// Chooses between the own badge and the target badge, then shows the named swtView group
        /// and the resource bars. The badge is the own one outside base and combat, only in
        /// own-base mode in the base view, and never in combat.
        /// </summary>
        private void SetView(string _sSwtViewChild, bool _bShowResources = true)
        {
            m_bOwnPlayerBadge = true;
            if (Application.Instance.CurrentViewType == EViewType.Base)
            {
                m_bOwnPlayerBadge = Application.Instance.BaseView.Mode == EBaseViewMode.OwnBase;
            }
            else if (Application.Instance.CurrentViewType == EViewType.Combat)
            {
                m_bOwnPlayerBadge = false;
            }

            if (m_bOwnPlayerBadge)
            {
                UpdateOwnPlayerBadge();
            }

            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                         SwitchProxy swtOwnPlayer = factory.Create<SwitchProxy>(Name + "@swtOwnPlayer");
                        // Index 0 shows the own-player badge and index 1 the target badge.
                        swtOwnPlayer.CurrentIndex = m_bOwnPlayerBadge ? 0 : 1;

                        SwitchProxy swtView = factory.Create<SwitchProxy>(Name + "@swtView");
                        swtView.SetCurrentIndexByChildName(_sSwtViewChild);

                        // This call sends its own update from inside this callback.
                        SetAllResourceBarsVisible(_bShowResources);

                        swtView = factory.Create<SwitchProxy>(Name + ".swtCollectSupportReward@");
                        // The collect-support-reward control is on (index 1) only for the region
                        // group.
                        swtView.CurrentIndex = string.Compare(_sSwtViewChild, "grpRegion") == 0 ? 1 : 0;
                    });
            // FTUE camp progress is refreshed after every view change.
            UpdateFTUECampsProgress();
        }

        /// <summary>
        /// Asks the achievement controller whether this window is in guided force-click mode; the
        /// allowed paths go into m_aAchievementForceClickPaths. In that mode the disabled-click
        /// handler is installed so blocked clicks show the guide message.
        /// </summary>
        void TrySetForceClickMode()
        {
            IsUnderGuideForceClick = AchievementController.Instance.IsUnderForceClick(this, out m_aAchievementForceClickPaths);

            if (IsUnderGuideForceClick)
            {
                EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClick;
            }
        }

        /// <summary>
        /// Before the region button is unlocked, the FTUE camp panel shows (index 1). The scout
        /// camp button is enabled only before S6_AfterBossBattle7, and at S2_AfterDefeatFirstNPC
        /// the remaining-camp counter shows. Example: first progress 2 of 5 shows "3".
        /// </summary>
        public void UpdateFTUECampsProgress()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        SwitchProxy swtIsFTUE = factory.Create<SwitchProxy>(Name + "@swtIsFTUE");
                        if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                        {
                            swtIsFTUE.CurrentIndex = 0;
                        }
                        else
                        {
                            swtIsFTUE.CurrentIndex = 1;

                            // The variable now refers to swtShowRemainingFTUECamps, so the later
                            // index 1 assignment affects the counter switch, not swtIsFTUE.
                            swtIsFTUE = factory.Create<SwitchProxy>(Name + "@swtShowRemainingFTUECamps");
                            swtIsFTUE.CurrentIndex = 0;

                        int currentAchievement;
                        int totalAchievement;

                            ButtonProxy btnScoutFTUECamp = factory.Create<ButtonProxy>(Name + "@btnScoutFTUECamp");
                            btnScoutFTUECamp.Enabled = false;

                        // The scout button is enabled only before the story missions are complete
                        // (S6_AfterBossBattle7, the last one).
                        if (DataManager.OwnPlayer.FTUEProgress < (int)EFTUEProgress.S6_AfterBossBattle7)
                        {
                            // show battle indicator
                            btnScoutFTUECamp.Enabled = true;
                        }

                        if (DataManager.OwnPlayer.FTUEProgress == (int)EFTUEProgress.S2_AfterDefeatFirstNPC)
                        {
                            swtIsFTUE.CurrentIndex = 1;

                            // show recon button counter
                            if (AchievementController.Instance.GetFirstProgress(out currentAchievement, out totalAchievement))
                                {
                                    LabelProxy lblRemainingFTUECamps = factory.Create<LabelProxy>(Name + "@lblRemainingFTUECamps");
                                    lblRemainingFTUECamps.Text = (totalAchievement - currentAchievement).ToString();
                                }
                            }
                        }
                    });
        }

        /// <summary>
        /// Only Coolant has an element name; any other type is ignored because the name stays
        /// empty. Index 0 shows the bar and index 1 hides it.
        /// </summary>
        public void SetSingleResourceBarVisible(EResourceType _eResourceType, bool _bVisible)
        {
            string sElementName = "";
            switch (_eResourceType)
            {
                case EResourceType.Coolant:
                    sElementName = "swtResourceBarCoolant";
                    break;
            }

            if (!string.IsNullOrEmpty(sElementName))
            {
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            SwitchProxy swtResourceBarCoolant = factory.Create<SwitchProxy>(Name + "@" + sElementName);
                            swtResourceBarCoolant.CurrentIndex = _bVisible ? 0 : 1;
                        });
            }
        }

        /// <summary>
        /// Shows or hides all resource bars, and adds or removes the resource bar restriction area
        /// to match.
        /// </summary>
        public void SetAllResourceBarsVisible(bool _bVisible)
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        SwitchProxy swtResourceBar = factory.Create<SwitchProxy>(Name + ".swtResourceBar@");
                        if (_bVisible)
                        {
                            AddUIScreenRestrictionArea("wndResourceBar");
                            swtResourceBar.CurrentIndex = 0;
                        }
                        else
                        {
                            RemoveUIScreenRestrictionArea("wndResourceBar");
                            swtResourceBar.CurrentIndex = 1;
                        }
                    });
        }

        /// <summary>
        /// Plays the effect for a collected resource. Tactical weapon and command point effects
        /// play only in attack combat, and XP only plays a sound. Other types use their container's
        /// effect when the table has one.
        /// </summary>
        public void PlayResourceCollectEffect(EResourceType _type)
        {
            if (_type == EResourceType.TWResource)
            {
                if (Application.Instance.CurrentViewType == EViewType.Combat && Application.Instance.CombatView.CombatMode == ECombatMode.Attack)
                {
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_resource_collect_tactical_weapon);
                    Application.Instance.CombatView.UI.PlayTacticalWeaponResourceCollectEffect();
                }
            }
            else if (_type == EResourceType.CommandPoints)
            {
                if (Application.Instance.CurrentViewType == EViewType.Combat && Application.Instance.CombatView.CombatMode == ECombatMode.Attack)
                {
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_resource_collect_army);
                    Application.Instance.CombatView.UI.PlayCommandPointsCollectEffect();
                }
            }
            else if (_type == EResourceType.XP)
            {
                Application.Instance.PlaySoundOnce(AudioEvents.ui_resource_collect_xp);
            }
            else
            {
                ResourceContainer container;
                if (m_dResourceToDisplayInfo.TryGetValue(_type, out container))
                {
                    container.PlayCollectEffect();
                }
            }
        }

        /// <summary>
        /// True when any target state is loaded and m_bOffenseArmyFinishRequested is false.
        /// </summary>
        private bool DataRetrieved()
        {
            return (m_TargetPlayerState != null || m_TargetBaseState != null || m_TargetNPCBaseState != null) && !m_bOffenseArmyFinishRequested;
        }

        public void PlayTechLevelUpEffect()
        {
            m_PowerLevelContainer.PlayTechLevelUpEffect();
        }

        /// <summary>
        /// Plays the white-out animation track that Open parked at its start.
        /// </summary>
        public void PlayWhiteOutEffect()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        var aniWhiteOut = factory.Create<AnimationProxy>(Name + ".aniWhiteOut@");
                        aniWhiteOut.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.Custom0End };
                    });
        }

        /// <summary>
        /// Parks the alert animation at the start of track 0.
        /// </summary>
        public void PlayNewBuildingsAvailablAnimation()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        var aniBuildAlertNode = factory.Create<AnimationProxy>(Name + ".aniBuildAlertNode@");
                        aniBuildAlertNode.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
                    });
        }

        public void StopNewBuildingsAvailablAnimation()
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        var aniBuildAlertNode = factory.Create<AnimationProxy>(Name + ".aniBuildAlertNode@");

                        // skip to end frame
                        aniBuildAlertNode.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.Custom0End };
                    });
        }

        /// <summary>
        /// Maps a 0..1 ratio onto a 0..100 slider, truncating, e.g. 0.35 gives 35 and 0.999 gives
        /// 99.
        /// </summary>
        public void SetBackdropRatio(float _ratio)
        {
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        var sldUiScreenTintRatio = factory.Create<SliderProxy>(Name + ".sldUiBackdrop@");
                        sldUiScreenTintRatio.Value = (int)(100.0f * _ratio);
                        sldUiScreenTintRatio.Maximum = 100;
                    });
        }

        /// <summary>
        /// Returns Vector2.Zero until OnSizeChanged has recorded a centre for the type.
        /// </summary>
        public Vector2 GetResourceIconScreenPosition(EResourceType _type)
        {
            Vector2 position;
            if (m_ResourceIconScreenPosition.TryGetValue(_type, out position))
            {
                return position;
            }
            return Vector2.Zero;
        }

        /// <summary>
        /// Reports the own main base's HQ level as the base tech level for guide step conditions.
        /// </summary>
        MDGuidedAchievementStepConditionBaseTechLevel IAchievementDataProviderBaseTechLevel.GetBaseTechLevel()
        {
            return new MDGuidedAchievementStepConditionBaseTechLevel { TechLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel };
        }

        public Vector2 PlayerBarLevelScreenPosition
        {
            get { return m_PlayerBarLevelScreenPosition; }
        }

        /// <summary>
        /// Read by UpdateExitFromReplayButton to show the exit button during replays.
        /// </summary>
        public bool ReturnToOwnBaseAfterCombatReplay { get; set; }

        /// <summary>
        /// Write-only. Sends an update only on change; index 0 shows the crane group.
        /// </summary>
        private bool FreeBuildingCranesVisible
        {
            set
            {
                if (m_bFreeBuildingCranesVisible == value)
                {
                    return;
                }
                m_bFreeBuildingCranesVisible = value;
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            SwitchProxy swtFreeBuildingCranesVisible = factory.Create<SwitchProxy>(string.Format("{0}@swtFreeBuildingCranesVisible", Name));
                            swtFreeBuildingCranesVisible.CurrentIndex = m_bFreeBuildingCranesVisible ? 0 : 1;
                        });
            }
        }

        /// <summary>
        /// Reading it treats the unset state as hidden. Becoming visible subscribes the item
        /// counter to inventory changes, and becoming hidden unsubscribes it. The equality guard
        /// prevents a second subscription.
        /// </summary>
        public bool WndInventoryButtonVisible
        {
            get { return m_bWndInventoryButtonVisible.HasValue && m_bWndInventoryButtonVisible.Value; }
            private set
            {
                // With no value yet this guard is skipped, so the first assignment always runs,
                // even when it is false.
                if (m_bWndInventoryButtonVisible.HasValue && m_bWndInventoryButtonVisible.Value == value)
                {
                    return;
                }
                m_bWndInventoryButtonVisible = value;
                if (value)
                {
                    AddUIScreenRestrictionArea("wndInventoryButtonVisible");
                    Application.Instance.PlayerInventory.InventoryChanged += UI.InventoryAccessButton.UpdateItemAmount;
                    UI.InventoryAccessButton.UpdateItemAmount();
                }
                else
                {
                    RemoveUIScreenRestrictionArea("wndInventoryButtonVisible");
                    Application.Instance.PlayerInventory.InventoryChanged -= UI.InventoryAccessButton.UpdateItemAmount;
                }
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            WindowProxy wndInventoryButtonVisible = factory.Create<WindowProxy>(string.Format("{0}@wndInventoryButtonVisible", Name));
                            wndInventoryButtonVisible.IsOpened = value;
                        });
            }
        }

        /// <summary>
        /// Write-only and applied only on change, opening or closing the starter pack window.
        /// </summary>
        private bool WndStarterPackButtonVisible
        {
            set
            {
                if (m_bWndStarterPackButtonVisible == value)
                {
                    return;
                }
                m_bWndStarterPackButtonVisible = value;
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            WindowProxy wndStarterPackButton = factory.Create<WindowProxy>(string.Format("{0}@wndStarterPackButton", Name));
                            wndStarterPackButton.IsOpened = m_bWndStarterPackButtonVisible;
                        });
            }
        }

        /// <summary>
        /// Write-only and applied only on change, opening or closing the player bar.
        /// </summary>
        private bool WndPlayerBarVisible
        {
            set
            {
                if (m_bWndPlayerBarVisible == value)
                {
                    return;
                }
                m_bWndPlayerBarVisible = value;
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            WindowProxy wndPlayerBar = factory.Create<WindowProxy>(string.Format("{0}@wndPlayerBar", Name));
                            wndPlayerBar.IsOpened = m_bWndPlayerBarVisible;
                        });
            }
        }

        /// <summary>
        /// Sent on every assignment with no change check. It selects the enemy or the friendly
        /// boost group by child name.
        /// </summary>
        private bool DefBoostIsEnemyTarget
        {
            set
            {
                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            SwitchProxy swtBoostRelation = factory.Create<SwitchProxy>(Name + "@swtBoostRelation");
                            swtBoostRelation.SetCurrentIndexByChildName(value ? "grpEnemyBoost" : "grpFriendlyBoost");
                        });
            }
        }

        public LevelContainer PowerLevelContainer
        {
            get { return m_PowerLevelContainer; }
        }

        /// <summary>
        /// The cast relies on the CommandPoints entry being a PointsContainerBottom.
        /// </summary>
        public PointsContainerBottom CommandPointsContainer
        {
            get { return (PointsContainerBottom) m_dResourceToDisplayInfo[EResourceType.CommandPoints]; }
        }

        public Dictionary<EResourceType, ResourceContainer> ResourceToDisplayInfo
        {
            get { return m_dResourceToDisplayInfo; }
        }

        public BoundingRect Rect
        {
            get { return m_Rect; }
        }

        /// <summary>
        /// Activates an area name once; duplicates are ignored. The change event fires only when a
        /// rectangle is already known. Otherwise it fires later, when
        /// ChangeUIScreenRestrictionAreaSize stores the first rectangle.
        /// </summary>
        private void AddUIScreenRestrictionArea(string _name)
        {
            if (!m_UIScreenRestrictionAreaNames.Contains(_name))
            {
                m_UIScreenRestrictionAreaNames.Add(_name);
                if (m_UIScreenRestrictionAreas.ContainsKey(_name) && UIScreenRestrictionAreasChanged != null)
                {
                    UIScreenRestrictionAreasChanged();
                }
            }
        }

        /// <summary>
        /// Fires the change event only when the name was actually active.
        /// </summary>
        private void RemoveUIScreenRestrictionArea(string _name)
        {
            if (m_UIScreenRestrictionAreaNames.Remove(_name) && UIScreenRestrictionAreasChanged != null)
            {
                UIScreenRestrictionAreasChanged();
            }
        }

        /// <summary>
        /// Stores a new rectangle for any name, active or not, and returns early when it equals the
        /// stored one. Only active names raise the change event.
        /// </summary>
        private void ChangeUIScreenRestrictionAreaSize(string _name, BoundingRect _newRect)
        {
            if (m_UIScreenRestrictionAreas.ContainsKey(_name) && m_UIScreenRestrictionAreas[_name].Equals(_newRect))
            {
                return;
            }

            m_UIScreenRestrictionAreas[_name] = _newRect;
            if (m_UIScreenRestrictionAreaNames.Contains(_name) && UIScreenRestrictionAreasChanged != null)
            {
                UIScreenRestrictionAreasChanged();
            }
        }

        /// <summary>
        /// Lists active areas in activation order and skips names with no rectangle yet. Open's
        /// comments require the first three entries to keep their order for the camp scene.
        /// </summary>
        List<Tuple<string, BoundingRect>> IUIScreenRestrictionProvider.GetRestrictedAreas()
        {
            List<Tuple<string, BoundingRect>> restrictedAreas = new List<Tuple<string, BoundingRect>>();
            foreach (string areaName in m_UIScreenRestrictionAreaNames)
            {
                BoundingRect areaRect;
                if (m_UIScreenRestrictionAreas.TryGetValue(areaName, out areaRect))
                {
                    restrictedAreas.Add(new Tuple<string, BoundingRect>(areaName, areaRect));
                }
            }
            return restrictedAreas;
        }

        /// <summary>
        /// Same dispatch as OnButtonClicked with a few differences. Retreat also checks for the
        /// combat view, the points tooltips use HandleTextToolTipClick, and the inventory toggle
        /// checks the view type before stopping item placement.
        /// </summary>
        private void OnButtonClicked_Old(EventProperties _eventProperties)
        {
            // Inventory.
            if (_eventProperties.SourcePath.Contains(".wndInventory."))
            {
                UI.InventoryWindow.OnControlClicked(_eventProperties);
                return;
            }

            Application app = Application.Instance;

            switch (_eventProperties.SourceName)
            {
                case "btnStarterPack":
                    {
                        UI.OpenStarterPackWindow();
                        break;
                    }
                case "btnSwitchView":
                    // switch views back / forward between base, continent, etc.
                    switch (app.CurrentViewType)
                    {
                        case EViewType.Continent:
                        case EViewType.World:
                            break;
                        case EViewType.Region:
                            SwitchToOwnBaseView();
                            break;
                        case EViewType.Base:
                            if (app.BaseView.Mode == EBaseViewMode.Scout)
                            {
                                app.BaseView.GenerateScoutEvent("region");
                            }

                            app.SwitchToView(EViewType.Region, null, null, null);
                            HideMilitaryButton(true);
                            HideMilitaryButton(false);
                            break;
                        case EViewType.Combat:
                            if (app.CombatView.CombatMode == ECombatMode.Spectate)
                            {
                                app.CombatView.CombatController.StopSpectatingCombat();
                            }

                            app.SwitchToView(EViewType.Region, null, null, null);
                            break;
                    }
                    break;

                case "btnScoutFTUECamp":
                    {
                        List<Tuple<long, int>> listReconCamps = DataManager.OwnPlayer.GetNextFTUECamps(20, 1, EAvmRegionObjectType.Any, 0, 30, 0, EResourceType.None, false, ERegionObjectCheckDirection.Any); // ok

                        long iTargetBaseId;
                        iTargetBaseId = listReconCamps.ConvertAll(_el => _el.Item1).FirstOrDefault();

                        Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.Scout, iTargetBaseId, ETargetType.NPCBase));
                        break;
                    }

                case "btnBackToBase":
                    {
                        // swicht back to own base
                        Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, DataManager.OwnPlayer.MainBase, ETargetType.PlayerBase));
                        break;
                    }

                case "btnRetreatCombat":
                    {
                        // Retreat is forwarded only in the combat view and in attack mode.
                        if (Application.Instance.CurrentViewType == EViewType.Combat)
                        {
                            CombatView cV = Application.Instance.CombatView;
                            if (cV.CombatMode == ECombatMode.Attack)
                            {
                                cV.UI.OnRetreatButtonClicked();
                            }
                        }
                        break;
                    }

                case "btnSpectate":
                    {
                        Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, m_Base.Id, ETargetType.PlayerBase));
                        break;
                    }

                case "btnOpenShop":
                    {
                        // switch to premium currency shop
                        Application.Instance.BaseView.UI.CloseAllContextWindows(false);
                        Application.Instance.BaseView.SelectedEntity = null;
                        Application.Instance.BaseView.UI.OpenShopWindow();
                        break;
                    }

                case "btnAttack":
                    {
                        if (string.IsNullOrEmpty(m_sAttackBlockedReason))
                        {
                            Application app_ = Application.Instance;
                            EViewType nextMode = app_.CurrentViewType;
                            switch (nextMode)
                            {
                                case EViewType.Base: // own base view
                                    // Only the scout mode of the base view starts an attack, with
                                    // the same unlock and data checks as OnButtonClicked.
                                    switch (app.BaseView.Mode)
                                    {
                                        case EBaseViewMode.Scout: // scout base view
                                            if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                                            {
                                                if (DataRetrieved())
                                                {
                                                    app_.MainUI.AttackOrOpenAttackConfirmationWindow(m_AllianceOfViewingPlayer, m_TargetPlayerState, m_TargetNPCBaseState, AttackBase);
                                                }
                                            }
                                            else
                                            {
                                                AttackBase();
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            app.MainUI.ShowFadingErrorText(m_sAttackBlockedReason, "CodeRed");
                        }
                    }
                    break;
                case "btnSlideOutWindow":
                    {
                        if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceGrinding"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceGrindingToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceProgression"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceProgressionToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceSpeedUp"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceSpeedUpToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCurrency"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceCurrencyToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCoolant"))
                        {
                            ResourceTooltipManager.HandleResourceToolTipClick(".ResourceCoolantToolTip", _eventProperties);
                        }
                        else if (_eventProperties.SourcePath.Contains("wndCommandPoints"))
                        {
                            // Points tooltips open through the text tooltip handler here.
                            ResourceTooltipManager.HandleTextToolTipClick(".CommandPoints.PointsToolTip");
                        }
                        else if (_eventProperties.SourcePath.Contains("wndSupportPoints"))
                        {
                            ResourceTooltipManager.HandleTextToolTipClick(".SupportPoints.PointsToolTip");
                        }
                    }
                    break;

                case "btnGlobalOptions":
                    {
                        UI.OpenGlobalOptionsWindow();
                        break;
                    }

                case "btnAchievements":
                    {
                        UI.OpenAchievementsWindow();
                        break;
                    }

                case "btnOpenTechLevelWindow":
                    {
                        UI.OpenTechLevelWindow();
                        break;
                    }

                case "btnPlayerName":
                    {
                        // on own player base map
                        if (m_bOwnPlayerBadge && DataManager.OwnPlayer != null)
                        {
                            app.RegionView.UI.OpenBaseInformationFromPlayer(DataManager.OwnPlayer.PlayerId, null);
                        }
                        // when spectating a combat on a foreign player base (or fort), clicking the name plate should open the players villa
                        else if (app.CurrentViewType == EViewType.Combat)
                        {
                            if (app.CombatView.CombatController != null)
                            {
                                if (app.CombatView.CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId &&
                                    app.CombatView.CombatMode == ECombatMode.Attack)
                                {
                                    break;
                                }

                                if (app.CombatView.CurrentBaseType == CombatSetup.ETargetType.PlayerBase)
                                {
                                    app.RegionView.UI.OpenBaseInformationFromPlayer(app.CombatView.CombatController.Simulation.Setup.DefenderPlayerId, null);
                                }
                                else
                                {
                                    app.RegionView.UI.OutpostInformationWindow.Open(app.CombatView.CombatController.Simulation.Setup.DefenderBaseId);
                                }
                            }
                        }
                        // when browsing any other base
                        else if (m_TargetPlayerState != null)
                        {
                            app.RegionView.UI.OpenBaseInformationFromPlayer(m_TargetPlayerState.PlayerId, null);
                        }
                        else if (m_TargetNPCBaseState != null)
                        {
                            app.RegionView.UI.OutpostInformationWindow.Open(m_TargetNPCBaseState.Id);
                        }
                        break;
                    }

                case "btnRegionView":
                    {
                        app.SwitchToView(EViewType.Region, null, null, null);
                        break;
                    }

                case "btnBaseView":
                    {
                        SwitchToOwnBaseView();
                        break;
                    }
                case "btnPremiumCurrencyShop":
                    {
                        UI.OpenPremiumCurrencyShopWindow();
                        break;
                    }

                case "btnSupportBase":
                    {
                        app.BaseView.UI.OpenSupportMenuWindow(app.BaseView.CurrentBaseId, app.BaseView.CurrentBaseType);
                        UpdateSupportButton(); // update the button, so that support has been given immediately---dont wait for server reply
                        break;
                    }

                case "btnSupportRewardNext":
                    {
                        OnClickBtnSupportRewardNext();
                        break;
                    }

                case "btnSupportRewardCollectAll":
                    {
                        OnClickBtnSupportRewardCollectAll();
                        break;
                    }

                case "btnSpeedUp":
                case "btnStartProduction":
                    {
                        bool isSupportButton = _eventProperties.SourcePath.Contains("SupportPoints");
                        OnMilitaryButtonClicked(_eventProperties.SourceName, isSupportButton);
                    }
                    break;

                case "btnHPBoost":
                    {
                        Application.Instance.MainUI.OpenHPBoostToolTip(m_iTargetHPBoost, m_iTargetHPBoostMin, false);
                        break;
                    }

                case "btnProtection":
                    {
                        Application.Instance.MainUI.OpenProtectionTooltip(m_bTargetProtected, m_iTargetProtectionEndStep, false);
                        break;
                    }

                case "btnAllianceInfo":
                    {
                        if (DataManager.OwnPlayer.AllianceId > 0)
                        {
                            app.MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId, null);
                        }
                        else
                        {
                            app.MainUI.OpenAllianceJoinCreateWindow(null);
                        }
                        break;
                    }
                case "btnConstructionCraneShop":
                    {
                        UI.OpenConstructionCraneShopWindow();
                        break;
                    }
                case "btnInventory":
                    {
                        // Toggles the inventory and, only in attack combat, stops item placement.
                        UI.InventoryWindowIsOpen = !UI.InventoryWindowIsOpen;

                        EViewType currentView = app.CurrentViewType;
                        switch (currentView)
                        {
                            case EViewType.Combat:
                                var lCombatView = Application.Instance.CombatView;
                                if (lCombatView.CombatMode == ECombatMode.Attack)
                                {
                                    lCombatView.StopConsumableItemPlacement();
                                }
                                break;
                        }
                        break;
                    }
                case "btnRecon":
                    {
                        app.RegionView.UI.OpenReconWindow();
                        break;
                    }
            }
        }

        /// <summary>
        /// Same routing as OnSizeChanged: window rectangle, icon centres, level widget, then
        /// restriction-area rectangles.
        /// </summary>
        private void OnSizeChanged_Old(EventProperties _eventProperties)
        {
            if (_eventProperties.SourcePath.Contains(".wndInventory."))
            {
                UI.InventoryWindow.OnSizeChanged(_eventProperties);
            }
            else if (_eventProperties.SourceName == Name)
            {
                var eventData = (WindowSizeEventData) _eventProperties.Data;
                m_Rect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
            }
            else if (_eventProperties.SourceName == "wndIcon")
            {
                var eventData = (WindowSizeEventData) _eventProperties.Data;
                BoundingRect screenRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);

                if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceGrinding"))
                {
                    m_ResourceIconScreenPosition[EResourceType.GrindResource] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceProgression"))
                {
                    m_ResourceIconScreenPosition[EResourceType.ProgressResource] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceSpeedUp"))
                {
                    m_ResourceIconScreenPosition[EResourceType.SpeedupResource] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCurrency"))
                {
                    m_ResourceIconScreenPosition[EResourceType.Premium] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("FillingBarLabelResourceCoolant"))
                {
                    m_ResourceIconScreenPosition[EResourceType.Coolant] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("SupportPoints"))
                {
                    m_ResourceIconScreenPosition[EResourceType.SupportPoints] = screenRect.Center;
                }
                else if (_eventProperties.SourcePath.Contains("CommandPoints"))
                {
                    m_ResourceIconScreenPosition[EResourceType.CommandPoints] = screenRect.Center;
                }
            }
            else if (_eventProperties.SourceName == "wndPlayerBarLevel")
            {
                var eventData = (WindowSizeEventData) _eventProperties.Data;
                BoundingRect screenRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
                m_ResourceIconScreenPosition[EResourceType.XP] = screenRect.Center;
                m_PlayerBarLevelScreenPosition = screenRect.Center;
            }

            switch (_eventProperties.SourceName)
            {
                case "wndPlayerBar":
                case "wndResourceBar":
                case "wndButtonBottomRight":
                case "wndSupportPoints":
                case "wndCommandPoints":
                case "wndBottomPoints":
                case "wndLowerLeftButtons": // Attached to screen-space collision.
                case "wndInventoryButtonVisible": // Attached to screen-space collision.
                    var eventData = (WindowSizeEventData) _eventProperties.Data;
                    BoundingRect screenRect = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
                    ChangeUIScreenRestrictionAreaSize(_eventProperties.SourceName, screenRect);
                    break;
            }
        }

        /// <summary>
        /// Same flow as OnViewChanged, except that own-base mode does not switch the boost display
        /// back to friendly.
        /// </summary>
        private void OnViewChanged_Old(object sender, EventArgs e)
        {
            Application app = Application.Instance;

            // remove old listeners
            app.BaseView.ModeChanged -= OnModeChanged;
            app.CombatView.ModeChanged -= OnModeChanged;

            // update player and base
            if (DataManager.OwnPlayer != null && m_Base == null)
            {
                GameState.IBase ownBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
                if (ownBase != null)
                {
                    m_Base = ownBase;
                    m_Base.OnChange += OnBaseChange;
                }
            }

            // unhighlight main button
            bool bHighlightMainButton = false;

            // reference the main window for the nui animation
            switch (app.CurrentViewType)
            {
                case EViewType.Intro:
                    return; // nothing to do here

                case EViewType.Region:
                    SetView("grpRegion");
                    WndPlayerBarVisible = true;
                    DefBoostIsEnemyTarget = false;
                    break;
                case EViewType.Base:
                    UpdateAttackTarget();
                    OnModeChanged();
                    if (app.BaseView.Mode == EBaseViewMode.Scout)
                    {
                        DefBoostIsEnemyTarget = true;
                        bHighlightMainButton = true;
                    }
                    app.BaseView.ModeChanged += OnModeChanged;
                    break;

                case EViewType.Combat:
                    OnModeChanged(); // will call CheckButtonVisibility();
                    DefBoostIsEnemyTarget = true;
                    app.CombatView.ModeChanged += OnModeChanged;
                    if (app.CombatView.CombatMode == ECombatMode.Attack)
                    {
                        bHighlightMainButton = true;
                    }
                    break;
            }

            AchievementController.Instance.UpdateCurrentAchievement(false);
            TrySetForceClickMode();
            TrySetAchievementForceClickEnabledState(true); // Allow the use of the achievement button again, if previously disabled.

            CheckButtonVisibility(true);

            if (m_Base != null && m_Base.IsRespawned)
            {
                app.RegionView.UI.OpenRelocateBaseWindow();
            }

            UpdateWindow();
            UpdateMilitaryInformation();

            if (WndInventoryButtonVisible)
            {
                UI.UpdateAvailableItemPoints(app.CombatView.CombatController);
                UI.InventoryAccessButton.UpdateItemAmount();
            }

            // so that the player is aware that he can attack if he can, even if no events came in
            if (bHighlightMainButton)
            {
                UI.InventoryAccessButton.PlayAnimation();
            }

            UpdateFreeScansCount();
        }

        /// <summary>
        /// Draws the attack button inside the caller's factory callback, using two-part element
        /// names. Blocked or pending states use the decision-no textures and index 1 of the wrapper
        /// switch; otherwise the positive textures and index 0.
        /// </summary>
        private void UpdateScoutViewAttackButtonState_Old(ProxyFactory _factory, IPlayer _currentPlayer)
        {
            // the child already exists here so use only element lookup without sending creation info
            string btnAttack = Name + "@btnAttack";
            var lblAttackResourceCost = _factory.Create<LabelProxy>(Name, ".lblAttackResourceCost@");
            var swtShowSpeed = _factory.Create<SwitchProxy>(Name, "swtShowAttackCosts@");

            string bgNormal = null;
            string bgPress = null;
            string bgHover = null;
            string bgDisabled = null;
            var btnAttackWrapper = _factory.Create<SwitchProxy>(Name + ".lgAttackButton@");
            bool bOffenseFinishRequested = DataRetrieved();

            if (!string.IsNullOrEmpty(m_sAttackBlockedReason) || bOffenseFinishRequested)
            {
                btnAttackWrapper.CurrentIndex = 1;

                bgNormal = "CommonBtnDecisionNo_Normal";
                bgHover = bgPress = "CommonBtnDecisionNo_Pressed";
                bgDisabled = "CommonBtnDefault_Disabled";
            }
            else
            {
                btnAttackWrapper.CurrentIndex = 0;

                bgNormal = "CommonBtnDecisionPositive_Normal";
                bgHover = bgPress = "CommonBtnDecisionPositive_Pressed";
                bgDisabled = "CommonBtnDefault_Disabled";
            }
            var btnAttackNormal = _factory.Create<BitmapProxy>(btnAttack, ".imgNormal");
            btnAttackNormal.Texture = bgNormal;
            var btnAttackPressed = _factory.Create<BitmapProxy>(btnAttack, ".imgPressed");
            btnAttackPressed.Texture = bgPress;
            var btnAttackHighlight = _factory.Create<BitmapProxy>(btnAttack, ".imgHighlight");
            btnAttackHighlight.Texture = bgHover;
            var btnAttackDisabled = _factory.Create<BitmapProxy>(btnAttack, ".imgDisabled");
            btnAttackDisabled.Texture = bgDisabled;
                
            // The cost row shows (index 0) only once the speedup resource is unlocked.
            swtShowSpeed.CurrentIndex = _currentPlayer.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.ResourceSpeedup) ? 0 : 1;

            lblAttackResourceCost.Text = Numbers.Format(Math.Round(m_CurrentAttackCost), Numbers.ERoundingMode.Floor);
            // Enough speedup resource uses the marginal colour; too little uses the
            // missing-resource colour.
            lblAttackResourceCost.TextColor = _currentPlayer.HasResources(EResourceType.SpeedupResource, (float) m_CurrentAttackCost)
                ? "CodeResDefMarginal"
                : "CodeNoResWithDiamonds";
        }

        /// <summary>
        /// Same setup as Open without the mission event subscriptions.
        /// </summary>
        public void Open_Old()
        {
            ResourceTooltipManager.Init();

            // hide military button
            HideMilitaryButton(true);
            HideMilitaryButton(false);

            // set up game state for the window
            NuiManager.Instance.SendUpdate(
                factory =>
                    {
                        BitmapProxy lImgWhiteOut = factory.Create<BitmapProxy>(Name + ".imgWhiteOut@");
                        lImgWhiteOut.Visible = true;

                        var aniWhiteOut = factory.Create<AnimationProxy>(Name + ".aniWhiteOut@");
                        aniWhiteOut.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                        var aniBarOverglow = factory.Create<AnimationProxy>(Name + "@aniBarOverglow");
                        aniBarOverglow.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                        AnimationProxy aniCombatFrame = factory.Create<AnimationProxy>(Name, "aniCombatFrame@");
                        aniCombatFrame.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };

                        AnimationProxy aniAccelerateBubble = factory.Create<AnimationProxy>(Name, "@aniAccelerateBubble");
                        aniAccelerateBubble.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };

                        SwitchProxy lOwnPlayerSwt = factory.Create<SwitchProxy>(Name + "@swtOwnPlayer");
                        lOwnPlayerSwt.CurrentIndex = 0;
                        UpdatePlayerBadge(DataManager.OwnPlayer.Name, DataManager.OwnPlayer.AllianceName);
                    });

            // listen to player events
            if (DataManager.OwnPlayer != null)
            {
                // The power widget is initialised and the player and base are hooked only when an
                // own player exists.
                m_PowerLevelContainer.Init();
                DataManager.OwnPlayer.OnChange += OnPlayerChanged;
                    DataManager.OwnPlayer.GetMainBase().OnChange += OnPlayerBaseChanged;
                if (DataManager.World != null && DataManager.OwnPlayer.AllianceId > 0)
                {
                    m_AllianceOfViewingPlayer = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
                }
                else
                {
                    m_AllianceOfViewingPlayer = null;
                }

                if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton))
                {
                    Application.Instance.Messenger.MessengerSliderOpen();
                    Application.Instance.Messenger.ShowCloseButtonX(false);
                }
            }

            Application.Instance.BaseView.BaseChanged += OnBaseViewBaseChanged;
            Application.Instance.RegionView.SelectedEntityChanged += OnSelectedRegionEntityChanged;

            UpdateAchievementButton();
            UpdateCoolantResourceBarVisibility();

            // define event handler
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClick;
            EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;
            EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
            EventHandlers[EventType.ButtonPressed] = OnButtonPressed;
            EventHandlers[EventType.ButtonReleased] = OnButtonReleased;

            // connect achievement callback functions
            AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
            AchievementController.Instance.AchievementAdded += OnAchievementAdded;
            AchievementController.Instance.AchievementRemoved += OnAchievementRemoved;
            AchievementController.Instance.AchievementChanged += OnAchievementChanged;
            AchievementController.Instance.NewAchievementCountChanged += UpdateNewAchievementCounts;

            m_AchievementButton.ResetBubble();

            // send the open update
            Open(false);

            if (DataManager.OwnPlayer != null)
            {
                TryCheckUIUnlocks();

                m_eCurrentPlayerProgress = (EFTUEProgress)DataManager.OwnPlayer.FTUEProgress;
            }

            // Achievement guide is dependent on base techlevel.
            AchievementController.Instance.RegisterDataProvider(this);

            // The indices must be in sync with component position in camp scene.
            AddUIScreenRestrictionArea("wndPlayerBar"); // UiScreenRestrictionAreaScreenSpaceIndex = 0
            AddUIScreenRestrictionArea("wndButtonBottomRight"); // UiScreenRestrictionAreaScreenSpaceIndex = 1
            AddUIScreenRestrictionArea("wndLowerLeftButtons"); // UiScreenRestrictionAreaScreenSpaceIndex = 2

            Application.Instance.UIScreenManager.RegisterProvider(this);

            StopNewBuildingsAvailablAnimation();

            ((PointsContainerBottom) m_dResourceToDisplayInfo[EResourceType.CommandPoints]).PendingServerCallback = false;
            ((PointsContainerBottom) m_dResourceToDisplayInfo[EResourceType.SupportPoints]).PendingServerCallback = false;
        }

        /// <summary>
        /// Same teardown as Close: unhooks the base, input handlers, player, view and achievement
        /// events, then deregisters both providers and closes the messenger.
        /// </summary>
        public void Close_Old()
        {
            if (m_Base != null)
            {
                m_Base.OnChange -= OnBaseChange;
                m_Base = null;
            }

            EventHandlers[EventType.ButtonPressed] = null;
            EventHandlers[EventType.ButtonReleased] = null;
            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.MouseButtonUp] = null;
            EventHandlers[EventType.TouchEnd] = null;

            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
                GameState.IBase MainBase = DataManager.OwnPlayer.GetMainBase();
                if (MainBase != null)
                {
                    MainBase.OnChange -= OnPlayerBaseChanged;
                }
            }
            Application.Instance.BaseView.BaseChanged -= OnBaseViewBaseChanged;
            Application.Instance.RegionView.SelectedEntityChanged -= OnSelectedRegionEntityChanged;

            AchievementController.Instance.AchievementAdded -= OnAchievementAdded;
            AchievementController.Instance.AchievementRemoved -= OnAchievementRemoved;
            AchievementController.Instance.AchievementChanged -= OnAchievementChanged;
            AchievementController.Instance.NewAchievementCountChanged -= UpdateNewAchievementCounts;

            Close(false);

            AchievementController.Instance.DeregisterDataProvider(this);

            Application.Instance.UIScreenManager.DeregisterProvider(this);

            ForceCloseMessengerWindow();
        }

        /// <summary>
        /// Same badge refresh as UpdateOwnPlayerBadge, but the main base is read through
        /// GetBase(MainBase).
        /// </summary>
        public void UpdateOwnPlayerBadge_Old()
        {
            if (DataManager.OwnPlayer != null)
            {
                IPlayer currentPlayer = DataManager.OwnPlayer;
                GameState.IBase MainBase = currentPlayer.GetBase(currentPlayer.MainBase);

                NuiManager.Instance.SendUpdate(
                    factory =>
                        {
                            var btnPlayerName = factory.Create<SwitchProxy>(Name + "@swtOwnPlayer");
                            btnPlayerName.CurrentIndex = 0;
                        });

                UpdatePlayerBadge(currentPlayer.Name, currentPlayer.AllianceName);
                m_PowerLevelContainer.Update();

                // The defense boost is sampled at the current server step and the HQ level is
                // passed as the tech level.
                UpdateDefenderInfo(MainBase.GetDefenseBoostInfo().GetValue(DataManager.GetCurrentServerStep()), MainBase.DefenseBoostMin, MainBase.IsProtected,
                    MainBase.ProtectionEndStep, (short)currentPlayer.GetMainBase().PlayerHqLevel);
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
