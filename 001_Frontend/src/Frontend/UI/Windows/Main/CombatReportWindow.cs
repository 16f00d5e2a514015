/*
 * Shows one combat report. The report is either fetched by GUID or taken from an object the caller
 * already holds. It is written into the header, base health, command point bars, rewards and
 * buttons through one proxy update, and button clicks are routed to other views or windows.
 * Loading goes from Open to OnCombatReportLoaded, or to its Legacy twin when Version.UseOldVersion
 * is set; that handler stores the report, asks for the NPC base state when the defender is an NPC
 * base, and only then calls UpdateLayout. The click handlers and the close logic share
 * m_CombatReport, m_bTargetNPCBaseIsNull and the replay counter, and Close resets them through
 * Clear.
 */
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.MDExtensions;
using Frontend.UI.Util;
using Frontend.UI.Windows.Inventory;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using MessengerFrontend;
using SimulationShared;
using SimulationShared.Combat;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Time = Frontend.UI.Util.Time;

namespace Frontend.UI.Windows.Main
{
    /// <summary>
    /// Registers with the back-button controller and the achievement controller while open; Close
    /// removes both registrations, so every Open path is meant to be paired with Close.
    /// </summary>
    public class CombatReportWindow : Window<MainUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        /// <summary>
        /// Report currently shown; null before the first load and after Clear. Most click handlers
        /// read it without a null check, so they need a loaded report.
        /// </summary>
        private CombatReport m_CombatReport;
        /// <summary>
        /// Set by Open(Guid) and not changed by Open(CombatReport). It decides the close behaviour
        /// in OnClickBtnClose and is sent as a byte when the report is shared.
        /// </summary>
        private SimCombatResult.ECombatReportType m_eCombatReportType;
        /// <summary>
        /// Counts Replay clicks since the last load; a non-zero value makes a non-spectator close
        /// switch back to the view recorded at load time.
        /// </summary>
        private int m_iReplayCountSinceReportLoad;
        /// <summary>
        /// True when the load happened while the own player's base view was active; OnClickBtnClose
        /// uses it to pick the own base or the region as the return target.
        /// </summary>
        private bool m_bPlayerInOwnBaseOnReportLoaded;
        /// <summary>
        /// Three states: null means no NPC base answer yet, true means the lookup returned no base,
        /// false means the base exists. Only OnGetNPCBaseState sets it, and Clear resets it to
        /// null.
        /// </summary>
        private bool? m_bTargetNPCBaseIsNull = null;

        /// <summary>
        /// Maps a control path suffix, appended to Name, to the tutorial component that must be
        /// unlocked before TryCheckUIUnlocks enables that button.
        /// </summary>
        private Dictionary<string, EUIUnlockableComponents> m_dUnlockableButtons;

        /// <summary>
        /// Layout groups that ShowLoadingData switches together: index 0 is the loading state,
        /// index 1 the loaded content.
        /// </summary>
        private readonly string[] LOADED_GROUP_NAMES = new string[]
        {
            "lgHeadline",
            "lgDateTime",
            "lgBaseHealth",
            "lgRewards",
            "lgCommandPoints",
            "lgReplay",
            "lgParticipants",
            "lgShareButton"
        };

        /// <summary>
        /// Screen rectangles of the reward item and the unlock item, refreshed by OnSizeChanged and
        /// read by OnInputDeviceUp to place the loot tooltip.
        /// </summary>
        private BoundingRect m_RectConsumableRewardItem;
        private BoundingRect m_RectUnlockedItem;
        /// <summary>
        /// Loot item id from the combat result, set in UpdateLayout; 0 or less hides the item area.
        /// </summary>
        private int m_iLootedItemMDId;

        /// <summary>
        /// Static, so one delegate is shared by all instances. It is created on the first load,
        /// points at the static OnCombatReportBinaryLoaded and is set back to null by
        /// ClearSupportWindowsData.
        /// </summary>
        private static Action<byte[]> Cb_ProcessCombatResultCompressdd;

        public CombatReportWindow(MainUI _UI) : base(_UI, "GUI/Combat/CombatReportWindow.raw.nui", EWindowLayer.Reports)
        {
            // The size handler is installed once for the window's lifetime, unlike the click and
            // input handlers that Open installs and Close removes.
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;

            m_dUnlockableButtons = new Dictionary<string, EUIUnlockableComponents>()
            {
                { ".swtCombatReportExists.grpContent.grpButtons.lgShareButton.content.swtShareButton@btnShare", EUIUnlockableComponents.MessengerButton }
            };

            // The close button is paired with the animation name btnAniClose; the other four
            // clickable controls are listed with an empty string.
            AchievementHighlightMap = new Dictionary<string, string>
            {
                { "@btnClose", "btnAniClose" },
                { "@btnReplay", "" },
                { "@btnShare", "" },
                { "@btnPlayerPortraitDefender", "" },
                { "@btnPlayerPortraitAttacker", "" }
            };
        }

        /// <summary>
        /// Registers the same layout file the constructor uses, so it can be loaded before the
        /// first Open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Combat/CombatReportWindow.raw.nui");
        }

        /// <summary>
        /// Opens for a report that still has to be fetched; loading placeholders stay visible until
        /// OnCombatReportLoaded fills the window or shows the not-found page.
        /// </summary>
        public void Open(Guid _combatReportGuid, SimCombatResult.ECombatReportType _eCombatReportType)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            // Cleared here and installed again by TrySetForceClickMode only when a guided
            // force-click is active.
            EventHandlers[EventType.ControlDisabledClicked] = null;
            EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
            EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            Application application = Application.Instance;
            // While the own player is the attacker of the current attack, no report is loaded and
            // the window stays closed; an error text is shown instead.
            if (application.CurrentViewType == View.EViewType.Combat && application.CombatView.CombatMode == View.ECombatMode.Attack)
            {
                CombatController combatController = application.CombatView.CombatController;

                if (combatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
                {
                    application.MainUI.ShowFadingErrorText(Localization.Translate("reports cannot be accessed while attacking"), "CodeRed");
                    return;
                }
            }

            // Stored before the asynchronous load, so close and share can use it as soon as the
            // window is open.
            m_eCombatReportType = _eCombatReportType;

            // Shows the report page with all loaded groups in their loading state; UpdateLayout
            // later switches them to the content.
            OnBeforeWindowOpen();
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();
            TrySetForceClickMode();

            // OnCombatReportLoaded shows the not-found page when it receives no report (or,
            // outside the legacy path, a report without ReportData).
            CombatReport.LoadViaGuid(_combatReportGuid, OnCombatReportLoaded);

            Open();
        }

        /// <summary>
        /// Opens for a report object the caller already holds. A report with a different GUID than
        /// the one kept goes through the full load handler. Otherwise the object is taken as is
        /// and, for NPC bases, the base state is fetched before the layout is drawn.
        /// </summary>
        public void Open(CombatReport _combatReport)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
            EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            // Only reached when a report is already kept and its GUID differs; with no report yet,
            // or the same GUID, the else branch runs.
            if (m_CombatReport != null && m_CombatReport.CombatReportGuid != _combatReport.CombatReportGuid)
            {
                OnCombatReportLoaded(_combatReport);
            }
            else
            {
                m_CombatReport = _combatReport;

                if (m_CombatReport.TargetType == CombatSetup.ETargetType.NPCBase)
                {
                    // Fetches the NPC base state when it is unknown or known to exist. If an
                    // earlier lookup found the base missing, the layout is drawn straight away and
                    // the missing state is kept for the defender portrait.
                    if (m_bTargetNPCBaseIsNull != true || !m_bTargetNPCBaseIsNull.HasValue)
                    {
                        NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
                        {
                            // The placeholders cover the time until OnGetNPCBaseState calls
                            // UpdateLayout.
                            ShowLoadingData(factory, true);
                        });
                        GameStateAccess.GetNPCBasesState(m_CombatReport.BaseIdDefender, false, OnGetNPCBaseState);
                    }
                    else
                    {
                        UpdateLayout();
                    }
                }
                else
                {
                    UpdateLayout();
                }
            }

            // Both Open paths register as data provider and re-evaluate the current achievement
            // with this window registered.
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();

            Application.Instance.Messenger.ChannelViewDeactivate();

            Open();
        }

        /// <summary>
        /// Closes the window, undoes the registrations made by Open, removes the click and input
        /// handlers, and finally drops the report.
        /// </summary>
        public void Close()
        {
            Close(true);

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            AchievementController.Instance.DeregisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();

            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.TouchEnd] = null;
            EventHandlers[EventType.MouseButtonUp] = null;

            // Must run before Clear, which nulls m_CombatReport. The messenger is asked to mark
            // the combat channel as read only when the own player was the defender of this combat.
            if (m_CombatReport != null && DataManager.OwnPlayer != null && m_CombatReport.CombatSetup.DefenderPlayerId == DataManager.OwnPlayer.PlayerId)
            {
                Application.Instance.Messenger.TryFakeCombatChannelReadState();
            }

            Clear();
        }

        /// <summary>
        /// Resets only the report and the NPC base state; the load handlers reset the replay
        /// counter and the own-base flag themselves.
        /// </summary>
        private void Clear()
        {
            m_bTargetNPCBaseIsNull = null;
            m_CombatReport = null;
        }

        /// <summary>
        /// Selects page 0 of swtCombatReportExists, the report page, and puts every loaded group
        /// into its loading state.
        /// </summary>
        private void OnBeforeWindowOpen()
        {
            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                SwitchProxy swtCombatReportExists = factory.Create<SwitchProxy>(string.Format("{0}.swtCombatReportExists@", Name));
                swtCombatReportExists.CurrentIndex = 0;
                ShowLoadingData(factory, true);
            });
        }

        /// <summary>
        /// Records the screen rectangle of each tooltip anchor whenever its layout changes, by
        /// transforming the local bounds with the node-to-screen matrix from the event data.
        /// </summary>
        private void OnSizeChanged(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "InventoryDisplayItem")
            {
                WindowSizeEventData sizeInfo = (WindowSizeEventData)_eventProperties.Data;
                m_RectConsumableRewardItem = Matrix3x2.TransformRect(sizeInfo.NodeToScreenMatrix, sizeInfo.BoundingRectLocal);
            }
            else if (_eventProperties.SourceName == "wndUnlockItem")
            {
                WindowSizeEventData sizeInfo = (WindowSizeEventData)_eventProperties.Data;
                m_RectUnlockedItem = Matrix3x2.TransformRect(sizeInfo.NodeToScreenMatrix, sizeInfo.BoundingRectLocal);
            }
        }

        /// <summary>
        /// Asks the achievement controller whether a guided step restricts clicks in this window;
        /// the allowed paths are written to m_aAchievementForceClickPaths.
        /// </summary>
        private void TrySetForceClickMode()
        {
            IsUnderGuideForceClick = AchievementController.Instance.IsUnderForceClick<MainUI>(this, out m_aAchievementForceClickPaths);

            if (IsUnderGuideForceClick)
            {
                EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClick;
            }
        }

        /// <summary>
        /// Reached only through the handler set in TrySetForceClickMode; it tells the player to
        /// follow the guide instead of acting on the disabled control.
        /// </summary>
        private void OnControlDisabledClick(EventProperties _eventProperties)
        {
            if (IsUnderGuideForceClick)
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorFollowGuide"), "CodeRed");
            }
        }

        /// <summary>
        /// The back button behaves exactly like the close button, including the view switch done on
        /// close.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            OnClickBtnClose();
        }

        /// <summary>
        /// Dispatches clicks by control name. Clicks are ignored unless the window is in the Opened
        /// state.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (WindowState != EWindowState.Opened)
            {
                return;
            }

            string sourceName = _eventProperties.SourceName;
            // Close is handled first and does not need a loaded report, so it also works on the
            // not-found page.
            if (sourceName == "btnClose")
            {
                OnClickBtnClose();
                return;
            }

            Application application = Application.Instance;

            switch (sourceName)
            {
                // Goes to the own main base: spectate mode while an attack is incoming, otherwise
                // the normal own-base view. The window closes and the messenger slides out in both
                // cases.
                case "btnGoToOwnBase":
                    long ownMainBaseId = DataManager.OwnPlayer.MainBase;
                    IBase ownMainBase = DataManager.World.GetBases(ownMainBaseId);

                    if (ownMainBase != null && ownMainBase.IncomingAttackId > 0L)
                    {
                        application.SwitchToView(View.EViewType.Combat, new View.CombatViewParameter(View.ECombatMode.Spectate, ownMainBaseId, CombatSetup.ETargetType.PlayerBase));
                    }
                    else
                    {
                        application.SwitchToView(View.EViewType.Base, new View.BaseViewParameter(View.EBaseViewMode.OwnBase, ownMainBaseId, CombatSetup.ETargetType.PlayerBase));
                    }

                    Close();
                    application.MainUI.SlideOutMessengerWindow();

                    break;
                case "btnShare":
                    MessengerWindow messenger = application.Messenger;
                    // The callback receives the chosen channel id; nothing is sent unless it is
                    // positive.
                    messenger.OpenChannelSelection((long _channelId) =>
                    {
                        if (_channelId > 0)
                        {
                            // GameStateCommand pairs the Begin call with its End callback. The
                            // channel id, the report GUID and the report type cast to byte are
                            // sent.
                            DataManager.GameStateCommand((AsyncCallback a) =>
                            {
                                DataManager.GameStateChannel.BeginCreateLinkMessageReport(_channelId, m_CombatReport.CombatReportGuid, (byte)m_eCombatReportType, a, null);
                            },
                            (IAsyncResult a) =>
                            {
                                ESimulationErrorCode rc = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessageReport(a);
                                // Only an invalid report GUID produces an error text; other return
                                // codes are not shown.
                                if (rc == ESimulationErrorCode.InvalidReportGuid)
                                {
                                    application.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorReportInvalid"), "CodeRed");
                                }
                            });
                            // The window closes right after the request is issued, without waiting
                            // for the End callback.
                            OnClickBtnClose();
                        }
                    });
                    break;
                case "btnReplay":
                    // Closing and sliding out the messenger happen in the completion callback
                    // given to SwitchToView, not immediately. The counter goes up right away, so a
                    // later close from this window returns to the view recorded at load time.
                    application.SwitchToView(View.EViewType.Combat, new View.CombatViewParameter(View.ECombatMode.Replay, m_CombatReport), 
                        () =>
                        {
                            Close();
                            application.MainUI.SlideOutMessengerWindow();
                        });
                    m_iReplayCountSinceReportLoad++;
                    break;
                case "btnPlayerPortraitAttacker":
                    // For an attacker with a base, a positive player id opens the base information
                    // for that base. Otherwise only the display name and tech level are shown
                    // through OpenCounterAttack.
                    if (m_CombatReport.BaseIdAttacker > 0L)
                    {
                        if (m_CombatReport.PlayerIdAttacker > 0)
                        {
                            application.RegionView.UI.BaseInformationWindow.Open(m_CombatReport.BaseIdAttacker);
                        }
                        else
                        {
                            application.RegionView.UI.BaseInformationWindow.OpenCounterAttack(m_CombatReport.DisplayNameAttacker, m_CombatReport.PlayerTechLevelAttacker);
                        }
                    }
                    break;
                case "btnPlayerPortraitDefender":
                    // For a defender with a base id, a lookup that found the NPC base missing
                    // stops with an error. NPC bases and own forts open the outpost window, player
                    // bases open the base window, and other target types do nothing.
                    if (m_CombatReport.BaseIdDefender > 0)
                    {
                        if (m_bTargetNPCBaseIsNull == true)
                        {
                            application.MainUI.ShowFadingErrorText(Localization.Translate("This NPC Base does not exist"), "CodeRed");
                            return;
                        }

                        if (m_CombatReport.TargetType == CombatSetup.ETargetType.NPCBase || m_CombatReport.TargetType == CombatSetup.ETargetType.OwnFort)
                        {
                            application.RegionView.UI.OutpostInformationWindow.Open(m_CombatReport.BaseIdDefender);
                        }
                        else if (m_CombatReport.TargetType == CombatSetup.ETargetType.PlayerBase)
                        {
                            application.RegionView.UI.BaseInformationWindow.Open(m_CombatReport.BaseIdDefender);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Places the loot tooltip when a press ends on the reward or unlock item. Offsets are
        /// measured from the main window centre: X to the item's centre, Y to its top edge.
        /// Example: item centre X 600 and window centre X 480 give 120.
        /// </summary>
        private void OnInputDeviceUp(EventProperties _eventProperties)
        {
            bool bPositionFound = false;
            float fPositionX = 0f;
            float fPositionY = 0f;
            // Matched by path fragments, so a press that ends on any child control inside the item
            // counts.
            if (_eventProperties.SourcePath.Contains(".consumableRewardItem."))
            {
                fPositionX = m_RectConsumableRewardItem.Center.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
                fPositionY = m_RectConsumableRewardItem.TopLeft.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;
                bPositionFound = true;
            }
            else if (_eventProperties.SourcePath.Contains(".wndUnlockItem."))
            {
                fPositionX = m_RectUnlockedItem.Center.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
                fPositionY = m_RectUnlockedItem.TopLeft.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;
                bPositionFound = true;
            }

            if (bPositionFound)
            {
                // Uses the item id stored by the last UpdateLayout.
                Application.Instance.MainUI.ShowConsumableItemTooltip(m_iLootedItemMDId, fPositionX, fPositionY);
            }
        }

        /// <summary>
        /// Decides which view to show before closing. Spectator reports go to the region when the
        /// report is missing or the target ended at 0 % health, to the own base or its ongoing
        /// combat when the target was the own main base, and to the defender base otherwise. Other
        /// report types switch views only after a replay was started from this window; without one
        /// the current view stays.
        /// </summary>
        private void OnClickBtnClose()
        {
            Application application = Application.Instance;
            if (m_eCombatReportType == SimCombatResult.ECombatReportType.Spectator)
            {
                if (m_CombatReport != null)
                {
                    // A target left at 0 % base health is not visited; the region view is shown
                    // instead.
                    if (m_CombatReport.BaseHealthPercentTarget == 0)
                    {
                        application.SwitchToView(View.EViewType.Region);
                    }
                    else
                    {
                        long iTargetBaseId = m_CombatReport.BaseIdDefender;
                        IBase ownMainBase = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);

                        if (ownMainBase != null && iTargetBaseId == ownMainBase.Id)
                        {
                            if (ownMainBase.IncomingAttackId > 0L)
                            {
                                application.SwitchToView(View.EViewType.Combat, new View.CombatViewParameter(View.ECombatMode.Spectate, iTargetBaseId, CombatSetup.ETargetType.PlayerBase));
                            }
                            else
                            {
                                application.SwitchToView(View.EViewType.Base, new View.BaseViewParameter(View.EBaseViewMode.OwnBase, iTargetBaseId, CombatSetup.ETargetType.PlayerBase));
                            }
                        }
                        else
                        {
                            TryScoutDefenderBase();
                        }
                    }
                }
                else
                {
                    application.SwitchToView(View.EViewType.Region);
                }
            }
            else
            {
                // A replay replaced the earlier view, so the view from load time is restored: the
                // own main base if the player was in it, the region otherwise.
                if (m_iReplayCountSinceReportLoad > 0)
                {
                    if (m_bPlayerInOwnBaseOnReportLoaded)
                    {
                        IBase ownMainBase = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
                        // If the own main base is not found, no view switch happens, but the
                        // window still closes.
                        if (ownMainBase != null)
                        {
                            application.SwitchToView(View.EViewType.Base, new View.BaseViewParameter(View.EBaseViewMode.OwnBase, ownMainBase.Id, CombatSetup.ETargetType.PlayerBase));
                        }
                    }
                    else
                    {
                        application.SwitchToView(View.EViewType.Region);
                    }
                }
            }

            // Runs on every branch, so the window always closes, even when no view switch took
            // place.
            Close();
        }

        /// <summary>
        /// Receives the fetched report. A report with ReportData resets the window state, records
        /// the current view for the replay return, draws the layout (after the NPC base lookup for
        /// NPC targets) and requests the raw report bytes. Without one, page 1 of
        /// swtCombatReportExists, the not-found page, is shown.
        /// </summary>
        private void OnCombatReportLoaded(CombatReport _combatReport)
        {
            if (Version.UseOldVersion)
            {
                OnCombatReportLoadedLegacy(_combatReport);
                return;
            }

            if (_combatReport != null && _combatReport.ReportData != null)
            {
                // Drops the previous report and NPC base state first, so a missing-base flag from
                // an earlier report cannot block the defender portrait of this one.
                Clear();

                Application application = Application.Instance;
                m_iReplayCountSinceReportLoad = 0;
                m_bPlayerInOwnBaseOnReportLoaded = false;
                if (application.CurrentViewType == View.EViewType.Base && application.BaseView.IsOwnPlayerBase)
                {
                    m_bPlayerInOwnBaseOnReportLoaded = true;
                }
                // The main UI keeps this flag to know where to return after a replay of this
                // report.
                application.MainUI.SetReturnToOwnBaseAfterCombatReplay(m_bPlayerInOwnBaseOnReportLoaded);

                m_CombatReport = _combatReport;

                // For NPC bases the layout waits for OnGetNPCBaseState, which records whether the
                // base still exists and then calls UpdateLayout.
                if (m_CombatReport.TargetType == CombatSetup.ETargetType.NPCBase)
                {
                    GameStateAccess.GetNPCBasesState(m_CombatReport.BaseIdDefender, false, OnGetNPCBaseState);
                }
                else
                {
                    UpdateLayout();
                }

                // Any exception from starting the binary request is caught and dropped, so the
                // displayed report is unaffected by what happens to the raw data.
                try
                {
                    // The delegate is created once and reused by later loads until
                    // ClearSupportWindowsData sets it back to null.
                    if (Cb_ProcessCombatResultCompressdd == null)
                    {
                        Cb_ProcessCombatResultCompressdd = OnCombatReportBinaryLoaded;
                    }
                    CombatReport.LoadBinaryViaGuid(m_CombatReport.CombatReportGuid, Cb_ProcessCombatResultCompressdd);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
                {
                    SwitchProxy swtCombatReportExists = factory.Create<SwitchProxy>(string.Format("{0}.swtCombatReportExists@", Name));
                    swtCombatReportExists.CurrentIndex = 1;
                });
            }
        }

        /// <summary>
        /// Same flow as OnCombatReportLoaded, used when Version.UseOldVersion is set. It requires
        /// only a non-null report and does not check ReportData.
        /// </summary>
        private void OnCombatReportLoadedLegacy(CombatReport _combatReport)
        {
            if (_combatReport == null)
            {
                NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
                {
                    SwitchProxy swtCombatReportExists = factory.Create<SwitchProxy>(string.Format("{0}.swtCombatReportExists@", Name));
                    swtCombatReportExists.CurrentIndex = 1;
                });
                return;
            }

            Clear();

            Application application = Application.Instance;
            m_iReplayCountSinceReportLoad = 0;
            m_bPlayerInOwnBaseOnReportLoaded = application.CurrentViewType == View.EViewType.Base && application.BaseView.IsOwnPlayerBase;
            application.MainUI.SetReturnToOwnBaseAfterCombatReplay(m_bPlayerInOwnBaseOnReportLoaded);

            m_CombatReport = _combatReport;

            if (m_CombatReport.TargetType == CombatSetup.ETargetType.NPCBase)
            {
                GameStateAccess.GetNPCBasesState(m_CombatReport.BaseIdDefender, false, OnGetNPCBaseState);
            }
            else
            {
                UpdateLayout();
            }

            try
            {
                if (Cb_ProcessCombatResultCompressdd == null)
                {
                    Cb_ProcessCombatResultCompressdd = OnCombatReportBinaryLoaded;
                }
                CombatReport.LoadBinaryViaGuid(m_CombatReport.CombatReportGuid, Cb_ProcessCombatResultCompressdd);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deflate-compresses the raw report bytes and passes them Base64-encoded to
        /// SetCheatWindowReportDump; null or empty input does nothing.
        /// </summary>
        private static void OnCombatReportBinaryLoaded(byte[] _data)
        {
            if (_data != null && _data.Length > 0)
            {
                byte[] compresseReportdata = null;
                using (MemoryStream mem = new MemoryStream())
                {
                    using (DeflateStream stream = new DeflateStream(mem, CompressionMode.Compress))
                    {
                        stream.Write(_data, 0, _data.Length);
                    }
                    // The DeflateStream has been disposed at this point, so its final block is
                    // written; MemoryStream.ToArray still works after the stream is closed.
                    compresseReportdata = mem.ToArray();
                }
                if (compresseReportdata != null && compresseReportdata.Length > 0)
                {
                    Application.Instance.MainUI.SetCheatWindowReportDump(Convert.ToBase64String(compresseReportdata));
                }
            }
        }

        /// <summary>
        /// Callback of GetNPCBasesState: a null base sets the missing flag to true, any base sets
        /// it to false, then the layout is drawn.
        /// </summary>
        private void OnGetNPCBaseState(INPCBase _npcBaseData)
        {
            m_bTargetNPCBaseIsNull = _npcBaseData == null;

            UpdateLayout();
        }

        /// <summary>
        /// Called when closing a spectator report whose target is not the own main base; it does
        /// nothing for a non-positive base id.
        /// </summary>
        private void TryScoutDefenderBase()
        {
            if (Version.UseOldVersion)
            {
                TryScoutDefenderBaseLegacy();
                return;
            }

            long iTargetBaseId = m_CombatReport.BaseIdDefender;
            if (iTargetBaseId > 0L)
            {
                Application application = Application.Instance;
                // The id is looked up as an NPC base and as a base; an incoming attack on either
                // result leads to spectate mode.
                INPCBase targetNPCBase = DataManager.World.GetNPCBases(iTargetBaseId);
                IBase targetBase = DataManager.World.GetBases(iTargetBaseId);

                if ((targetBase != null && targetBase.IncomingAttackId > 0L) || 
                    (targetNPCBase != null && targetNPCBase.IncomingAttackId > 0L))
                {
                    // We found that the target base is under attack, so we view it as spectator...
                    application.SwitchToView(View.EViewType.Combat, new View.CombatViewParameter(View.ECombatMode.Spectate, iTargetBaseId, m_CombatReport.TargetType));
                }
                else
                {
                    // None means undecided; each following check runs only while the mode is still
                    // None.
                    View.EBaseViewMode eBaseViewMode = View.EBaseViewMode.None;

                    // First, check if it's an own fort
                    if (m_CombatReport.TargetType == CombatSetup.ETargetType.OwnFort)
                    {
                        eBaseViewMode = View.EBaseViewMode.VisitBase;
                    }

                    // Second, check if the target's owner is the own player
                    if (eBaseViewMode == View.EBaseViewMode.None && m_CombatReport.PlayerIdDefenderOwner == DataManager.OwnPlayer.PlayerId)
                    {
                        // If so, we can simply visit it
                        eBaseViewMode = View.EBaseViewMode.VisitBase;
                    }

                    // If it's still unknown how to view the target base, we support it if friendly and scout it otherwise
                    if (eBaseViewMode == View.EBaseViewMode.None)
                    {
                        // For other owners: visit when the defender alliance counts as friendly
                        // for the own player, scout otherwise.
                        eBaseViewMode = (DataManager.OwnPlayer.IsTargetConsideredFriendly(m_CombatReport.CombatSetup.DefenderAllianceId)) ? View.EBaseViewMode.VisitBase : View.EBaseViewMode.Scout;
                    }

                    application.SwitchToView(View.EViewType.Base, new View.BaseViewParameter(eBaseViewMode, iTargetBaseId, m_CombatReport.TargetType));
                }
            }
        }

        /// <summary>
        /// Like TryScoutDefenderBase, used when Version.UseOldVersion is set, except that a target
        /// not under attack is always scouted.
        /// </summary>
        private void TryScoutDefenderBaseLegacy()
        {
            long iTargetBaseId = m_CombatReport.BaseIdDefender;
            if (iTargetBaseId <= 0L)
            {
                return;
            }

            Application application = Application.Instance;
            INPCBase targetNPCBase = DataManager.World.GetNPCBases(iTargetBaseId);
            IBase targetBase = DataManager.World.GetBases(iTargetBaseId);

            bool bUnderAttack = (targetBase != null && targetBase.IncomingAttackId > 0L) ||
                (targetNPCBase != null && targetNPCBase.IncomingAttackId > 0L);

            if (bUnderAttack)
            {
                application.SwitchToView(View.EViewType.Combat, new View.CombatViewParameter(View.ECombatMode.Spectate, iTargetBaseId, m_CombatReport.TargetType));
            }
            else
            {
                application.SwitchToView(View.EViewType.Base, new View.BaseViewParameter(View.EBaseViewMode.Scout, iTargetBaseId, m_CombatReport.TargetType));
            }
        }

        /// <summary>
        /// Collects the report values into locals, then writes every control in one proxy update
        /// that also ends the loading state. The defaults ('-' names, tech level 1, zero amounts,
        /// current time) appear when the report, its setup or its result is null.
        /// </summary>
        private void UpdateLayout()
        {
            DateTime reportTimeStamp = DateTime.Now;
            string sPlayerNameAttacker = "-";
            string sPlayerNameDefender = "-";
            string sAllianceNameAttacker = "-";
            string sAllianceNameDefender = "-";
            string sFactionColorAttacker = "";
            string sFactionColorDefender = "";

            long iPlayerIdAttacker = -1;
            long iPlayerIdDefender = -1;
            Dictionary<EResourceType, long> resourceReward = null;
            long iLootAmountSteel = 0;
            long iLootAmountOil = 0;
            long iLootAmountProgression = 0;
            int iSpentCommandPoints = 0;
            short iInitialCommandPoints = 0;
            int iMaxCommandPoints = 0;
            int iPlayerTechLevelAttacker = 1;
            int iPlayerTechLevelDefender = 1;
            byte iBaseHealthPercent = 0;
            bool bReplayAvailable = false;
            {
                if (m_CombatReport != null)
                {
                    CombatSetup combatSetup = m_CombatReport.CombatSetup;
                    SimCombatResult combatResult = m_CombatReport.SimCombatResult;

                    if (combatSetup != null &&
                        combatResult != null)
                    {
                        sPlayerNameAttacker = m_CombatReport.DisplayNameAttacker;
                        sPlayerNameDefender = m_CombatReport.DisplayNameDefender;
                        sAllianceNameAttacker = m_CombatReport.DisplayNameAllianceAttacker;
                        sAllianceNameDefender = m_CombatReport.DisplayNameAllianceDefender;
                        iPlayerIdAttacker = m_CombatReport.PlayerIdAttacker;
                        iPlayerIdDefender = m_CombatReport.PlayerIdDefender;
                        iPlayerTechLevelAttacker = (int)m_CombatReport.PlayerTechLevelAttacker;
                        iPlayerTechLevelDefender = (int)m_CombatReport.PlayerTechLevelDefender;
                        iBaseHealthPercent = m_CombatReport.BaseHealthPercentTarget;
                        iInitialCommandPoints = combatSetup.CommandPoints;
                        // At least 1, so the slider divisions below never divide by zero. Example:
                        // initial 50 and max 40 give 50; initial 0 and max 0 give 1.
                        iMaxCommandPoints = Math.Max((short)1, Math.Max(combatSetup.CommandPointsMax, iInitialCommandPoints));
                        bReplayAvailable = m_CombatReport.ReplayAvailable;
                        // The result time is converted to local time for display.
                        reportTimeStamp = combatResult.TimeStamp.ToLocalTime();
                        resourceReward = combatResult.ResourceReward;
                        // Stored on the instance because OnInputDeviceUp needs the same id for the
                        // tooltip.
                        m_iLootedItemMDId = combatResult.IdMDItemLoot;

                        if (resourceReward != null)
                        {
                            // A resource type missing from the dictionary leaves its amount at 0,
                            // which hides that row.
                            resourceReward.TryGetValue(EResourceType.GrindResource, out iLootAmountSteel);
                            resourceReward.TryGetValue(EResourceType.SpeedupResource, out iLootAmountOil);
                            resourceReward.TryGetValue(EResourceType.ProgressResource, out iLootAmountProgression);
                        }

                        // Spent points are the command point cost of each lost unit type times its
                        // lost count. Example: 4 lost units of cost 3 and 2 of cost 5 give 22.
                        if (combatResult.UnitLostSource != null)
                        {
                            foreach (KeyValuePair<EUnitType, short> lostUnit in combatResult.UnitLostSource)
                            {
                                MDUnit mdUnit = MDMain.Instance.Units.GetByKey(lostUnit.Key);
                                iSpentCommandPoints += mdUnit.CommandPointCost * lostUnit.Value;
                            }
                        }

                        sFactionColorAttacker = NUIColors.GetFactionColor(iPlayerIdAttacker, combatSetup.AttackerAllianceId);

                        // When the defender base has an owner player, that owner's colour is used;
                        // otherwise the colour of the defending player id is used.
                        if (combatSetup.DefenderOwnerPlayerId > 0)
                        {
                            sFactionColorDefender = NUIColors.GetFactionColor(combatSetup.DefenderOwnerPlayerId, combatSetup.DefenderAllianceId);
                        }
                        else
                        {
                            sFactionColorDefender = NUIColors.GetFactionColor(iPlayerIdDefender, combatSetup.DefenderAllianceId);
                        }
                    }
                }
            }

            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                ShowLoadingData(factory, false);

                #region Header

                LabelProxy lblHeadline = factory.Create<LabelProxy>(Name + "@lblHeadline");
                lblHeadline.Text = CombatReport.GetCombatReportTitle(m_CombatReport);

                LabelProxy lblDateTime = factory.Create<LabelProxy>(Name + "@lblDateTime");
                lblDateTime.Text = Time.FormatDateTime(reportTimeStamp);

                LabelProxy lblPlayerNameAttacker = factory.Create<LabelProxy>(Name + ".btnPlayerPortraitAttacker@lblPlayerName");
                lblPlayerNameAttacker.Text = sPlayerNameAttacker;

                LabelProxy lblPlayerTechLevelAttacker = factory.Create<LabelProxy>(Name + ".btnPlayerPortraitAttacker@lblTechLevel");
                lblPlayerTechLevelAttacker.Text = iPlayerTechLevelAttacker.ToString();

                LabelProxy lblAllianceNameAttacker = factory.Create<LabelProxy>(Name + ".btnPlayerPortraitAttacker@lblAllianceName");
                lblAllianceNameAttacker.Text = sAllianceNameAttacker;

                LabelProxy lblPlayerNameDefender = factory.Create<LabelProxy>(Name + ".btnPlayerPortraitDefender@lblPlayerName");
                lblPlayerNameDefender.Text = sPlayerNameDefender;

                LabelProxy lblPlayerTechLevelDefender = factory.Create<LabelProxy>(Name + ".btnPlayerPortraitDefender@lblTechLevel");
                lblPlayerTechLevelDefender.Text = iPlayerTechLevelDefender.ToString();

                LabelProxy lblAllianceNameDefender = factory.Create<LabelProxy>(Name + ".btnPlayerPortraitDefender@lblAllianceName");
                lblAllianceNameDefender.Text = sAllianceNameDefender;

                BitmapProxy bmpBgrAttacker = factory.Create<BitmapProxy>(string.Format("{0}@bmpBgrAttacker", Name));
                bmpBgrAttacker.Color = sFactionColorAttacker;

                BitmapProxy bmpBgrDefender = factory.Create<BitmapProxy>(string.Format("{0}@bmpBgrDefender", Name));
                bmpBgrDefender.Color = sFactionColorDefender;

                #endregion

                #region Content

                LabelProxy lblBaseHealth = factory.Create<LabelProxy>(Name + ".grpContent.lgBaseHealth.lblBaseHealth@");
                lblBaseHealth.Text = Localization.TranslateFormat("Base health: {0}%", iBaseHealthPercent);

                SliderProxy sldPoints = factory.Create<SliderProxy>(string.Format("{0}@sldPoints", Name));
                // Remaining command points as a percentage of the maximum, using integer division,
                // with Min capping only from above. Example: initial 50, spent 20, max 80 gives 30
                // * 100 / 80 = 37; a spend above the initial value gives a negative result.
                sldPoints.Value = Math.Min(((iInitialCommandPoints - iSpentCommandPoints) * 100) / iMaxCommandPoints, 100);

                SliderProxy sldStorage = factory.Create<SliderProxy>(string.Format("{0}@sldStorage", Name));
                // Initial points as a percentage of the maximum; initial 50 and max 80 give 62.
                sldStorage.Value = Math.Min(iInitialCommandPoints * 100 / iMaxCommandPoints, 100);

                LabelProxy lblPoints = factory.Create<LabelProxy>(string.Format("{0}@lblPoints", Name));
                lblPoints.Text = Numbers.Format(iInitialCommandPoints - iSpentCommandPoints, Numbers.ERoundingMode.Floor);

                LabelProxy lblCommandPointAmount = factory.Create<LabelProxy>(string.Format("{0}@lblCommandPointAmount", Name));
                // Shows the spend as a negative number, so 22 becomes -22.
                lblCommandPointAmount.Text = Numbers.Format(iSpentCommandPoints * -1);

                SwitchProxy swtReports = factory.Create<SwitchProxy>(string.Format("{0}.ReportRewardDisplay.grpHeader.lgRewards.swtRewards@", Name));
                // Page 1 with rewards is shown when any resource entry or a looted item exists,
                // page 0 otherwise. An entry of another resource type selects page 1 while all
                // three amount rows stay hidden.
                if ((resourceReward != null && resourceReward.Count > 0) || m_iLootedItemMDId > 0)
                {
                    swtReports.CurrentIndex = 1;

                    SwitchProxy swtSteelLootVisibility = factory.Create<SwitchProxy>(Name + ".swtSteelLootVisibility@");
                    SwitchProxy swtOilLootVisibility = factory.Create<SwitchProxy>(Name + ".swtOilLootVisibility@");
                    SwitchProxy swtProgressLootVisibility = factory.Create<SwitchProxy>(Name + ".swtProgressLootVisibility@");
                    SwitchProxy swtLootedItemVisibility = factory.Create<SwitchProxy>(Name + ".swtLootedItem@");

                    // For each resource, index 0 shows the amount row and index 1 hides it.
                    if (iLootAmountSteel > 0)
                    {
                        LabelProxy lblLootSteel = factory.Create<LabelProxy>(string.Format("{0}.ReportRewardDisplay.grpHeader.lgRewards.swtRewards.grpContent.icnlblSteel@.lblText", Name));
                        lblLootSteel.Text = Numbers.Format(iLootAmountSteel, Numbers.ERoundingMode.Floor);
                        swtSteelLootVisibility.CurrentIndex = 0;
                    }
                    else
                    {
                        swtSteelLootVisibility.CurrentIndex = 1;
                    }

                    if (iLootAmountOil > 0)
                    {
                        LabelProxy lblLootOil = factory.Create<LabelProxy>(string.Format("{0}.ReportRewardDisplay.grpHeader.lgRewards.swtRewards.grpContent.icnlblOil@.lblText", Name));
                        lblLootOil.Text = Numbers.Format(iLootAmountOil, Numbers.ERoundingMode.Floor);
                        swtOilLootVisibility.CurrentIndex = 0;
                    }
                    else
                    {
                        swtOilLootVisibility.CurrentIndex = 1;
                    }

                    if (iLootAmountProgression > 0)
                    {
                        LabelProxy lblLootProgression = factory.Create<LabelProxy>(string.Format("{0}.ReportRewardDisplay.grpHeader.lgRewards.swtRewards.grpContent.icnlblProgression@.lblText", Name));
                        lblLootProgression.Text = Numbers.Format(iLootAmountProgression, Numbers.ERoundingMode.Floor);
                        swtProgressLootVisibility.CurrentIndex = 0;
                    }
                    else
                    {
                        swtProgressLootVisibility.CurrentIndex = 1;
                    }

                    if (m_iLootedItemMDId > 0)
                    {
                        MDItem mdLootedItem = MDMain.Instance.Items.GetById(m_iLootedItemMDId);
                        // Auto-consume items are shown as an unlock image. Other items are drawn
                        // through InventoryDisplayItem under the consumableRewardItem path, which
                        // OnInputDeviceUp matches for the tooltip.
                        if (mdLootedItem.IsCategoryAutoConsume)
                        {
                            swtLootedItemVisibility.SetCurrentIndexByChildName("grpUnlockItem");

                            BitmapProxy bmpUnlockImage = factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
                            bmpUnlockImage.Texture = mdLootedItem.GetIconReference();
                        }
                        else
                        {
                            swtLootedItemVisibility.SetCurrentIndexByChildName("grpConsumableItem");

                            InventoryDisplayItem.UpdateLayout(factory, Name + ".consumableRewardItem", m_iLootedItemMDId);
                        }
                    }
                    else
                    {
                        swtLootedItemVisibility.SetCurrentIndexByChildName("grpEmpty");
                    }
                }
                else
                {
                    swtReports.CurrentIndex = 0;
                }

                // Both button switches are set to index 1 on every layout; whether replay can be
                // used depends only on btnReplay.Enabled.
                SwitchProxy swtShareButtonNoMessenger = factory.Create<SwitchProxy>(string.Format("{0}.grpButtons.lgShareButton.swtShareButton@", Name));
                swtShareButtonNoMessenger.CurrentIndex = 1;

                ButtonProxy btnReplay = factory.Create<ButtonProxy>(string.Format("{0}.btnReplay@", Name));
                btnReplay.Enabled = bReplayAvailable;

                SwitchProxy swtReplayButtonNoMessenger = factory.Create<SwitchProxy>(string.Format("{0}.grpContent.grpButtons.lgReplay.content.swtReplay@", Name));
                swtReplayButtonNoMessenger.CurrentIndex = 1;

                // Page 0 is the report page, selected even when an earlier load had shown the
                // not-found page.
                SwitchProxy swtCombatReportExists = factory.Create<SwitchProxy>(string.Format("{0}.swtCombatReportExists@", Name));
                swtCombatReportExists.CurrentIndex = 0;

                ScrollGroupProxy scrollUnits = factory.Create<ScrollGroupProxy>(string.Format("{0}@scrollUnits", Name));
                scrollUnits.ScrollToHome();

                #endregion
            });

            // Both run after the layout update is sent; TryCheckUIUnlocks sends its own update for
            // the enabled state of the mapped buttons.
            TryCheckUIUnlocks();
            TrySetAchievementForceClickEnabledState(false);
        }

        /// <summary>
        /// Acts only while the own player has not completed the tutorial: each mapped button is
        /// enabled exactly when its component is unlocked. The open state and the player are
        /// checked again inside the update callback.
        /// </summary>
        private void TryCheckUIUnlocks()
        {
            if (IsOpen && DataManager.OwnPlayer != null && !DataManager.OwnPlayer.HasFTUECompleted())
            {
                NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
                {
                    foreach (KeyValuePair<string, EUIUnlockableComponents> kvp in m_dUnlockableButtons)
                    {
                        if (IsOpen && DataManager.OwnPlayer != null)
                        {
                            ButtonProxy btnUnlockable = factory.Create<ButtonProxy>(Name + kvp.Key);
                            btnUnlockable.Enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(kvp.Value);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Called with true when the window opens or NPC data is fetched, and with false at the
        /// start of UpdateLayout's update.
        /// </summary>
        private void ShowLoadingData(ProxyFactory _factory, bool _bDataIsLoading)
        {
            for (int n = 0; n < LOADED_GROUP_NAMES.Length; n++)
            {
                SwitchProxy switchLayout = _factory.Create<SwitchProxy>(string.Format("{0}@{1}", Name, LOADED_GROUP_NAMES[n]));
                switchLayout.CurrentIndex = _bDataIsLoading ? 0 : 1;
            }
        }

        /// <summary>
        /// Lets achievement steps that wait for an open window recognise this one while it is
        /// registered as data provider, between Open and Close.
        /// </summary>
        MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
        {
            return new MDGuidedAchievementStepConditionUIWindowOpen()
            {
                UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.CombatReportWindow
            };
        }

        #region Support Methode

        /// <summary>
        /// Dropping the static delegate makes the next load create it again.
        /// </summary>
        public static void ClearSupportWindowsData()
        {
            Cb_ProcessCombatResultCompressdd = null;
        }

        #endregion

        /// <summary>
        /// Resets static window state on a version change; the only static state reset is the
        /// binary-load delegate.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ClearSupportWindowsData();
        }
    }
}
