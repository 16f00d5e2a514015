/*
 * Shows the context menu over a selected region-map entity and turns its buttons into attack,
 * scout or visit, enter, spectate, support, move, report and info actions. Open copies what the
 * entity exposes, sends at most one server request for its kind, draws a provisional layout and
 * opens hidden; UpdatePosition then raises a size event whose handler places the window beside the
 * entity and shows it. Server callbacks fill the target fields and redraw through UpdateLayout,
 * whose per-kind overloads assign actions to slots via UpdateButton. Clicks map back through
 * m_LookupButtonAction and are refused with any text in m_LookupBlockedReason. Close removes
 * Open's subscriptions and cancels pending requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameState;
using GameStateServer;

using Frontend.Achievements;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.MDExtensions;
using Frontend.Sound;
using Frontend.UI.Windows;
using Frontend.UI.Util;
using Frontend.View;
using Frontend.View.Base;
using Frontend.View.Region;
using Frontend.View.Region.Markers;
using Frontend.View.Region.VisEntities;
using Frontend.View.Region.ViewModes;
using Frontend.UI.Windows.Inventory;

using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Layout;
using Magma.NUI.Proxy;

using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Scene;
using SyraLin.Sound;
using SyraLin.Math;
using SyraLin.Util;

using SimulationShared;
using SimulationShared.Combat;
using SimulationShared.Support;
using EOwnerType = SimulationShared.TerritoryCalculator.EOwnerType;
using ETargetType = SimulationShared.Combat.CombatSetup.ETargetType;
using Time = Frontend.UI.Util.Time;


namespace Frontend.UI.Windows.Region
{
    /// <summary>
    /// Holds one target at a time in m_VisEntity together with cached server results. Every
    /// UpdateLayout overload, UpdateButton and the click handlers read these fields, so Open resets
    /// them before any of those run, and the async callbacks compare the stored base id before
    /// applying a result.
    /// </summary>
    public class RegionContextMenuWindow : Window<RegionUI>, IMovableGuideUIHighlight
    {
        /// <summary>
        /// Button slots. F1 to F3 sit inside the swtBtn1Visible to swtBtn3Visible switches that
        /// SetButtonCount toggles, while F4 is a standalone button that the layouts use for INFO.
        /// NONE makes UpdateButton and SetButtonEnabledState return without touching the layout.
        /// </summary>
        private enum EMainButton
        {
            NONE,
            F1,
            F2,
            F3,
            F4
        }

        /// <summary>
        /// Actions a slot can carry. UpdateButton records the action per slot in
        /// m_LookupButtonAction and OnButtonClicked reads it back, so the same physical button can
        /// mean attack on one target and support or move on another.
        /// </summary>
        private enum EMainButtonAction
        {
            NONE,
            INFO,
            ENTER_BASE,
            SCOUT_OR_VISIT,
            ATTACK_BASE,
            SPECTATE_COMBAT,
            SUPPORT_BASE,
            MOVE_BASE,
            OPEN_REPORT,
            DISMISS_RUIN_MARKER
        }

        /// <summary>
        /// Keyed by the last segment of a slot's layout name (btnF1, btnF2, btnF3, btnF4).
        /// GetButtonActionFromEvent returns the value of the first key that occurs in a click's
        /// source path, so a slot's click means whatever action UpdateButton stored last for it.
        /// </summary>
        private Dictionary<string, EMainButtonAction> m_LookupButtonAction = new Dictionary<string, EMainButtonAction>();
        /// <summary>
        /// Reason text per action. OnButtonClicked shows any non-empty entry as a red fading error
        /// instead of running the action. The ATTACK_BASE, MOVE_BASE and SCOUT_OR_VISIT entries are
        /// rewritten by UpdateAttackMoveElements, the SUPPORT_BASE entry by the support case of
        /// UpdateButton.
        /// </summary>
        private Dictionary<EMainButtonAction, string> m_LookupBlockedReason = new Dictionary<EMainButtonAction, string>();
        private ETargetType m_eTargetType;
        /// <summary>
        /// Both flags are recomputed in Open from the player's state: support needs a finished
        /// defense research building, moving needs the travel unlock or one of two FTUE progress
        /// values. Many slot counts and layouts branch on them.
        /// </summary>
        private bool m_bPlayerCanSupport = true;
        private bool m_bPlayerCanMove = true;
        /// <summary>
        /// Last region target result. It is null until UpdateTargetInfo's callback arrives, and
        /// Open and OnGetPOIInfo reset it to null, so every reader checks it before use.
        /// </summary>
        private GameStateServer.RegiontargetInfoResult m_RegionTargetResult = null;
        /// <summary>
        /// Set by OnRuinTargetInfo; while it is null an OPEN_REPORT click returns without doing
        /// anything.
        /// </summary>
        private GameStateServer.RuinTargetInfoResult m_RuinTargetInfo = null;
        private IntVector2 m_TargetGridPosition;

        /// <summary>
        /// Bit flags from IPlayer.CanAttackTarget. UpdateAttackMoveElements turns the first
        /// matching bit into a blocked reason, and UpdateButton switches the cost text colour when
        /// the MissingResource bit is set.
        /// </summary>
        private EPlayerAttackValidation m_ePlayerAttackBaseValidation;
        private VisEntity m_VisEntity;
        private string m_sAttackerPlayerName;
        private string m_sTargetBaseOwnerName;
        private string m_sAttackBlockedReason;
        private string m_sMoveBlockedReason;
        private string m_sScoutBlockedReason;
        private string m_sNPCFactionName;
        /// <summary>
        /// Attack cost measured in the speedup resource, refreshed by UpdateAttackCosts. AttackBase
        /// compares it with the owned amount, and UpdateButton shows it and uses it to choose the
        /// cost layout when it is above zero.
        /// </summary>
        private double m_fCurrentAttackCost;
        private long m_iTargetBaseId;
        private long m_iTargetOwnerAllianceId;
        private long m_iTargetOwnerPlayerId;
        private int m_iTargetBaseLevel;
        private int m_iRewardItemId;
        private bool m_bTargetUnderAttack;
        private bool m_bConcealedBase;
        /// <summary>
        /// False from Open until OnGetRegionTargetInfo or OnGetPOIInfo sets it. While false, action
        /// buttons are drawn in their loading state, scout and enter clicks return silently and
        /// attack clicks show a loading error.
        /// </summary>
        private bool m_bTargetDataRetrieved;
        /// <summary>
        /// Pending async requests, kept so Close can cancel them. Each completion callback clears
        /// its own field, and UpdateLayout(VisRuin) uses the ruin command to decide whether to show
        /// a loading spinner.
        /// </summary>
        private ICancelableAssyncResult m_GetPoiGainLossInfoCommand;
        private ICancelableAssyncResult m_RegionTargetInfoCommand;
        private ICancelableAssyncResult m_GetRuinInfoCommand;
        /// <summary>
        /// Info groups that ShowLoadingData flips together between the loading view (index 0) and
        /// the loaded view (index 1).
        /// </summary>
        private readonly string[] LOADED_GROUP_NAMES = { "lgAllianceName", "lgHPBoost", "lgCounter"};
        /// <summary>
        /// Side chosen by the last OnSizeChanged run; SetAnchorSlider reads this field inside the
        /// queued update to decide which arrow switch to turn on.
        /// </summary>
        private EScreenVisibility m_eVisibility = EScreenVisibility.Undefined;
        public event Changed<EViewType, EScreenVisibility, Vector2> ScreenVisibilityChanged;
        public event Changed<Vector2> ScreenPositionChanged;
        /// <summary>
        /// m_bForcedGuideMarker is set when an achievement guide locks this menu and keeps slot
        /// buttons disabled across ticks; m_bForcedGuideMode is set only by the tutorial-step
        /// branch. Either one makes OnControlDisabledClick show the follow-guide error. Open clears
        /// both.
        /// </summary>
        private bool m_bForcedGuideMarker = false;
        private bool m_bForcedGuideMode = false;
        /// <summary>
        /// Loot overview widget created once per window. Open calls Init only when it decides loot
        /// is shown, the region result later feeds it through UpdateLootDisplay, and Close always
        /// calls Clean.
        /// </summary>
        private LootOverviewContainer m_LootOverviewContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Frontend.UI.Windows.Region.RegionContextMenuWindow"/> class.
        /// </summary>
        /// <param name="_regionUI"> The parent UI class.</param>
        public RegionContextMenuWindow(RegionUI _regionUI) : base(_regionUI, "GUI/Region/RegionContextMenuWindow.raw.nui", EWindowLayer.MainUIOverlays, "", true)
        {
            // Scales the whole window to 85% once, at construction, before any Open positions it.
            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                WindowProxy windowProxy = factory.Create<WindowProxy>(this.Name + "@");
                windowProxy.Scale = new Vector2(0.85f, 0.85f);
            });
            // Translated once and reused as owner or alliance name for NPC targets and as the
            // fallback attacker name in the under-attack message.
            m_sNPCFactionName = Localization.Translate("npcFaction");
            // Size changes drive placement: UpdatePosition asks the window to send this event, and
            // OnSizeChanged answers by moving the window next to the entity and showing it.
            EventHandlers[Magma.NUI.Events.EventType.SizeChanged] = (_eventProperties) =>
            {
                this.OnSizeChanged(_eventProperties);
            };
            // NOTE: Button Lookup Table to map Non translated text to the correct Button
            AchievementHighlightMap = new Dictionary<string, string>()
            {
                {"@btnF1.button, @btnF1.BtnLevelUp", "btnAniF1"},
                {"@btnF2.button", "btnAniF2"},
                {"@btnF3.button", "btnAniF3"},
                {"@btnF4.ButtonIconSmallSecondary", ""},
            };
            // One container serves every target this window is opened for; Init and Clean bracket
            // each use.
            m_LootOverviewContainer = new LootOverviewContainer(Name);
        }

        /// <summary>
        /// Registers the same layout file the constructor loads, so the tracker can load it ahead
        /// of the first Open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/RegionContextMenuWindow.raw.nui", false);
        }

        /// <summary>
        /// Entry point when the player selects a region entity. The order matters: state is reset,
        /// default switches are drawn, one request is fired for the entity kind, a provisional
        /// layout is drawn from local data, then the window opens hidden and UpdatePosition
        /// triggers placement. The server callback later redraws with full data.
        /// </summary>
        public void Open(VisEntity _entity)
        {
            // With Version.UseOldVersion set, Open_V0 does the whole job and this method returns.
            if (Version.UseOldVersion)
            {
                Open_V0(_entity);
                return;
            }

            // Disabled-click handling starts off; UpdateLayout overloads, DisableControls and
            // TrySetForceClickMode switch it on when a layout greys buttons out.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = null;

            // The player and a main base are dereferenced without checks, so both must exist
            // whenever the menu opens.
            GameState.IPlayer player = DataManager.OwnPlayer;
            GameState.IBase ownBase = player.GetMainBase();

            // Reset everything that belonged to the previous target, so stale ids, owner names or
            // results cannot reach the new layout; late callbacks also compare m_iTargetBaseId
            // against the id they requested.
            m_VisEntity = _entity;
            m_TargetGridPosition = IntVector2.Zero;
            m_bTargetDataRetrieved = false;
            m_iTargetOwnerPlayerId = 0;
            m_iTargetBaseLevel = 0;
            m_iTargetBaseId = 0;
            m_iTargetOwnerAllianceId = 0;
            m_sTargetBaseOwnerName = "";
            m_RegionTargetResult = null;
            // Support needs a defense research building that exists and is not under construction;
            // e.g. a building still being built makes this false, which hides the support slot,
            // the counter widget and the support checkmark logic.
            m_bPlayerCanSupport = ownBase.GetDefenseResearchBuilding() != null && !ownBase.GetDefenseResearchBuilding().IsConstructionRunning;
            // Moving is allowed once the RegionContextTravel component is unlocked, or while FTUE
            // progress sits at exactly one of the two listed values.
            m_bPlayerCanMove = player.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.RegionContextTravel) || player.FTUEProgress == 3011 || player.FTUEProgress == 4100;

            m_bForcedGuideMarker = false;
            m_bForcedGuideMode = false;
            // Handlers are added on every Open and removed in Close, so Open and Close must
            // alternate to keep a single subscription per entity.
            m_VisEntity.StateUpdated += OnDataUpdated;
            m_VisEntity.Disposed += OnEntityDisposed;

            // Default switches first, then every info group is marked as loading until a callback
            // or the final else below clears it.
            UpdateInitialLayout();
            ShowLoadingData(true);

            // -1 means no reward item; only NPC camps overwrite it, and the reward panel is shown
            // only for ids above zero.
            m_iRewardItemId = -1;
            bool bRequestRuinInfo = false;
            bool bRequestTargetInfo = false;
            bool bRequestPOIInfo = false;
            bool bItemCamp = false;
            bool bIsBossCamp = false;
            bool bIsShowingLootInfo = false;
            IsUnderGuideForceClick = false;

            // Registered here and deregistered in Close.
            AchievementController.Instance.RegisterMovableGuideHighlight(this);
            
            // Copies the identifiers each entity kind exposes, chooses the target type sent to the
            // server and picks the one request to fire. Fields a kind does not set stay at the
            // zeros assigned above.
            switch (_entity.Type)
            {
                case EEntityType.Base:
                    VisBase visBase = _entity as VisBase;
                    m_sTargetBaseOwnerName = visBase.OwnerName;
                    m_iTargetBaseLevel = visBase.Level;
                    m_iTargetBaseId = visBase.Id;
                    m_TargetGridPosition = visBase.PositionGrid;
                    m_bTargetUnderAttack = visBase.IsUnderAttack;
                    // Only alliance-owned bases get an alliance id here; otherwise it stays 0
                    // until the server result fills in OwnerAllianceId.
                    if(visBase.OwnerType == EOwnerType.Alliance)
                    {
                        m_iTargetOwnerAllianceId = visBase.OwnerId;
                    }
                    m_eTargetType = ETargetType.PlayerBase;
                    // Loot is shown for other players' bases but not for the own base.
                    bIsShowingLootInfo = !visBase.IsOwnBase;
                    bRequestTargetInfo = true;
                    break;
                case EEntityType.NPCCamp:
                    VisNPCCamp visNPCCamp = _entity as VisNPCCamp;
                    m_sTargetBaseOwnerName = m_sNPCFactionName;
                    m_iTargetBaseLevel = visNPCCamp.Level;
                    m_iTargetBaseId = visNPCCamp.Id;
                    m_TargetGridPosition = visNPCCamp.PositionGrid;
                    m_bTargetUnderAttack = visNPCCamp.IsUnderAttack;
                    // Loot is shown for ordinary camps only; counter-attack, item and boss camps
                    // hide it.
                    if (visNPCCamp.CampType != ENPCCampType.CounterAttackCamp && visNPCCamp.CampType != ENPCCampType.ItemCamp && visNPCCamp.CampType != ENPCCampType.BossCamp)
                    {
                        bIsShowingLootInfo = true;
                    }
                    bItemCamp = visNPCCamp.CampType == ENPCCampType.ItemCamp;
                    // Any camp item id becomes the reward id; item camps also show how many of
                    // that item the player owns.
                    m_iRewardItemId = visNPCCamp.ItemID;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestTargetInfo = true;
                    bIsBossCamp = visNPCCamp.CampType == ENPCCampType.BossCamp;
                    break;
                // Forts and outposts share this path through VisFort; loot stays hidden and the
                // alliance id comes from the owning map cell.
                case EEntityType.Fort:
                case EEntityType.Outpost:
                    VisFort visFort = _entity as VisFort;
                    m_iTargetBaseLevel = visFort.Level;
                    m_iTargetBaseId = visFort.Id;
                    m_iTargetOwnerPlayerId = visFort.OwnerPlayerId;
                    m_TargetGridPosition = visFort.PositionGrid;
                    m_bTargetUnderAttack = visFort.IsUnderAttack;

                    if(visFort.Cell.OwnerType == EOwnerType.Alliance)
                    {
                        m_iTargetOwnerAllianceId = visFort.Cell.OwnerId;
                    }
                    bIsShowingLootInfo = false;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestTargetInfo = true;
                    break;
                case EEntityType.POI:
                    VisPOI visPOI = _entity as VisPOI;
                    m_iTargetBaseId = visPOI.Id;
                    m_iTargetBaseLevel = visPOI.Level;
                    m_iTargetOwnerPlayerId = 0;
                    m_TargetGridPosition = visPOI.PositionGrid;
                    // Only POIs with an id above zero that are not decorational ask the server;
                    // for the others loading ends right away and m_bTargetDataRetrieved stays
                    // false.
                    if (visPOI.Id > 0 && visPOI.POIType != EPointOfInterestType.Decorational)
                    {
                        bRequestPOIInfo = true;
                    }
                    else
                    {
                        ShowLoadingData(false);
                    }
                    m_eTargetType = ETargetType.POI;
                    break;
                case EEntityType.SuperWeaponNukeSide:
                    VisSuperWeaponNukeSide visNukeSide = _entity as VisSuperWeaponNukeSide;

                    m_iTargetBaseId = visNukeSide.Id;
                    m_iTargetOwnerPlayerId = 0;
                    m_TargetGridPosition = visNukeSide.PositionGrid;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestTargetInfo = true;
                    break;
                // Ruins use the ruin request, which fills m_RuinTargetInfo rather than the region
                // target result.
                case EEntityType.Ruin:
                    VisRuin visRuin = _entity as VisRuin;
                    m_iTargetBaseId = visRuin.Id;
                    m_iTargetBaseLevel = visRuin.Level;
                    m_iTargetOwnerPlayerId = 0;
                    m_TargetGridPosition = visRuin.PositionGrid;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestRuinInfo = true;
                    break;
                // Blockers send no request and reach the final else below, which clears the
                // loading view.
                case EEntityType.Blocker:
                    m_eTargetType = ETargetType.None;
                    break;
                // Unknown kinds close at once and return before any layout or placement work.
                default:
                    m_VisEntity = null;
                    Close();
                    return;
            }

            // At most one request is sent, following the flags set in the switch; each marks
            // loading again before firing.
            if (bRequestTargetInfo)
            {
                ShowLoadingData(true);
                UpdateTargetInfo(m_iTargetBaseId, m_eTargetType);
            }
            else if (bRequestPOIInfo)
            {
                ShowLoadingData(true);
                // The POI id is passed as a short; OnGetPOIInfo receives the alliance data.
                m_GetPoiGainLossInfoCommand = player.GetPoiGainLossInfo((short)m_iTargetBaseId, OnGetPOIInfo);
            }
            else if (bRequestRuinInfo)
            {
                ShowLoadingData(true);
                UpdateRuinTargetInfo(m_iTargetBaseId);
            }
            else
            {
                ShowLoadingData(false);
            }

            // The cost is computed before the first layout so the attack button and
            // CanAttackTarget see the current position and level.
            UpdateAttackCosts();

            // Now that we're open, try to update our labels with the information that we have.
            UpdateLabels(m_VisEntity.DisplayName, "", m_iTargetBaseLevel.ToString());
            // Provisional layout from local data only; the callbacks redraw once the server
            // answers.
            UpdateLayout();

            // Clears any pending auto-selection; StartScoutOrVisitBase sets it again before
            // leaving for the base view.
            UI.View.AutoSelectedEntity = null;
            // Support and alliance-relation changes refresh this window while it is open; Close
            // removes the same four handlers.
            BaseExtensions.SupportInfoChanged += OnSupportInfoChanged;
            OwnPlayer.AllianceRelationAdded += OnAllianceRelationOnChange;
            OwnPlayer.AllianceRelationRemoved += OnAllianceRelationOnChange;
            OwnPlayer.AllianceRelationChanged += OnAllianceRelationOnChange;

            // Reward, timer, button-state and boss-camp switches go out in one batched update.
            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtShowLootInfo = factory.Create<SwitchProxy>(Name + "@swtShowLootInfo");
                swtShowLootInfo.CurrentIndex = bIsShowingLootInfo ? 1 : 0;

                SwitchProxy swtShowRewardInfo = factory.Create<SwitchProxy>(Name + "@swtShowRewardInfo");
                // Reward panel visible only when the camp carries an item id above zero.
                swtShowRewardInfo.CurrentIndex = m_iRewardItemId > 0 ? 1 : 0;

                if (m_iRewardItemId > 0)
                {
                    // Item looked up in static data without a null check, so the camp's item id
                    // must exist there.
                    MDItem item = MDMain.Instance.Items.GetById(m_iRewardItemId);

                    // NOTE: Show either the owned item count or the default reward text.
                    SwitchProxy swtRewardText = factory.Create<SwitchProxy>(Name + "@swtRewardText");
                    swtRewardText.CurrentIndex = 0;
                    if (bItemCamp)
                    {
                        // Show item - display text: number of your items with specific ID.
                        swtRewardText.CurrentIndex = 1;
                        LabelProxy lblRewardCount = factory.Create<LabelProxy>(Name, "grpLootOverview", "@lblRewardCount");
                        // Item camps show how many of the reward item the player's inventory
                        // already holds.
                        lblRewardCount.Text = Localization.TranslateFormat("You Own:",
                                                                           Application.Instance.PlayerInventory.GetAmountItemsById(m_iRewardItemId));
                    }

                    LabelProxy lblRewardText = factory.Create<LabelProxy>(Name, "grpLootOverview", "@lblRewardText");
                    int iXP;
                    // XP items show their XP amount instead of a display name.
                    if(item.IsXP(out iXP))
                    {
                        lblRewardText.Text = iXP.ToString();
                    }
                    else
                    {
                        lblRewardText.Text = item.GetTranslatedDisplayName();
                    }

                    SwitchProxy swtItemRarity = factory.Create<SwitchProxy>(Name + "@swtItemRarity");
                    // Rarity maps to a zero-based switch index; e.g. rarity 1 selects index 0.
                    swtItemRarity.CurrentIndex = (int)item.Rarity - 1;

                    // V04 - BR Consumables usage
                    bool bIsCombatItem = item.IsCategoryCombat;

                    SwitchProxy swtRewardType = factory.Create<SwitchProxy>(Name + "@swtRewardType");
                    // default = 0, item = 1
                    swtRewardType.CurrentIndex = bIsCombatItem ? 1 : 0;

                    // Combat items render as an inventory item widget; any other item shows only
                    // its icon.
                    if (bIsCombatItem)
                    {
                        InventoryDisplayItem.UpdateLayout(factory, Name + ".consumableRewardItem", m_iRewardItemId);
                    }
                    else
                    {
                        BitmapProxy bmpUnlockImage = factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
                        bmpUnlockImage.Texture = item.GetIconReference();
                    }
                }

                UpdateTimer(factory);

                // disable buttons when needed
                SetButtonEnabledState(factory, EMainButton.F1, !m_bForcedGuideMarker);
                // These read m_bForcedGuideMarker as left by the UpdateLayout call above, so a
                // guided lock disables F1, F2 and F4; F3 keeps whatever the layout set.
                SetButtonEnabledState(factory, EMainButton.F2, !m_bForcedGuideMarker);
                SetButtonEnabledState(factory, EMainButton.F4, !m_bForcedGuideMarker);

                // Display BreakBossCamp?
                SwitchProxy swtBossCamp = factory.Create<SwitchProxy>(Name + "@swtBossCamp");
                // Boss camps switch on their extra panel (index 1); every other entity hides it.
                swtBossCamp.CurrentIndex = bIsBossCamp ? 1 : 0;
            });

            //show loot overview only if it is needed and easily found!
            if (bIsShowingLootInfo)
            {
                // Init only when loot is shown; the loot numbers reach the container later through
                // UpdateLootDisplay in OnGetRegionTargetInfo.
                m_LootOverviewContainer.Init(m_VisEntity);
            }

            // Opened invisible; OnSizeChanged calls Show only after it has moved the window next
            // to the entity.
            OpenHidden(false);

            // Asks the window for a size event, which starts the placement in OnSizeChanged.
            UpdatePosition();
        }

        public void Close()
        {
            // Clicks are unhooked first so no button acts on a target that is being torn down.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = null;
            OwnPlayer.AllianceRelationAdded -= OnAllianceRelationOnChange;
            OwnPlayer.AllianceRelationRemoved -= OnAllianceRelationOnChange;
            OwnPlayer.AllianceRelationChanged -= OnAllianceRelationOnChange;
            BaseExtensions.SupportInfoChanged -= OnSupportInfoChanged;

            AchievementController.Instance.DeregisterMovableGuideHighlight(this);

            // Cancels the pending requests; UpdateTargetInfo's callback also checks IsOpen and the
            // base id, which covers responses already in flight.
            if (m_GetPoiGainLossInfoCommand != null)
            {
                m_GetPoiGainLossInfoCommand.Cancel();
                m_GetPoiGainLossInfoCommand = null;
            }
            if (m_RegionTargetInfoCommand != null)
            {
                m_RegionTargetInfoCommand.Cancel();
                m_RegionTargetInfoCommand = null;
            }
            if (m_GetRuinInfoCommand != null)
            {
                m_GetRuinInfoCommand.Cancel();
                m_GetRuinInfoCommand = null;
            }

            // unregister to visentity
            if(m_VisEntity != null)
            {
                // The entity can already be null when Open rejected an unknown kind, hence the
                // check.
                m_VisEntity.StateUpdated -= OnDataUpdated;
                m_VisEntity.Disposed -= OnEntityDisposed;
                m_VisEntity = null;
            }

            // Cleared so the next Open starts with no under-attack state before it reads the new
            // entity.
            m_bTargetUnderAttack = false;
            m_LootOverviewContainer.Clean();

            // Closes the underlying window once all handlers and requests are gone.
            Close(false);
        }

        #region Private Methods
        /// <summary>
        /// Defaults applied before any data is known: alliance row shown, boost/protection widget
        /// hidden (index 2), attack-disabled overlay off, counter shown only when support is
        /// possible, F4 and level row in their default state (index 0). The per-kind layouts then
        /// adjust these.
        /// </summary>
        private void UpdateInitialLayout()
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy alliancwSwitch = factory.Create<SwitchProxy>(Name + "@swtAlliance");
                alliancwSwitch.CurrentIndex = 1;

                SwitchProxy hpBoostOrProtectionSwitch = factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");
                hpBoostOrProtectionSwitch.CurrentIndex = 2;

                SwitchProxy attackDisabledSwitch = factory.Create<SwitchProxy>(Name + "@swtAttackDisabled");
                attackDisabledSwitch.CurrentIndex = 0;

                SwitchProxy swtCounter = factory.Create<SwitchProxy>(Name + "@swtCounter");
                swtCounter.CurrentIndex = m_bPlayerCanSupport ? 1 : 0;

                // Hide button F4 initially
                SwitchProxy swtHide = factory.Create<SwitchProxy>(Name + ".swtHideBtnF4@");
                swtHide.CurrentIndex = 0;

                // Hide level
                swtHide = factory.Create<SwitchProxy>(Name + ".swtLevel@");
                swtHide.CurrentIndex = 0;
            });
        }

        /// <summary>
        /// Called after every data change. It re-evaluates the achievement guidance lock first,
        /// then redraws through the overload for the entity kind; outposts are routed to the
        /// VisOutpost overload here. Nothing is drawn when no entity is held.
        /// </summary>
        private void UpdateLayout()
        {
            TrySetAchievementForceClickEnabledState(false);
            // Cleared on every redraw; only the VisBase overload sets it again for concealed
            // foreign bases.
            IsConcealedBase = false;
            if (m_VisEntity != null)
            {
                switch (m_VisEntity.Type)
                {
                    case EEntityType.Base:
                        UpdateLayout(m_VisEntity as VisBase);
                        break;
                    case EEntityType.NPCCamp:
                        UpdateLayout(m_VisEntity as VisNPCCamp);
                        break;
                    case EEntityType.Fort:
                        UpdateLayout(m_VisEntity as VisFort);
                        break;
                    case EEntityType.POI:
                        UpdateLayout(m_VisEntity as VisPOI);
                        break;
                    case EEntityType.Outpost:
                        UpdateLayout(m_VisEntity as VisOutpost);
                        break;
                    case EEntityType.SuperWeaponNukeSide:
                        UpdateLayout(m_VisEntity as VisSuperWeaponNukeSide);
                        break;
                    case EEntityType.Ruin:
                        UpdateLayout(m_VisEntity as VisRuin);
                        break;
                    case EEntityType.Blocker:
                        UpdateLayout(m_VisEntity as VisBlocker);
                        break;
                }
            }
        }

        /// <summary>
        /// Disables every button path listed in AchievementHighlightMap and turns on disabled-click
        /// handling, so presses show the follow-guide error instead of doing nothing.
        /// </summary>
        private void DisableControls()
        {
            //disable all visible buttons and add listener to look for 'DisabledButton' clicks
            EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = OnControlDisabledClick;

            // A key such as "@btnF1.button, @btnF1.BtnLevelUp" splits into two paths; Trim removes
            // the space after the comma before the path is appended to the window name.
            foreach (var kvp in AchievementHighlightMap)
            {
                string[] pathKeys = kvp.Key.Split(',');
                for (int i = 0; i < pathKeys.Length; i++)
                {
                    string key = pathKeys[i];
                    // One batched update per path; key is a fresh local per iteration, so each
                    // lambda captures its own path.
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        Magma.NUI.Proxy.ButtonProxy button = factory.Create<Magma.NUI.Proxy.ButtonProxy>(this.Name + key.Trim());
                        button.Enabled = false;
                    });
                }
            }
        }

        /// <summary>
        /// Decides whether an active achievement guide locks this menu. The base call always runs
        /// with false. A force-click world highlight locks when exactly one guide marker exists, it
        /// is not on this entity, and this entity is an NPC camp of a type named by the highlight's
        /// flags. Without such a highlight, certain tutorial step names lock specific camp types.
        /// This method only sets locks; Open clears them.
        /// </summary>
        protected new virtual void TrySetAchievementForceClickEnabledState(bool _bForceEnableIfNoForceClick = false)
        {
            base.TrySetAchievementForceClickEnabledState(false);
            // Without a target there is nothing to lock.
            if (m_VisEntity == null)
            {
                return;
            }

            List<MDGuidedAchievementHighlightWorldElement> worldHighlights = AchievementController.Instance.GetCurrentWorldHighlights();
            bool bForceClickGuidance = false;
            MDGuidedAchievementHighlightWorldElement.EWorldElement eWorldElement = MDGuidedAchievementHighlightWorldElement.EWorldElement.None;
            // Only the first highlight with force-click guidance counts; its world element flags
            // decide the camp types.
            foreach (MDGuidedAchievementHighlightWorldElement highlight in worldHighlights)
            {
                if (highlight.WorldElementHighlightForceClickGuidance)
                {
                    bForceClickGuidance = true;
                    eWorldElement = highlight.WorldElement;
                    break;
                }
            }

            if (bForceClickGuidance)
            {
                IEnumerable<AchievementGuideMarker> guideMarkers = Application.Instance.RegionView.MarkerManager.GetAllMarkerByType<AchievementGuideMarker>(EMarkerType.AchievementGuide);
                // With zero or several guide markers the lock check is skipped.
                if (guideMarkers.Count() == 1)
                {
                    AchievementGuideMarker guideMarker = guideMarkers.ElementAt(0);
                    // A camp on the marker's position is the guided target and stays usable. E.g.
                    // flags CampGrind and CampBoss with this entity a grind camp elsewhere on the
                    // map lock the menu.
                    if (guideMarker.PositionGrid != m_VisEntity.PositionGrid && eWorldElement != MDGuidedAchievementHighlightWorldElement.EWorldElement.None)
                    {
                        List<ENPCCampType> campTypes = new List<ENPCCampType>();
                        if (eWorldElement.HasFlag(MDGuidedAchievementHighlightWorldElement.EWorldElement.CampGrind))
                        {
                            campTypes.Add(ENPCCampType.GrindCamp);
                        }
                        if (eWorldElement.HasFlag(MDGuidedAchievementHighlightWorldElement.EWorldElement.CampProgress))
                        {
                            campTypes.Add(ENPCCampType.ProgressCamp);
                        }
                        if (eWorldElement.HasFlag(MDGuidedAchievementHighlightWorldElement.EWorldElement.CampSpeedup))
                        {
                            campTypes.Add(ENPCCampType.SpeedupCamp);
                        }
                        if (eWorldElement.HasFlag(MDGuidedAchievementHighlightWorldElement.EWorldElement.CampBoss))
                        {
                            campTypes.Add(ENPCCampType.BossCamp);
                        }
                        if (eWorldElement.HasFlag(MDGuidedAchievementHighlightWorldElement.EWorldElement.CampItem))
                        {
                            campTypes.Add(ENPCCampType.ItemCamp);
                        }

                        // Only NPC camps can be locked here; bases, forts and other kinds pass
                        // through unchanged.
                        if (m_VisEntity.Type == EEntityType.NPCCamp && campTypes.Count > 0 && campTypes.Contains((m_VisEntity as VisNPCCamp).CampType))
                        {
                            m_bForcedGuideMarker = true;
                        }

                        // DisableControls runs only when the lock is set, so an unlocked menu
                        // keeps its buttons.
                        if (m_bForcedGuideMarker)
                        {
                            DisableControls();
                        }
                    }
                }
            }
            else if (AchievementController.Instance.CurrentActiveAchievement != null && AchievementController.Instance.CurrentActiveAchievement.CurrentStep != null)
            {
                // Steps are matched by display name; the first group locks grind, boss and speedup
                // camps, the reward steps lock grind camps only.
                string sStepName = AchievementController.Instance.CurrentActiveAchievement.CurrentStep.MDStep.Visuals.DisplayName;
                switch (sStepName)
                {
                    case "TutUpgradeTrainingCenterS1":
                    case "TutUpgradeTrainingCenterS5":
                    case "TutResearchUnitsS1":
                    case "TutResearchUnitsS4":
                    case "TutRaidConsumablesS6":
                        if (m_VisEntity.Type == EEntityType.NPCCamp)
                        {
                            ENPCCampType eCampType = (m_VisEntity as VisNPCCamp).CampType;
                            if (eCampType == ENPCCampType.GrindCamp || eCampType == ENPCCampType.BossCamp || eCampType == ENPCCampType.SpeedupCamp)
                            {
                                m_bForcedGuideMode = true;
                                m_bForcedGuideMarker = true;
                                DisableControls();
                            }
                        }
                        break;

                    case "TutLevelUpHQ1Reward":
                    case "TutUpgradeTrainingCenterReward":
                        if (m_VisEntity.Type == EEntityType.NPCCamp && (m_VisEntity as VisNPCCamp).CampType == ENPCCampType.GrindCamp)
                        {
                            m_bForcedGuideMode = true;
                            m_bForcedGuideMarker = true;
                            DisableControls();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Slot plan for player bases: support on F1, move or attack on F2, enter, scout or
        /// spectate on F3, info on F4. For the own base without support, move shifts to F1 and
        /// support is dropped. Concealed foreign bases get two slots with F1 to F3 disabled.
        /// </summary>
        private void UpdateLayout(VisBase _visBase)
        {
            EMainButton eButtonMove = EMainButton.F2;
            EMainButton eButtonSupport = EMainButton.F1;
            EMainButton eButtonEnter = EMainButton.F3;

            // Own base without support: move goes to F1 and support to NONE, which UpdateButton
            // and SetButtonEnabledState ignore.
            if (_visBase.IsOwnBase && !m_bPlayerCanSupport)
            {
                eButtonMove = EMainButton.F1;
                eButtonSupport = EMainButton.NONE;
            }

            NuiManager.Instance.SendUpdate(factory =>
            {
                // Fuel rods never show for bases.
                SwitchProxy swtFuelRods = factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                swtFuelRods.CurrentIndex = 0;
                // Own base: 3 slots with support or 2 without; foreign visible base: 3; concealed
                // foreign base: 2. UpdateAttackMoveElements may then change the count again.
                if (_visBase.IsOwnBase)
                {
                    if(m_bPlayerCanSupport)
                    {
                        SetButtonCount(factory, 3);
                    }
                    else
                    {
                        SetButtonCount(factory, 2);
                    }
                }
                else if (!_visBase.PlayerIsConcealed)
                {
                    SetButtonCount(factory, 3);
                }
                else if (!_visBase.IsOwnBase && _visBase.PlayerIsConcealed)
                {
                    IsConcealedBase = true;
                    SetButtonCount(factory, 2);
                }

                // Updates the name of the candidate
                LabelProxy lblPlayerName = factory.Create<LabelProxy>(Name + "@lblPlayerName");
                // The owner name from the entity replaces the provisional label until the server
                // result arrives.
                lblPlayerName.Text = _visBase.OwnerName;

                // On the own base the boost and counter widgets show only when support is
                // possible; the variable is reused for three unrelated switches.
                if (_visBase.IsOwnBase)
                {
                    swtFuelRods = factory.Create<SwitchProxy>(Name + "@swtHPBoost");
                    swtFuelRods.CurrentIndex = m_bPlayerCanSupport ? 1 : 0;
                    swtFuelRods = factory.Create<SwitchProxy>(Name + "@swtCounter");
                    swtFuelRods.CurrentIndex = m_bPlayerCanSupport ? 1 : 0;

                    UpdateButton(factory, eButtonMove, EMainButtonAction.MOVE_BASE);
                    if(m_bPlayerCanSupport)
                    {
                        UpdateButton(factory, eButtonSupport, EMainButtonAction.SUPPORT_BASE, !m_bTargetDataRetrieved);
                    }
                    // Called in both branches because it recalculates the blocked reasons and slot
                    // count as well as placing attack for foreign targets.
                    UpdateAttackMoveElements(factory);
                }
                else
                {
                    UpdateAttackMoveElements(factory);
                    // Attack goes to F2 here; when support is unavailable,
                    // UpdateAttackMoveElements has already put attack on F1 and reduced the count
                    // to two, which hides the F2 slot.
                    UpdateButton(factory, EMainButton.F2, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                    if(m_bPlayerCanSupport)
                    {
                        UpdateButton(factory, eButtonSupport, EMainButtonAction.SUPPORT_BASE, !m_bTargetDataRetrieved);
                    }
                }

                // F3 picks spectate while a fight runs, enter for the own base, otherwise scout or
                // visit with loading until data arrives.
                if (_visBase.IsUnderAttack)
                {
                    UpdateButton(factory, EMainButton.F3, EMainButtonAction.SPECTATE_COMBAT);

                }
                else if (_visBase.IsOwnBase)
                {
                    UpdateButton(factory, EMainButton.F3, EMainButtonAction.ENTER_BASE);
                }
                else
                {
                    UpdateButton(factory, EMainButton.F3, EMainButtonAction.SCOUT_OR_VISIT, !m_bTargetDataRetrieved);
                }

                // Concealed foreign bases disable F1 to F3, so only F4 info responds; presses on
                // the greyed slots show the concealed-base error.
                if (!_visBase.IsOwnBase && _visBase.PlayerIsConcealed)
                {
                    //ENABLED INFO Button -> Treat an concealed target as an 'unlocked' base
                    EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = OnControlDisabledClick;

                    SetButtonEnabledState(factory, EMainButton.F1, false);
                    SetButtonEnabledState(factory, EMainButton.F2, false);
                    SetButtonEnabledState(factory, EMainButton.F3, false);
                }
                else
                {
                    //disable all buttons and add listener to look for 'DisabledButton' clicks
                    EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = OnControlDisabledClick;
                    // The move slot follows m_bPlayerCanMove; e.g. before the travel unlock the
                    // own base's move button is greyed and a press reports the FTUE move error
                    // through OnControlDisabledClick. On foreign bases the same slot, F2, holds
                    // attack.
                    SetButtonEnabledState(factory, eButtonMove, m_bPlayerCanMove);
                    SetButtonEnabledState(factory, eButtonEnter, true);

                    // Support is enabled only when possible; otherwise the slot keeps its prior
                    // state.
                    if (m_bPlayerCanSupport)
                    {
                        SetButtonEnabledState(factory, eButtonSupport, m_bPlayerCanSupport);
                    }
                }
                // F4 is always info for bases.
                UpdateButton(factory, EMainButton.F4, EMainButtonAction.INFO);
            });
        }

        /// <summary>
        /// Counter-attack camps show no action slots and hide F4; other camps get attack on F1,
        /// scout or spectate on F3 and info on F4.
        /// </summary>
        private void UpdateLayout(VisNPCCamp _visNPCCamp)
        {
            if(_visNPCCamp.CampType == ENPCCampType.CounterAttackCamp)
            {
                NuiManager.Instance.SendUpdate(_factory =>
                {
                    // With Version.UseOldVersion set, a reduced layout helper runs inside the same
                    // batch.
                    if (Version.UseOldVersion)
                    {
                        UpdateCounterAttackCampLayout_V0(_factory);
                        return;
                    }

                    SwitchProxy swtHide = _factory.Create<SwitchProxy>(Name + ".swtHideBtnF4@");
                    swtHide.CurrentIndex = 1;
                    SwitchProxy showFuelSwitch = _factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                    showFuelSwitch.CurrentIndex = 0;
                    SetButtonCount(_factory, 0);                        
                });
            }
            else
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    SwitchProxy showFuelSwitch = factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                    // Fuel rods show only for progress camps.
                    showFuelSwitch.CurrentIndex = _visNPCCamp.CampType == ENPCCampType.ProgressCamp ? 1 : 0;
                    SetButtonCount(factory, 2);
                    UpdateAttackMoveElements(factory);
                    // F3 spectates a running fight; otherwise scout or visit, loading until the
                    // target data is retrieved.
                    if (_visNPCCamp.IsUnderAttack)
                    {
                        UpdateButton(factory, EMainButton.F3, EMainButtonAction.SPECTATE_COMBAT);
                    }
                    else
                    {
                        UpdateButton(factory, EMainButton.F3, EMainButtonAction.SCOUT_OR_VISIT, !m_bTargetDataRetrieved);
                    }
                    UpdateButton(factory, EMainButton.F1, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                    UpdateButton(factory, EMainButton.F4, EMainButtonAction.INFO);
                });
            }
        }

        /// <summary>
        /// Outposts get two slots: attack on F1 and on F3 spectate, enter for an own outpost, or
        /// scout. Both slots are enabled explicitly because UpdateAttackMoveElements only enables
        /// F3 for two slots.
        /// </summary>
        private void UpdateLayout(VisOutpost _visOutpost)
        {
            NuiManager.Instance.SendUpdate( factory =>
            {
                SetButtonCount(factory, 2);
                SwitchProxy showFuelSwitch = factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                showFuelSwitch.CurrentIndex = 0;
                showFuelSwitch = factory.Create<SwitchProxy>(Name + "@swtHPBoost");
                showFuelSwitch.CurrentIndex = 0;
                showFuelSwitch = factory.Create<SwitchProxy>(Name + "@swtCounter");
                showFuelSwitch.CurrentIndex = 0;
                UpdateAttackMoveElements(factory);
                // Spectate wins over enter, so an own outpost under attack offers spectate.
                if (_visOutpost.IsUnderAttack)
                {
                    UpdateButton(factory, EMainButton.F3, EMainButtonAction.SPECTATE_COMBAT);
                }
                else if(_visOutpost.IsOwn)
                {
                    UpdateButton(factory, EMainButton.F3, EMainButtonAction.ENTER_BASE);
                }
                else
                {
                    UpdateButton(factory, EMainButton.F3, EMainButtonAction.SCOUT_OR_VISIT, !m_bTargetDataRetrieved);
                }
                UpdateButton(factory, EMainButton.F1, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                SetButtonEnabledState(factory, EMainButton.F3, true);
                SetButtonEnabledState(factory, EMainButton.F1, true);
                UpdateButton(factory, EMainButton.F4, EMainButtonAction.INFO);
            });
        }

        /// <summary>
        /// Own fort: with support, support on F1 and enter or spectate on F3; without, a single F2
        /// slot. Foreign fort: with support, support F1, attack F2 and F3; without, attack F1 and
        /// F3. F1 is enabled at the end in every case.
        /// </summary>
        private void UpdateLayout(VisFort _visFort)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy showFuelSwitch = factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                showFuelSwitch.CurrentIndex = 0;

                UpdateAttackMoveElements(factory);

                // UpdateAttackMoveElements runs first, so the SetButtonCount calls below decide
                // the final slot count.
                if(_visFort.IsOwn)
                {
                    if(m_bPlayerCanSupport)
                    {
                        SetButtonCount(factory, 2);
                        UpdateButton(factory, EMainButton.F1, EMainButtonAction.SUPPORT_BASE, !m_bTargetDataRetrieved);
                        UpdateButton(factory, EMainButton.F3, _visFort.IsUnderAttack ? EMainButtonAction.SPECTATE_COMBAT : EMainButtonAction.ENTER_BASE, !m_bTargetDataRetrieved);
                    }
                    else
                    {
                        // One slot shows only the middle button, so the single action must sit on
                        // F2.
                        SetButtonCount(factory, 1);
                        UpdateButton(factory, EMainButton.F2, _visFort.IsUnderAttack ? EMainButtonAction.SPECTATE_COMBAT : EMainButtonAction.ENTER_BASE, !m_bTargetDataRetrieved);
                    }
                }
                else
                {
                    if (m_bPlayerCanSupport)
                    {
                        SetButtonCount(factory, 3);
                        UpdateButton(factory, EMainButton.F1, EMainButtonAction.SUPPORT_BASE, !m_bTargetDataRetrieved);
                        UpdateButton(factory, EMainButton.F2, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                    }
                    else
                    {
                        SetButtonCount(factory, 2);
                        UpdateButton(factory, EMainButton.F1, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                    }

                    // Foreign forts use F3 for spectate during a fight and scout or visit
                    // otherwise.
                    if (_visFort.IsUnderAttack)
                    {
                        UpdateButton(factory, EMainButton.F3, EMainButtonAction.SPECTATE_COMBAT);
                    }
                    else
                    {
                        UpdateButton(factory, EMainButton.F3, EMainButtonAction.SCOUT_OR_VISIT, !m_bTargetDataRetrieved);
                    }
                }

                // F1 enabled regardless of its action, so support and attack on forts never stay
                // greyed from an earlier layout.
                SetButtonEnabledState(factory, EMainButton.F1, true);
                UpdateButton(factory, EMainButton.F4, EMainButtonAction.INFO);
            });
        }

        /// <summary>
        /// POIs have no action slots, only info on F4. The alliance row is shown (index 1) for
        /// assigned, non-decorational POIs and hidden (index 0) otherwise.
        /// </summary>
        private void UpdateLayout(VisPOI _visPOI)
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                SwitchProxy swtFuelRods = _factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                swtFuelRods.CurrentIndex = 0;

                //show boost if POI is assigned
                SwitchProxy swtAlliance = _factory.Create<SwitchProxy>(Name + "@swtAlliance");
                swtAlliance.CurrentIndex = (_visPOI.Id > 0 && _visPOI.POIType != EPointOfInterestType.Decorational) ? 1 : 0;

                SetButtonCount(_factory, 0);
                UpdateButton(_factory, EMainButton.F4, EMainButtonAction.INFO);
            });
        }

        /// <summary>
        /// Nuke sites show only info on F4 and hide the alliance row.
        /// </summary>
        private void UpdateLayout(VisSuperWeaponNukeSide _visNukeSide)
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                SwitchProxy swtFuelRods = _factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                swtFuelRods.CurrentIndex = 0;

                SwitchProxy swtAlliance = _factory.Create<SwitchProxy>(Name + "@swtAlliance");
                swtAlliance.CurrentIndex = 0;

                SetButtonCount(_factory, 0);
                UpdateButton(_factory, EMainButton.F4, EMainButtonAction.INFO);
            });
        }

        /// <summary>
        /// Ruins hide F4. Camp, fort and outpost ruins show a single report button on F2. A
        /// player-base ruin at the own base's marked ruin position shows report on F1 and dismiss
        /// on F3; any other player-base ruin shows only the report button.
        /// </summary>
        private void UpdateLayout(VisRuin _visRuin)
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                SwitchProxy swtFuelRods = _factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                swtFuelRods.CurrentIndex = 0;

                SwitchProxy swtAlliance = _factory.Create<SwitchProxy>(Name + "@swtAlliance");
                swtAlliance.CurrentIndex = 0;

                SwitchProxy swtHide = _factory.Create<SwitchProxy>(Name + ".swtHideBtnF4@");
                swtHide.CurrentIndex = 1;

                // Ruin types not listed leave the slots as they were.
                switch (_visRuin.RuinType)
                {
                    default:
                        break;

                    case RegionMapSector.ERuinType.RuinFort:
                    case RegionMapSector.ERuinType.RuinOutpost:
                    case RegionMapSector.ERuinType.RuinGrindCamp:
                    case RegionMapSector.ERuinType.RuinProgressCamp:
                    case RegionMapSector.ERuinType.RuinSpeedupCamp:
                    case RegionMapSector.ERuinType.RuinItemCamp:
                    case RegionMapSector.ERuinType.RuinBossCamp:

                        SetButtonCount(_factory, 1);
                        // The button shows its loading state while a ruin request exists and has
                        // not completed.
                        UpdateButton(_factory, EMainButton.F2, EMainButtonAction.OPEN_REPORT, m_GetRuinInfoCommand != null && !m_GetRuinInfoCommand.IsCompleted);
                        SetButtonEnabledState(_factory, EMainButton.F2, true);
                        break;

                                                
                    case RegionMapSector.ERuinType.RuinPlayerBase:
                        // Only the ruin matching the own base's visible ruin marker offers
                        // dismissing.
                        if (DataManager.OwnPrimaryBase.IsRuinMarkerVisible) // Check if it's the CurrentRuin that was marked
                        {
                            //show both dismiss and report button
                            if (m_VisEntity.PositionGrid == DataManager.OwnPrimaryBase.GetRuinGridPosition())
                            {
                                // Two slots show F1 and F3, so report and dismiss go on the outer
                                // buttons.
                                SetButtonCount(_factory, 2);
                                UpdateButton(_factory, EMainButton.F1, EMainButtonAction.OPEN_REPORT, m_GetRuinInfoCommand != null && !m_GetRuinInfoCommand.IsCompleted);
                                UpdateButton(_factory, EMainButton.F3, EMainButtonAction.DISMISS_RUIN_MARKER, m_GetRuinInfoCommand != null && !m_GetRuinInfoCommand.IsCompleted);
                                SetButtonEnabledState(_factory, EMainButton.F1, true);
                            }
                            else
                            {   // not the own ruin .. just show the report button
                                SetButtonCount(_factory, 1);
                                UpdateButton(_factory, EMainButton.F2, EMainButtonAction.OPEN_REPORT, m_GetRuinInfoCommand != null && !m_GetRuinInfoCommand.IsCompleted);
                                SetButtonEnabledState(_factory, EMainButton.F2, true);
                            }
                        }
                        else
                        {   // not an own ruin .. just show the report button
                            SetButtonCount(_factory, 1);
                            UpdateButton(_factory, EMainButton.F2, EMainButtonAction.OPEN_REPORT, m_GetRuinInfoCommand != null && !m_GetRuinInfoCommand.IsCompleted);
                            SetButtonEnabledState(_factory, EMainButton.F2, true);
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Blockers show no action slots, hide F4 and hide the level row (index 1).
        /// </summary>
        private void UpdateLayout(VisBlocker _visBlocker)
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                SwitchProxy swtFuelRods = _factory.Create<SwitchProxy>(Name + "@swtShowFuelRods");
                swtFuelRods.CurrentIndex = 0;

                SwitchProxy swtHide = _factory.Create<SwitchProxy>(Name + ".swtHideBtnF4@");
                swtHide.CurrentIndex = 1;

                SwitchProxy swtAlliance = _factory.Create<SwitchProxy>(Name + ".swtAlliance@");
                swtAlliance.CurrentIndex = 0;

                // hide level
                swtHide = _factory.Create<SwitchProxy>(Name + ".swtLevel@");
                swtHide.CurrentIndex = 1;

                SetButtonCount(_factory, 0);
            });
        }

        /// <summary>
        /// Shows the remaining protection time, or the HP boost when the target is no longer protected.
        /// </summary>
        private void UpdateProtectedTimer(long _secondsProtected, ProxyFactory _factory)
        {
            // Index 1 is the protection view and index 2 hides the widget; a positive
            // DefenseBoostCurrentPercent hands over to UpdateHPBoostOrProtectionLabels, which
            // shows the boost at index 0 where the target kind allows it.
            SwitchProxy switchProxyBoostProtectionSwitch = _factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");
            if (_secondsProtected > 0)
            {
                switchProxyBoostProtectionSwitch.CurrentIndex = 1;
                // update protection happening text
                LabelProxy protectionSwitch = _factory.Create<LabelProxy>(Name + "@lblProtection");
                // Remaining seconds are formatted into the protection text, e.g. 3600 seconds
                // become the formatted hour value.
                protectionSwitch.Text = Localization.TranslateFormat("ProtectedFromAttacksForX", Time.FormatSeconds(_secondsProtected));

            }
            else if (m_RegionTargetResult != null && m_RegionTargetResult.DefenseBoostCurrentPercent > 0)
            {   // Hide this widget if the server already knows that the counter state has changed.
                UpdateHPBoostOrProtectionLabels(m_RegionTargetResult);
            }
            else
            {
                switchProxyBoostProtectionSwitch.CurrentIndex = 2;
            }
        }

        /// <summary>
        /// Update main button
        /// </summary>
        private void UpdateButton(ProxyFactory _factory, EMainButton _eButton, EMainButtonAction _eButtonAction, bool _bShowLoading = false)
        {
            // With Version.UseOldVersion set the work goes to UpdateButton_V0. The method also
            // returns early for NONE, an unknown slot or a missing player.
            if (Version.UseOldVersion)
            {
                UpdateButton_V0(_factory, _eButton, _eButtonAction, _bShowLoading);
                return;
            }

            if (_eButton == EMainButton.NONE)
            {
                return;
            }

            string sButtonLayoutName = GetMainButtonLayoutName(_eButton);
            if (sButtonLayoutName == null)
            {
                return;
            }

            IPlayer player = DataManager.OwnPlayer;
            if (player == null)
            {
                return;
            }

            bool bShowCheckMark = false;
            int iCheckMarkType = 0;
            // The first segment of the layout name is the slot's visibility switch (swtBtn1Visible
            // for F1, btnF4 itself for F4); it addresses the slot's swtButtonType and label.
            string[] arrayName = sButtonLayoutName.Split('.');
            string sLayout = arrayName.FirstOrDefault();
            var layout = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtButtonType");
            // Plain label layout by default; only the attack case can switch to the cost layout.
            layout.CurrentIndex = 0;

            LabelProxy lblButton = _factory.Create<LabelProxy>(Name + "@" + sLayout + "." + sButtonLayoutName + ".lblText");
            // Colour reset each call so a previous cost colour does not stay on another action.
            lblButton.TextColor = "CodeWhite";


            // Translate label and set enabled button
            if (_eButtonAction == EMainButtonAction.ATTACK_BASE || !m_LookupButtonAction.ContainsKey(sButtonLayoutName) ||
                m_LookupButtonAction[sButtonLayoutName] != _eButtonAction)
            {
                // The block runs for ATTACK_BASE on every call, because its cost and reasons
                // change, and otherwise when m_LookupButtonAction has no entry with this action
                // under the full layout name. The stored key is the last name segment, e.g. btnF1,
                // which is what click paths are matched against.
                string sText = sButtonLayoutName.Split('.').LastOrDefault();
                sButtonLayoutName = sText;
                m_LookupButtonAction[sButtonLayoutName] = _eButtonAction;
                string sLabelText = null;

                switch (_eButtonAction)
                {
                    case EMainButtonAction.ATTACK_BASE:
                        bool bShowAttackDisabled = false;

                        // Any attack blocked reason greys the attack button and shows the tooltip
                        // box.
                        if (!String.IsNullOrEmpty(m_sAttackBlockedReason))
                        {
                            // Grey out attack button and show tooltip
                            bShowAttackDisabled = true;
                        }
                        else
                        {
                            // Enable button
                            bShowAttackDisabled = false;
                        }

                        SwitchProxy hasCost = layout;
                        hasCost.CurrentIndex = 0;
                        // Cost layout (index 1) only after the ResourceSpeedup unlock and for a
                        // positive cost; otherwise the plain layout stays.
                        if (player.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup) && m_fCurrentAttackCost > 0)
                        {
                            hasCost.CurrentIndex = 1;
                        }
                        sLabelText = Localization.Translate("Attack");

                        // While loading, the disabled overlay stays off even with a reason, so a
                        // target with missing data is not shown as blocked.
                        bShowAttackDisabled = bShowAttackDisabled && !_bShowLoading;
                        // show/hide the grey-out/tooltip box
                        SwitchProxy swtAttackDisabled = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtAttackDisabled");
                        swtAttackDisabled.CurrentIndex = bShowAttackDisabled ? 1 : 0;

                        LabelProxy lblCost = _factory.Create<LabelProxy>(Name + "@" + sLayout + "." + sButtonLayoutName + ".lblText");
                        

                        // The cost is shown rounded to the nearest integer with Math.Round's
                        // default even-midpoint rule, e.g. 12.5 shows 12 and 13.5 shows 14.
                        lblCost.Text = Numbers.Format((int)Math.Round(m_fCurrentAttackCost));

                        // The MissingResource bit from CanAttackTarget switches the cost text to
                        // the other colour code.
                        if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.MissingResource) == 0)
                        {
                            lblCost.TextColor = "CodeWhite";
                        }
                        else
                        {
                            lblCost.TextColor = "CodeNoResWithDiamonds";
                        }

                        // Show the resource icon on the button.
                        BitmapProxy imgIcon = _factory.Create<BitmapProxy>(Name + "@" + sLayout + "." + sButtonLayoutName + ".imgIcon");
                        imgIcon.Texture = "IconSpeedUpResource";
                        break;

                    case EMainButtonAction.SUPPORT_BASE:

                        ESupportSentState eSupportSentState = ESupportSentState.NotSet;
                        short iSupportSendable = -1;

                        // Blocked reasons and checkmarks need both the entity and the server
                        // result; before the result arrives only the label text is written.
                        if (m_VisEntity != null && m_RegionTargetResult != null)
                        {
                            eSupportSentState = (ESupportSentState)m_RegionTargetResult.SupportSentState;
                            iSupportSendable = m_RegionTargetResult.SupportSendable;

                            // The old support reason is removed first so it cannot linger; e.g.
                            // target level 3 below a minimum of 5 sets the level-too-low text, and
                            // SupportSendable -1 sets the no-defense text.
                            m_LookupBlockedReason.Remove(EMainButtonAction.SUPPORT_BASE);
                            if (m_RegionTargetResult.Level < MDMain.Instance.Globals.FortSupportLevelMin)
                            {
                                m_LookupBlockedReason[EMainButtonAction.SUPPORT_BASE] = Localization.TranslateFormat("SendSupportErrorNPCLevelTooLow", (int)MDMain.Instance.Globals.FortSupportLevelMin);
                            }
                            else if (m_RegionTargetResult.SupportSendable == -1)
                            {
                                m_LookupBlockedReason[EMainButtonAction.SUPPORT_BASE] = Localization.Translate("SendSupportErrorTargetHasNoDef");
                            }
                            else
                            {
                                // NPC camps are treated as allowing no support sends, which
                                // affects only the checkmark choice below.
                                if (m_VisEntity.Type == EEntityType.NPCCamp)
                                {
                                    eSupportSentState = ESupportSentState.NoneSentNoneAllowed;
                                }

                                // Checkmark priority: under attack shows type 1, some support sent
                                // with none allowed shows type 0, nothing sendable shows type 1.
                                if (m_bTargetUnderAttack)
                                {
                                    bShowCheckMark = true;
                                    iCheckMarkType = 1;
                                }
                                else if (eSupportSentState == ESupportSentState.SomeSentNoneAllowed)
                                {
                                    bShowCheckMark = true;
                                    iCheckMarkType = 0;
                                }
                                else if (iSupportSendable == 0)
                                {
                                    bShowCheckMark = true;
                                    iCheckMarkType = 1;
                                }
                            }

                            SwitchProxy swtSupportDisabled = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtAttackDisabled");

                            // Overlay index 1 when a support reason exists; the out value goes
                            // into sLabelText, which is replaced by the Support label next.
                            swtSupportDisabled.CurrentIndex = m_LookupBlockedReason.TryGetValue(EMainButtonAction.SUPPORT_BASE, out sLabelText) ? 1 : 0;
                        }

                        sLabelText = Localization.Translate("Support");
                        break;

                    case EMainButtonAction.SCOUT_OR_VISIT:
                        bool bShowScoutDisabled = false;
                        // Friendly targets are visited and get no overlay; a scout reason greys
                        // the button unless it is still loading.
                        if (PlayerExtensions.IsTargetConsideredFriendly(player, m_iTargetOwnerAllianceId))
                        {
                            sLabelText = Localization.Translate("Visit");
                        }
                        else if (!String.IsNullOrEmpty(m_sScoutBlockedReason))
                        {
                            sLabelText = Localization.Translate("Scout");
                            bShowScoutDisabled = !_bShowLoading;
                        }
                        else
                        {
                            sLabelText = Localization.Translate("Scout");
                        }

                        SwitchProxy swtScoutDisabled = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtAttackDisabled");
                        swtScoutDisabled.CurrentIndex = bShowScoutDisabled ? 1 : 0;
                        break;

                    case EMainButtonAction.ENTER_BASE:
                        sLabelText = Localization.Translate("Enter");
                        break;

                    case EMainButtonAction.SPECTATE_COMBAT:
                        sLabelText = Localization.Translate("Spectate");
                        break;

                    case EMainButtonAction.MOVE_BASE:
                        // Both branches produce the same Move label; the move reason is kept in
                        // m_LookupBlockedReason instead.
                        if (m_VisEntity != null && m_VisEntity is VisBase && ((VisBase)m_VisEntity).IsUnderAttack || !m_bPlayerCanMove)
                        {
                            sLabelText = Localization.Translate("Move");
                        }
                        else
                        {
                            sLabelText = Localization.Translate("Move");
                        }
                        break;

                    case EMainButtonAction.OPEN_REPORT:
                        sLabelText = Localization.Translate("OpenReport");
                        break;

                    case EMainButtonAction.DISMISS_RUIN_MARKER:
                        sLabelText = Localization.Translate("DismissRuinMarker");
                        break;
                }

                // Loading switch of the slot: index 0 shows the spinner, 1 the content. Only the
                // last segment is used, e.g. lgF1 or lgF4.
                string sLoadingLayout = GetMainButtonLoadingLayoutName(_eButton);
                string[] arraySwtName = sLoadingLayout.Split('.');

                sLoadingLayout = arraySwtName.LastOrDefault();

                if (sLoadingLayout != null)
                {

                    string sSwitchName = Name + "@" + sLoadingLayout;
                    SwitchProxy swtLoadingButton = _factory.Create<SwitchProxy>(sSwitchName);
                    swtLoadingButton.CurrentIndex = _bShowLoading ? 0 : 1;
                }

                // The action word normally goes to lblText under the short slot name.
                string sFullLabelPath = string.Format("{0}@{1}", Name, sButtonLayoutName) + ".lblText";
                //if unlocked and action == attack, update layout path and store it to update layout during button change animation
                if (_eButtonAction == EMainButtonAction.ATTACK_BASE && player.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup) && m_fCurrentAttackCost > 0)
                {
                    // With the cost layout active, the word moves to lblButtonAction and lblText
                    // keeps the cost number set above.
                    sFullLabelPath = string.Format("{0}@{1}", Name, sButtonLayoutName) + ".lblButtonAction";
                }
                LabelProxy lblLabel = _factory.Create<LabelProxy>(sFullLabelPath);
                lblLabel.Text = sLabelText;

            }

            // Only F3 carries the checkmark. The flags are set only by the SUPPORT_BASE case, so
            // any other action, or a skipped label block, clears it (index 0, type 0).
            if (_eButton == EMainButton.F3)
            {
                SwitchProxy checkMarkVisible = _factory.Create<SwitchProxy>(String.Format("{0}@swtRightButtonCheckmarkVisible", Name));
                checkMarkVisible.CurrentIndex = bShowCheckMark ? 1 : 0;

                SwitchProxy checkMarkUp = _factory.Create<SwitchProxy>(String.Format("{0}@swtRightButtonCheckmarkType", Name));
                checkMarkUp.CurrentIndex = iCheckMarkType;
            }
        }

        /// <summary>
        /// Recomputes move, scout and attack blocked reasons and the visible slot count, places the
        /// attack action, enables slots and stores the reasons in m_LookupBlockedReason for
        /// OnButtonClicked. Runs from layouts, every UI tick and every entity update. Ruins and
        /// blockers return before touching slots or the lookup table.
        /// </summary>
        private void UpdateAttackMoveElements(ProxyFactory _factory)
        {
            GameState.IPlayer player = DataManager.OwnPlayer;
            // Without a target or player nothing is recomputed and the previous reasons stay.
            if (m_VisEntity == null || player == null)
            {
                return;
            }

            // Reasons start empty each run so a condition that cleared, such as an ended fight,
            // stops blocking.
            m_sAttackBlockedReason = string.Empty;
            m_sMoveBlockedReason = string.Empty;
            m_sScoutBlockedReason = string.Empty;

            // Starts at three slots and is narrowed per kind: own base 2 without support; POIs,
            // nuke sites and counter-attack camps 0; camps 2; forts 1 if own or 2 if not, plus 1
            // with support; outposts 2.
            int iButtons = 3;

            // Stays 0 except for NPC camps, whose item id feeds CanAttackTarget and the boss-level
            // lookup.
            int iLootItemId = 0;
            // Own bases only collect a move reason: under attack first, otherwise the FTUE move
            // lock.
            if (m_VisEntity.Type == EEntityType.Base && (m_VisEntity as VisBase).IsOwnBase)
            {
                VisBase visBase = m_VisEntity as VisBase;
                if (visBase.IsUnderAttack)
                {
                    m_sMoveBlockedReason = Localization.Translate("MoveBaseErrorBaseUnderAttack");
                }
                else if (!m_bPlayerCanMove)
                {
                    m_sMoveBlockedReason = Localization.Translate("FTUEErrorMoveBaseNotAllowed");
                }

                if (!m_bPlayerCanSupport)
                {
                    iButtons = 2;
                }
            }
            else if (m_VisEntity.Type == EEntityType.POI || m_VisEntity.Type == EEntityType.SuperWeaponNukeSide)
            {
                iButtons = 0;
            }
            else if (m_VisEntity.Type == EEntityType.NPCCamp && (m_VisEntity as VisNPCCamp).CampType == ENPCCampType.CounterAttackCamp)
            {
                iButtons = 0;
            }
            else if (m_VisEntity.Type == EEntityType.Ruin)
            {
                return;
            }
            else if (m_VisEntity.Type == EEntityType.Blocker)
            {
                return;
            }
            else
            {
                bool bCheckMainBaseBuildingRequiered = false;
                if (m_VisEntity.Type == EEntityType.NPCCamp)
                {
                    iButtons = 2;
                    VisNPCCamp visNPCCamp = m_VisEntity as VisNPCCamp;
                    iLootItemId = visNPCCamp.ItemID;

                    // NuclearPowerPlant for ProgressCamp
                    if (visNPCCamp.CampType == ENPCCampType.ProgressCamp)
                    {
                        // Progress camps need a finished nuclear power plant in the main base;
                        // without it both scout and attack get a reason.
                        GameState.IBuilding nuclearPowerPlant = player.GetBase(player.MainBase).GetNuclearPowerPlantBuilding();
                        if (nuclearPowerPlant == null || nuclearPowerPlant.IsConstructionRunning)
                        {
                            m_sScoutBlockedReason = Localization.Translate("ScoutErrorNoNuclearPowerPlant");
                            m_sAttackBlockedReason = Localization.Translate("AttackErrorNoNuclearPowerPlant");
                        }
                        // Only progress camps ask CanAttackTarget to check the main-base building
                        // requirement.
                        bCheckMainBaseBuildingRequiered = true;
                    }
                }
                else if (m_VisEntity.Type == EEntityType.Fort)
                {
                    VisFort visibleFort = m_VisEntity as VisFort;
                    if (visibleFort.IsOwn)
                    {
                        iButtons = 1;
                    }
                    else
                    {
                        iButtons = 2;
                    }

                    // Support adds a slot, e.g. a foreign fort with support shows three: support,
                    // attack and scout.
                    if (m_bPlayerCanSupport)
                    {
                        iButtons += 1;
                    }
                }
                else if (m_VisEntity.Type == EEntityType.Outpost)
                {
                    iButtons = 2;
                }

                // Protection counts only for player bases with a result: permanent, or an end step
                // ahead of the server step, e.g. end 1200 against current 1100.
                bool bIsProtected = false;
                if (m_VisEntity.Type == EEntityType.Base && m_RegionTargetResult != null)
                {
                    bIsProtected = m_RegionTargetResult.IsProtected || (m_RegionTargetResult.ProtectionEndStep > DataManager.GetCurrentServerStep());
                }

                // Whether the target lies in the newbie field is passed on to the attack check.
                bool inNewbieField = Application.Instance.RegionView.IsNewbieField(m_TargetGridPosition);
                // CanAttackTarget receives everything known about the target and returns
                // validation bits; the out step value is not used here.
                m_ePlayerAttackBaseValidation = player.CanAttackTarget(m_TargetGridPosition, m_fCurrentAttackCost, m_bTargetUnderAttack, bIsProtected, inNewbieField,
                                                                        m_iTargetOwnerAllianceId, m_iTargetOwnerPlayerId, bCheckMainBaseBuildingRequiered, iLootItemId, out double dOutOfAllianceAttackRangeStep);
                // Only the first matching bit in this order becomes the reason; e.g. Protected
                // together with OutOfAttackRange reports protection. The under-attack reason also
                // fires from the local flag, naming the attacker or the NPC faction.
                if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.PlayerOwnsTarget) != 0)
                {
                    m_sAttackBlockedReason = Localization.Translate("AttackErrorOwnFort");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.BossLevelTooHigh) != 0)
                {
                    // The boss entry whose loot item matches the camp's item id supplies the
                    // required level for the message.
                    m_sAttackBlockedReason = Localization.TranslateFormat("AttackErrorBossLevelTooHighXRequired",
                                                            MDMain.Instance.BossData.FirstOrDefault(el=>el.LootItem.ReferenceId == iLootItemId).AttackLevelRequierement);
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.Protected) != 0)
                {
                    m_sAttackBlockedReason = Localization.Translate("AttackErrorTargetProtected");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.OutOfAllianceRange) != 0)
                {
                    // This is just information, showing the button with the Error message is desired
                    m_sAttackBlockedReason = Localization.Translate("OutOfAllianceAttackRange");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.OutOfAttackRange) != 0)
                {
                    // This is just information, showing the button with the Error message is desired
                    m_sAttackBlockedReason = Localization.Translate("OutOfAttackRange");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.OutOfFuelRodRange) != 0)
                {
                    // This is just information, showing the button with the Error message is desired
                    m_sAttackBlockedReason = Localization.Translate("OutOfFuelRodRange");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.UnderAttack) != 0 || m_bTargetUnderAttack)
                {
                    // This is just information, showing the button with the Error message is desired
                    m_sAttackBlockedReason = Localization.TranslateFormat("UnderAttackByX", !string.IsNullOrEmpty(m_sAttackerPlayerName) ? m_sAttackerPlayerName : m_sNPCFactionName);
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.AttackJustFinished) != 0)
                {
                    m_sAttackBlockedReason = Localization.Translate("AttackErrorAttackJustFinished");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.Invalid) != 0)
                {
                    m_sAttackBlockedReason = Localization.Translate("AttackErrorGeneral");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.NoOffenseUnits) != 0)
                {
                    m_sAttackBlockedReason = Localization.Translate("AttackErrorNoOffense");
                }
                else if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.MissingCommandPoints) != 0)
                {
                    m_sAttackBlockedReason = Localization.Translate("AttackErrorMissingCommandPoints");
                }

                // Cost recomputed after validation so the attack label shows the current value.
                UpdateAttackCosts();

                // Own forts skip attack placement. For other targets, lacking support forces two
                // slots with attack on F1; three slots put attack on F2 beside support.
                if (m_VisEntity.Type != EEntityType.Fort || !((VisFort)m_VisEntity).IsOwn)
                {
                    if (!m_bPlayerCanSupport)
                    {
                        iButtons = 2;
                    }

                    switch (iButtons)
                    {
                        case 2:
                            UpdateButton(_factory, EMainButton.F1, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                            break;

                        case 3:
                            UpdateButton(_factory, EMainButton.F2, EMainButtonAction.ATTACK_BASE, !m_bTargetDataRetrieved);
                            break;
                    }
                }
            }

            // The count set here overrides any count the calling layout set before this call.
            SetButtonCount(_factory, iButtons);
            // Concealed foreign bases keep F1 to F3 disabled regardless of the count.
            if (m_VisEntity.Type == EEntityType.Base && !((VisBase)m_VisEntity).IsOwnBase && ((VisBase)m_VisEntity).PlayerIsConcealed)
            {
                SetButtonEnabledState(_factory, EMainButton.F1, false);
                SetButtonEnabledState(_factory, EMainButton.F2, false);
                SetButtonEnabledState(_factory, EMainButton.F3, false);
            }
            else
            {
                // Under a guided lock nothing is re-enabled, so the state from DisableControls
                // survives each tick. Otherwise one slot enables F2, two enable F3, three enable
                // F1 and F3.
                if (!m_bForcedGuideMarker) 
                {
                    // Greying out on correct Button
                    switch (iButtons)
                    {
                        case 1:
                            SetButtonEnabledState(_factory, EMainButton.F2, true);
                            break;
                        case 2:
                            SetButtonEnabledState(_factory, EMainButton.F3, true);
                            break;
                        case 3:
                            SetButtonEnabledState(_factory, EMainButton.F1, !m_bForcedGuideMarker);
                            SetButtonEnabledState(_factory, EMainButton.F3, true);
                            break;
                        default:
                            break;
                    }
                 }
            }
            // Reasons stored for OnButtonClicked; an empty string means the action may run.
            m_LookupBlockedReason[EMainButtonAction.ATTACK_BASE] = m_sAttackBlockedReason;
            m_LookupBlockedReason[EMainButtonAction.MOVE_BASE] = m_sMoveBlockedReason;
            m_LookupBlockedReason[EMainButtonAction.SCOUT_OR_VISIT] = m_sScoutBlockedReason;
        }

        /// <summary>
        /// Only asks the open window to raise a SizeChanged event; OnSizeChanged does the
        /// positioning. Returns when the window is not open.
        /// </summary>
        private void UpdatePosition()
        {
            if (!IsOpen)
            {
                return;
            }

            Vector2 vScreenPosition = UI.View.ConvertWorldToScreen(m_VisEntity.PositionWorld + new Vector3(0, UI.View.GridResolution.Y / 2, 0), false);

            NuiManager.Instance.SendUpdate(factory =>
            {
                WindowProxy windowProxy = factory.Create<WindowProxy>(Name + "@");
                windowProxy.SendSizeChangedEvent();
            });
        }

        /// <summary>
        /// Enables or disables the three controls a slot may contain (main button, small icon
        /// button, level-up button), addressed by the last segment of the slot name, e.g. btnF2 for
        /// F2.
        /// </summary>
        private void SetButtonEnabledState(ProxyFactory _factory, EMainButton _eButton, bool _bEnabled)
        {
            if (_eButton != EMainButton.NONE)
            {
                string sButtonLayoutName = GetMainButtonLayoutName(_eButton);

                string[] arraySwtName = sButtonLayoutName.Split('.');
                sButtonLayoutName = arraySwtName.LastOrDefault();

                if (sButtonLayoutName != null)
                {
                    string sFullNuiName = Name + "@" + sButtonLayoutName + ".button";
                    ButtonProxy buttonSource = _factory.Create<ButtonProxy>(sFullNuiName);
                    buttonSource.Enabled = _bEnabled;

                    sFullNuiName = Name + "@" + sButtonLayoutName + ".ButtonIconSmallSecondary";
                    ButtonProxy buttonIcon = _factory.Create<ButtonProxy>(sFullNuiName);
                    buttonIcon.Enabled = _bEnabled;

                    sFullNuiName = Name + "@" + sButtonLayoutName + ".BtnLevelUp";
                    ButtonProxy buttonLevelUp = _factory.Create<ButtonProxy>(sFullNuiName);
                    buttonLevelUp.Enabled = _bEnabled;
                }
            }
        }

        /// <summary>
        /// Maps a count to the three slot switches: 0 hides all, 1 shows only the middle slot (F2),
        /// 2 shows the outer slots (F1 and F3), 3 shows all. Any other value leaves the switches
        /// unchanged.
        /// </summary>
        private void SetButtonCount(ProxyFactory _factory, int _iButtonAmount)
        {
            SwitchProxy swtBtnVis1Switch = _factory.Create<SwitchProxy>(Name + "@swtBtn1Visible");
            SwitchProxy swtBtnVis2Switch = _factory.Create<SwitchProxy>(Name + "@swtBtn2Visible");
            SwitchProxy swtBtnVis3Switch = _factory.Create<SwitchProxy>(Name + "@swtBtn3Visible");
            switch (_iButtonAmount)
            {
                case 0:
                    swtBtnVis1Switch.CurrentIndex = 0;
                    swtBtnVis2Switch.CurrentIndex = 0;
                    swtBtnVis3Switch.CurrentIndex = 0;
                    break;
                case 1:
                    swtBtnVis1Switch.CurrentIndex = 0;
                    swtBtnVis2Switch.CurrentIndex = 1;
                    swtBtnVis3Switch.CurrentIndex = 0;
                    break;
                case 2:
                    swtBtnVis1Switch.CurrentIndex = 1;
                    swtBtnVis2Switch.CurrentIndex = 0;
                    swtBtnVis3Switch.CurrentIndex = 1;
                    break;
                case 3:
                    swtBtnVis1Switch.CurrentIndex = 1;
                    swtBtnVis2Switch.CurrentIndex = 1;
                    swtBtnVis3Switch.CurrentIndex = 1;
                    break;
            }
        }

        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();

            // Close this window on zoom changes.
            UI.View.SelectedEntity = null;
            // Zoom changes clear the selection and close the menu, since its position is tied to
            // the entity's screen point.
            Close();
        }

        /// <summary>
        /// While a target is held, every UI tick recomputes attack and move state, refreshes
        /// support on F1, counts down timed protection and the despawn timer, then re-checks the
        /// guidance lock.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            if (m_VisEntity != null)
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    UpdateAttackMoveElements(factory);
                    // Support on F1 is refreshed with loading shown until the target data is
                    // retrieved.
                    if(IsSupportOnF1() && DataManager.OwnPlayer != null)
                    {
                        UpdateButton(factory, EMainButton.F1, EMainButtonAction.SUPPORT_BASE, !m_bTargetDataRetrieved);
                    }

                    //update the protected timer, only if the target is not permanently protected
                    if (m_RegionTargetResult != null && !m_RegionTargetResult.IsProtected)
                    {
                        // Timed protection only: permanently protected targets keep their static
                        // text, and once the end step has passed the timer stops updating. E.g.
                        // end 5000 and current 4900 pass the remaining 100 steps, converted to
                        // seconds.
                        long currentServerStep = DataManager.GetCurrentServerStep();
                        if (m_RegionTargetResult.ProtectionEndStep >= currentServerStep)
                        {
                            UpdateProtectedTimer(DataManager.GetSecondsForSteps(m_RegionTargetResult.ProtectionEndStep - currentServerStep), factory);
                        }
                    }
                    //update timer for itemCamp
                    UpdateTimer(factory);
                });
                // Re-evaluated each tick so a guide step that starts while the menu is open can
                // lock it.
                TrySetAchievementForceClickEnabledState(false);
            }
        }

        /// <summary>
        /// Despawn countdown for NPC camps with a DespawnStep above zero. Math.Max clamps the
        /// remaining steps at zero once the step has passed, so the label shows zero seconds rather
        /// than negative time. Other entities hide the timer (index 0).
        /// </summary>
        private void UpdateTimer(ProxyFactory _factory)
        {
            SwitchProxy swtTime = _factory.Create<SwitchProxy>(this.Name, "swtTimer@");
            VisNPCCamp visNPCCamp = m_VisEntity as VisNPCCamp;
            if (visNPCCamp != null && visNPCCamp.DespawnStep > 0)
            {
                swtTime.CurrentIndex = 1;
                LabelProxy lblTime = _factory.Create<LabelProxy>(this.Name, "@lblTimer");
                lblTime.Text = Localization.TranslateFormat("ItemCampDespawnTimer {0}",
                    Time.FormatSeconds(DataManager.GetSecondsForSteps(Math.Max(0, visNPCCamp.DespawnStep - DataManager.GetCurrentServerStep()))));
            }
            else
            {
                swtTime.CurrentIndex = 0;
            }
        }

#region Click handlers
        /// <summary>
        /// Handles clicks on the menu buttons and runs the action assigned to the clicked button.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // Clicks are ignored once the target is gone.
            if (m_VisEntity == null)
            {
                return;
            }

            Application application = Application.Instance;

            // a click on the unlock tooltip button only shows the reward tooltip
            bool bClickIgnored = false;
            switch (_eventProperties.SourceName)
            {
                // The unlock tooltip button shows the reward item tooltip at the click position,
                // shifted by half the viewport so it is centre-relative, and consumes the click.
                case "btnUnlockTooltip":
                    bClickIgnored = true;
                    ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;
                    application.MainUI.ShowConsumableItemTooltip(m_iRewardItemId,
                                                                 (float)buttonEventData.X - Application.Instance.ViewportWidth / 2f,
                                                                 (float)buttonEventData.Y - Application.Instance.ViewportHeight / 2f);
                    break;
            }
            if (bClickIgnored)
            {
                return;
            }


            string sBlockedReason = string.Empty;
            // The action comes from the click path; any non-empty blocked reason wins, e.g. an
            // attack blocked as protected shows the protection error in red and nothing else
            // happens.
            EMainButtonAction eButtonAction = GetButtonActionFromEvent(_eventProperties);
            m_LookupBlockedReason.TryGetValue(eButtonAction, out sBlockedReason);

            if (String.IsNullOrEmpty(sBlockedReason))
            {
                switch (eButtonAction)
                {
                    case EMainButtonAction.SCOUT_OR_VISIT:
                    case EMainButtonAction.ENTER_BASE:
                        // Scout, visit and enter wait for the region target data; clicks before it
                        // arrives do nothing.
                        if (m_bTargetDataRetrieved == false)
                        {
                            // We are still waiting for the GetRegionTargetResult().
                            return;
                        }

                        // The entity's current state decides again: a fight in progress switches
                        // to spectating even from the scout or enter button.
                        switch (m_VisEntity.Type)
                        {
                            case EEntityType.Base:
                                VisBase visBase = m_VisEntity as VisBase;
                                if (visBase.IsUnderAttack)
                                {
                                    application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, visBase.Id, ETargetType.PlayerBase));
                                }
                                else if (DataManager.OwnPlayer.IsOwnBase(visBase.Id))
                                {
                                    application.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, visBase.Id, ETargetType.PlayerBase, false));
                                }
                                else
                                {
                                    StartScoutOrVisitBase(ETargetType.PlayerBase, visBase.Id);
                                }
                                break;

                            case EEntityType.NPCCamp:
                                VisNPCCamp visNPCCamp = m_VisEntity as VisNPCCamp;
                                if (visNPCCamp.IsUnderAttack)
                                {
                                    application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, visNPCCamp.Id, ETargetType.NPCBase));
                                }
                                else
                                {
                                    StartScoutOrVisitBase(ETargetType.NPCBase, visNPCCamp.Id);
                                }

                                break;

                            case EEntityType.Outpost:
                                VisOutpost visOutpost = m_VisEntity as VisOutpost;

                                if (visOutpost.IsUnderAttack)
                                {
                                    application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, visOutpost.Id, ETargetType.NPCBase));
                                }
                                else
                                {
                                    StartScoutOrVisitBase(ETargetType.NPCBase, visOutpost.Id);
                                }

                                break;

                            case EEntityType.Fort:
                                VisFort visibleFort = m_VisEntity as VisFort;
                                if (visibleFort.IsUnderAttack)
                                {
                                    application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, visibleFort.Id, ETargetType.NPCBase));
                                }
                                else
                                {
                                    StartScoutOrVisitBase(ETargetType.NPCBase, visibleFort.Id);
                                }
                                break;
                        }
                        break;

                    // Info opens the window matching the entity kind; kinds not listed ignore the
                    // click.
                    case EMainButtonAction.INFO:
                        switch (m_VisEntity.Type)
                        {
                            case EEntityType.Base:
                                UI.BaseInformationWindow.Open((m_VisEntity as VisBase).Id);
                                break;

                            case EEntityType.NPCCamp:
                                UI.OutpostInformationWindow.Open(m_VisEntity);
                                break;

                            case EEntityType.Fort:
                            case EEntityType.Outpost:
                                // Forts and outposts share the same information window through
                                // VisFort.
                                UI.OutpostInformationWindow.Open(m_VisEntity as VisFort);
                                break;

                            case EEntityType.POI:
                                this.UI.OpenPOIInformationWindow((short)(m_VisEntity as VisPOI).Id);
                                break;

                            case EEntityType.SuperWeaponNukeSide:
                                this.UI.SuperWeaponNukeInformationWindow.Open(m_VisEntity as VisSuperWeaponNukeSide);
                                break;

                        }
                        break;
                    case EMainButtonAction.ATTACK_BASE:
                        // Attack needs the region target data; until then an error text is shown.
                        if (m_bTargetDataRetrieved == false)
                        {
                            // We are still waiting for the GetRegionTargetResult(), show error message and return.
                            application.MainUI.ShowFadingErrorText(Localization.Translate("AttackErrorLoadingBaseInformation"), "CodeRed");
                            return;
                        }

                        int itemId = 0;

                        // Only item camps pass their item id; every other target passes 0.
                        if (m_VisEntity != null && m_VisEntity.Type == EEntityType.NPCCamp && (m_VisEntity as VisNPCCamp).CampType == ENPCCampType.ItemCamp)
                        {
                            itemId = (m_VisEntity as VisNPCCamp).ItemID;
                        }

                        // The confirmation step receives the own alliances, the target's alliance,
                        // kind and owner name and the item id, with AttackBase as the callback
                        // that continues the attack.
                        application.MainUI.AttackOrOpenAttackConfirmationWindow(DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId), m_iTargetOwnerAllianceId,
                                                                                m_VisEntity.Type, m_sTargetBaseOwnerName, itemId, AttackBase);
                        break;

                    case EMainButtonAction.SPECTATE_COMBAT:
                        switch (m_VisEntity.Type)
                        {
                            case EEntityType.Base:
                                application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, (m_VisEntity as VisBase).Id, ETargetType.PlayerBase));
                                break;

                            case EEntityType.NPCCamp:
                                application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, (m_VisEntity as VisNPCCamp).Id, ETargetType.NPCBase));
                                break;

                            case EEntityType.Fort:
                                application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, (m_VisEntity as VisFort).Id, ETargetType.NPCBase));
                                break;

                            case EEntityType.Outpost:
                                application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, (m_VisEntity as VisOutpost).Id, ETargetType.NPCBase));
                                break;
                        }

                        break;

                    case EMainButtonAction.MOVE_BASE:
                        // Moving applies only to the own base; any other target ignores the click.
                        if (m_VisEntity.Type != EEntityType.Base || !(m_VisEntity as VisBase).IsOwnBase)
                        {
                            return;
                        }

                        VisBase visOwnBase = m_VisEntity as VisBase;

                        // The move view mode is pushed, the achievement is updated and the menu
                        // closes so it does not cover the move interaction.
                        Frontend.View.Region.ViewModes.MoveBase moveBase = new MoveBase(visOwnBase);
                        Application.Instance.RegionView.PushViewMode(moveBase);
                        AchievementController.Instance.UpdateCurrentAchievement(false);
                        Close();
                        break;

                    case EMainButtonAction.SUPPORT_BASE:
                        // Support needs the region result; the support menu is opened for the same
                        // entity.
                        if (m_RegionTargetResult == null)
                        {
                            return;
                        }
                        this.UI.OpenSupportMenuWindow(m_VisEntity);
                        break;

                    case EMainButtonAction.OPEN_REPORT:
                        if (m_RuinTargetInfo == null)
                        {
                            return;
                        }

                        // Unknown report types do nothing.
                        switch ((EReportType)m_RuinTargetInfo.ReportType)
                        {
                            default:
                                return;

                            case EReportType.Combat: // represents an attack report
                                // Own ruins or ruins of the same alliance open the report as
                                // Defense, others as Offense; a zero alliance id never matches, so
                                // players without an alliance rely on the player id.
                                if (m_RuinTargetInfo.OwnerPlayerId == DataManager.OwnPlayer.PlayerId || (m_RuinTargetInfo.OwnerAllianceId != 0 && m_RuinTargetInfo.OwnerAllianceId == DataManager.OwnPlayer.AllianceId))
                                {
                                    // Player own or alliance
                                    Application.Instance.MainUI.ShowCombatReportWindow(new Guid(m_RuinTargetInfo.ReportGuid), SimCombatResult.ECombatReportType.Defense);
                                }
                                else
                                {   // Player other
                                    Application.Instance.MainUI.ShowCombatReportWindow(new Guid(m_RuinTargetInfo.ReportGuid), SimCombatResult.ECombatReportType.Offense);
                                }
                                break;

                            case EReportType.NukeHit:
                                this.UI.SuperWeaponNukeReportWindow.Open(new Guid(m_RuinTargetInfo.ReportGuid), (EReportType)m_RuinTargetInfo.ReportType);
                                break;

                            case EReportType.NukeImpact:
                                this.UI.SuperWeaponNukeReportWindow.Open(new Guid(m_RuinTargetInfo.ReportGuid), (EReportType)m_RuinTargetInfo.ReportType);
                                break;
                        }

                        break;

                    case EMainButtonAction.DISMISS_RUIN_MARKER:
                        // The layout is redrawn in the completion callback so the dismiss button
                        // disappears once the marker is gone.
                        UI.DismissRuinPlayerBaseMakrer(() =>
                        {
                            // Inform player and update the layout
                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("OwnRuinMarkerRemoved"), "CodeWhite");
                            UpdateLayout();
                        });
                        break;

                    // NONE and unhandled actions do nothing.
                    default:
                        return;
                }
            }
            else
            {
                application.MainUI.ShowFadingErrorText(sBlockedReason, "CodeRed");
            }
        }

        /// <summary>
        /// Called when a button was pressed that is displayed but disabled.
        /// </summary>
        private void OnControlDisabledClick(EventProperties _eventProperties)
        {
            // Priority of messages: concealed foreign base first, then any guidance lock, then the
            // move reason; other disabled slots stay silent.
            EMainButtonAction eButtonAction = GetButtonActionFromEvent(_eventProperties);

            if(m_VisEntity is VisBase && !(m_VisEntity as VisBase).IsOwnBase && (m_VisEntity as VisBase).PlayerIsConcealed)
            {
                // The message receives the base protection end level as its parameter.
                Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("CannotInteractWithConcealedBase", GameStaticData.MDMain.Instance.Base.ProtectionEndLevel), "CodeRed");
            }
            else if (IsUnderGuideForceClick || m_bForcedGuideMarker || m_bForcedGuideMode)
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorFollowGuide"), "CodeRed");
            }
            else if (eButtonAction == EMainButtonAction.MOVE_BASE)
            {
                // Shows the stored move reason, e.g. the under-attack text for an own base in a
                // fight.
                Application.Instance.MainUI.ShowFadingErrorText(m_sMoveBlockedReason, "CodeRed");
            }
        }
        #endregion

        #region Update methods
        /// <summary>
        /// Recalculates the attack cost for the current target.
        /// </summary>
        private void UpdateAttackCosts()
        {
            // The cost depends on target grid position, level and entity kind; without an entity
            // or player the previous value stays.
            if (m_VisEntity != null && DataManager.OwnPlayer != null)
            {
                m_fCurrentAttackCost = DataManager.OwnPlayer.GetAttackCost(m_TargetGridPosition, m_iTargetBaseLevel, m_VisEntity.Type);
            }
        }

        private void AttackBase()
        {
            // Recomputed immediately before attacking so the comparison uses the current cost.
            UpdateAttackCosts();
            double dSpeedUpAmount = DataManager.OwnPlayer.GetResourceCount(EResourceType.SpeedupResource);

            // show PopUp when missing
            if (dSpeedUpAmount < m_fCurrentAttackCost)
            {
                // E.g. cost 40 with 25 speedup owned opens the missing-resources confirmation, and
                // only a positive answer starts the attack; with enough resource the attack starts
                // directly.
                Application.Instance.BaseView.UI.OpenAttackBaseMissingResourcesConfirmationWindow(m_fCurrentAttackCost, (bool bActionResult) =>
                                                                            {
                                                                                if (bActionResult)
                                                                                {
                                                                                    StartAttack();
                                                                                }
                                                                            });
            }
            else
            {
                StartAttack();
            }
        }

        private void TrySetForceClickMode()
        {
            // Asks the achievement controller whether this window is under a force-click guide;
            // the allowed paths are stored in m_aAchievementForceClickPaths.
            IsUnderGuideForceClick = AchievementController.Instance.IsUnderForceClick(this, out m_aAchievementForceClickPaths);

            // Under force-click, disabled-click handling is switched on so presses explain the
            // guide.
            if (IsUnderGuideForceClick)
            {
                // disable info button
                EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = OnControlDisabledClick;
            }
        }

        /// <summary>
        /// Switches to the base view for the target, choosing visit or scout. The entity is stored
        /// as AutoSelectedEntity first, and Open clears that again.
        /// </summary>
        private void StartScoutOrVisitBase(ETargetType _eTargetType, long _iEntityId)
        {
            //auto select this entity...
            UI.View.AutoSelectedEntity = m_VisEntity;

            EBaseViewMode eMode = EBaseViewMode.None;
            // An own fort is always visited.
            if (m_VisEntity != null && m_VisEntity.Type == EEntityType.Fort)
            {
                VisFort visFort = (VisFort)m_VisEntity;
                //..own fort, you can visit only
                if (visFort.IsOwn)
                {
                    eMode = EBaseViewMode.VisitBase;
                }
            }

            //default scout or visit mode selection...
            if (eMode == EBaseViewMode.None)
            {
                // Other targets are visited when friendly to the player's alliance and scouted
                // otherwise.
                eMode = PlayerExtensions.IsTargetConsideredFriendly(DataManager.OwnPlayer, m_iTargetOwnerAllianceId) ? EBaseViewMode.VisitBase : EBaseViewMode.Scout;
            }
            Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(eMode, _iEntityId, _eTargetType, false));
        }

        private void StartAttack()
        {
            // Without a target the menu just closes.
            if (m_VisEntity == null)
            {
                Close();
                return;
            }

            // The attack sound plays before the switch, for any entity kind.
            Application.Instance.PlaySoundOnce(AudioEvents.ui_region_attack, null, null, null);

            // Bases attack as PlayerBase, camps, forts and outposts as NPCBase; other kinds only
            // play the sound.
            switch (m_VisEntity.Type)
            {
                case EEntityType.Base:
                    Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Attack, (m_VisEntity as VisBase).Id, ETargetType.PlayerBase));
                    break;

                case EEntityType.NPCCamp:
                    Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Attack, (m_VisEntity as VisNPCCamp).Id, ETargetType.NPCBase));
                    break;

                case EEntityType.Fort:
                case EEntityType.Outpost:
                    Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Attack, (m_VisEntity as VisFort).Id, ETargetType.NPCBase));
                    break;
            }
        }

        private void OnSupportInfoChanged(SupportInfoResult _supportInfo)
        {
            // Any support change re-requests the region target info for the current target.
            UpdateTargetInfo(m_iTargetBaseId, m_eTargetType);
        }

        /// <summary>
        /// Applies the POI gain and loss answer. The region result is cleared, so support and
        /// protection readers see none for POIs. m_bTargetDataRetrieved and the command field are
        /// updated even when the window has closed.
        /// </summary>
        private void OnGetPOIInfo(PlayerGetPoiGainLossInfoResult _poiInfo)
        {
            m_RegionTargetResult = null;
            // Labels change only while the window is still open on a POI.
            if (m_VisEntity != null && IsOpen && m_VisEntity.Type == EEntityType.POI)
            {
                ShowLoadingData(false);
                string sName = ((VisPOI)m_VisEntity).DisplayName;
                m_iTargetOwnerAllianceId = _poiInfo.PoiAllianceId;
                m_iTargetBaseLevel = ((VisPOI)m_VisEntity).Level;

                string sAlliance = m_sNPCFactionName;
                // An alliance id above zero shows the POI's alliance name; otherwise the NPC
                // faction name.
                if (m_iTargetOwnerAllianceId > 0)
                {
                    sAlliance = _poiInfo.PoiAllianceName;
                }
                else
                {
                    sAlliance = m_sNPCFactionName;
                }
                // Now that we're open, try to update our labels with the information that we have.
                UpdateLabels(sName, sAlliance, m_iTargetBaseLevel.ToString());
                UpdateLayout();
            }
            m_bTargetDataRetrieved = true;
            m_GetPoiGainLossInfoCommand = null;
        }

        private void UpdateLabels(string _sOwnerName, string _sAllianceName, string _sLevel)
        {
            // Without a player nothing is drawn.
            if (DataManager.OwnPlayer != null)
            {
                bool bDefenseBoostVisible = false;
                // -1 until a region result supplies SupportStrengthPercent.
                int iCurrentSupportStrength = -1;
                if (m_VisEntity != null)
                {
                    // The defense boost shows for bases outside the newbie field, all forts and
                    // outposts, and boss camps outside the newbie field.
                    switch (m_VisEntity.Type)
                    {
                        case EEntityType.Base:
                            VisBase targetBase = m_VisEntity as VisBase;
                            bDefenseBoostVisible = !UI.View.IsNewbieField(targetBase.PositionGrid);
                            break;
                        case EEntityType.Fort:
                            bDefenseBoostVisible = true;
                            break;
                        case EEntityType.Outpost:
                            bDefenseBoostVisible = true;
                            break;
                        case EEntityType.NPCCamp:
                            VisNPCCamp targetNPCCamp = m_VisEntity as VisNPCCamp;
                            bDefenseBoostVisible = targetNPCCamp.CampType == ENPCCampType.BossCamp && !UI.View.IsNewbieField(targetNPCCamp.PositionGrid);
                            break;
                    }

                    if (m_RegionTargetResult != null)
                    {
                        iCurrentSupportStrength = m_RegionTargetResult.SupportStrengthPercent;
                    }
                }

                NuiManager.Instance.SendUpdate(factory =>
                {
                    LabelProxy lblNameLabel = factory.Create<LabelProxy>(Name + "@lblPlayerName");
                    lblNameLabel.Text = _sOwnerName;

                    LabelProxy lblRankLabel = factory.Create<LabelProxy>(Name + "@lblRank");
                    lblRankLabel.Text = _sLevel;

                    LabelProxy lblAllianceLabel = factory.Create<LabelProxy>(Name + "@lblAllianceName");
                    lblAllianceLabel.Text = _sAllianceName;

                    SwitchProxy sblHPBoostSwitch = factory.Create<SwitchProxy>(Name + "@swtHPBoost");
                    sblHPBoostSwitch.CurrentIndex = bDefenseBoostVisible ? 1 : 0;

                    SwitchProxy sblCounterSwitch = factory.Create<SwitchProxy>(Name + "@swtCounter");
                    // The counter widget needs both the boost to be visible and support to be
                    // possible.
                    sblCounterSwitch.CurrentIndex = m_bPlayerCanSupport && bDefenseBoostVisible ? 1 : 0;

                    LabelProxy lblAvailableSupportUnits = factory.Create<LabelProxy>(Name + "@lblAvailableSupportUnits");
                    // Before a result arrives this shows the percentage text with -1.
                    lblAvailableSupportUnits.Text = Localization.TranslateFormat("XPercent", iCurrentSupportStrength.ToString());
                });
            }
        }

        /// <summary>
        /// Chooses between permanent protection, timed protection and the HP boost view for the
        /// boost/protection widget, in that order, with index 2 hiding it. The boost shows only for
        /// bases, boss camps and forts.
        /// </summary>
        private void UpdateHPBoostOrProtectionLabels(RegiontargetInfoResult _regionTargetResult)
        {
            short _iHPBoost = _regionTargetResult.DefenseBoostCurrentPercent;
            short _iMinBoost = _regionTargetResult.DefenseBoostMinPercent;

            // The step is read once, so the protection check and remaining time use the same
            // value.
            long currentServerStep = DataManager.GetCurrentServerStep();
            IPlayer currentPlayer = DataManager.OwnPlayer;

            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtBoostOrProtection = factory.Create<SwitchProxy>(Name + "@swtHPBoostOrProtection");

                if (_regionTargetResult.IsProtected)
                {
                    swtBoostOrProtection.CurrentIndex = 1;
                    //Update protection happening text
                    LabelProxy lblProtection = factory.Create<LabelProxy>(Name + "@lblProtection");
                    lblProtection.Text = Localization.Translate("ProtectedFromAttacks");
                }
                else if (_regionTargetResult.ProtectionEndStep > currentServerStep)
                {
                    // Timed protection shows the remaining seconds from the end step minus the
                    // current step.
                    swtBoostOrProtection.CurrentIndex = 1;
                    //show the remaining protection time
                    LabelProxy lblProtection = factory.Create<LabelProxy>(Name + "@lblProtection");
                    lblProtection.Text = Localization.TranslateFormat("ProtectedFromAttacksForX", Time.FormatSeconds(DataManager.GetSecondsForSteps(_regionTargetResult.ProtectionEndStep - currentServerStep)));
                }
                else if (_iHPBoost > 0)
                {
                    // Some NPCs can now have HP Boosts.
                    if (m_VisEntity.Type == EEntityType.Base || 
                        (m_VisEntity.Type == EEntityType.NPCCamp && ((VisNPCCamp)m_VisEntity).CampType == ENPCCampType.BossCamp) ||
                        m_VisEntity.Type == EEntityType.Fort)
                    {
                        // Boost view: index 0 on the outer switch, current percentage as the
                        // value.
                        SwitchProxy swtDecliningBoost = factory.Create<SwitchProxy>(Name + "@swtDecliningBoost");
                        LabelProxy lblHPBoost = factory.Create<LabelProxy>(Name + "@lblHPBoost");

                        swtBoostOrProtection.CurrentIndex = 0;
                        lblHPBoost.Text = Localization.Translate("HPBoost:");

                        lblHPBoost = factory.Create<LabelProxy>(Name + "@lblHPBoostValue");
                        lblHPBoost.Text = Localization.TranslateFormat("XPercent", _iHPBoost);

                        // A declining boost shows its minimum; e.g. current 40 and minimum 10
                        // shows 10% (index 0). When the minimum is not lower, index 1 hides that
                        // part.
                        if (_iMinBoost < _iHPBoost)
                        {
                            LabelProxy lblDecliningBoost = factory.Create<LabelProxy>(Name + "@lblDecliningBoost");
                            swtDecliningBoost.CurrentIndex = 0;
                            lblDecliningBoost.Text = Localization.TranslateFormat("{0}%", _iMinBoost);
                        }
                        else
                        {
                            swtDecliningBoost.CurrentIndex = 1;
                        }

                        SwitchProxy swtBoostRelation = factory.Create<SwitchProxy>(Name + "@swtBoostRelation");
                        // Switch boost window between friendly and enemy colouring.
                        bool isAlliedBase = PlayerExtensions.IsTargetConsideredFriendly(currentPlayer, m_iTargetOwnerAllianceId);
                        // Friendly targets use the friendly group, all others the enemy group.
                        swtBoostRelation.SetCurrentIndexByChildName(isAlliedBase ? "grpFriendlyBoost" : "grpEnemyBoost");
                    }
                    else
                    {
                        // A positive boost on other kinds hides the widget.
                        swtBoostOrProtection.CurrentIndex = 2;
                    }
                }
                else
                {
                    swtBoostOrProtection.CurrentIndex = 2;
                }
            });
        }

        #endregion Update methods

        #region Event Handlers

        /// <summary>
        /// A disposed entity closes the menu, which also drops its handlers.
        /// </summary>
        private void OnEntityDisposed(VisObject _visObject)
        {
            Close();
        }

        private void OnDataUpdated(VisEntity _visEntity)
        {
            // Holds the under-attack flag from before the update to detect a change.
            bool bUnderAttackChangedg = m_bTargetUnderAttack;

            // Only bases, camps, forts and outposts refresh their flag and layout; other kinds
            // skip straight to the slot update.
            switch (_visEntity.Type)
            {
                case EEntityType.Base:
                    VisBase visBase = _visEntity as VisBase;
                    m_bTargetUnderAttack = visBase.IsUnderAttack;
                    UpdateLayout(visBase);
                    break;
                case EEntityType.NPCCamp:
                    VisNPCCamp visNPCCempOp = _visEntity as VisNPCCamp;
                    m_bTargetUnderAttack = visNPCCempOp.IsUnderAttack;
                    UpdateLayout(visNPCCempOp);
                    break;
                case EEntityType.Fort:
                    VisFort visibleFort = _visEntity as VisFort;
                    m_bTargetUnderAttack = visibleFort.IsUnderAttack;
                    UpdateLayout(visibleFort);
                    break;
                case EEntityType.Outpost:
                    VisOutpost visibleOutpost = _visEntity as VisOutpost;
                    m_bTargetUnderAttack = visibleOutpost.IsUnderAttack;
                    UpdateLayout(visibleOutpost);
                    break;
            }

            //when state was updated request new target info when attacked status has changed
            if (bUnderAttackChangedg != m_bTargetUnderAttack)
            {
                // A fight starting or ending changes what the server reports, so the region target
                // info is requested again; other state changes reuse the cached result.
                UpdateTargetInfo(m_iTargetBaseId, m_eTargetType);
            }

            NuiManager.Instance.SendUpdate(factory =>
            {
                UpdateAttackMoveElements(factory);
                if (IsSupportOnF1())
                {
                    // No loading flag is passed here, so the support slot shows its content.
                    UpdateButton(factory, EMainButton.F1, EMainButtonAction.SUPPORT_BASE);
                }
            });
        }

        /// <summary>
        /// SUPPORT_BASE goes to F1 only when support is available and not for camps, POIs, ruins
        /// and outposts, whose F1 holds another action.
        /// </summary>
        private bool IsSupportOnF1()
        {
            return m_VisEntity.Type != EEntityType.NPCCamp && m_VisEntity.Type != EEntityType.POI
                && m_VisEntity.Type != EEntityType.Ruin && m_VisEntity.Type != EEntityType.Outpost && m_bPlayerCanSupport;
        }

        /// <summary>
        /// Full layout path per slot; F1 to F3 include their visibility switch as first segment, F4
        /// has none. NONE returns null.
        /// </summary>
        private string GetMainButtonLayoutName(EMainButton _eButton)
        {
            string sButtonLayoutName = null;
            switch (_eButton)
            {
                case EMainButton.F1:
                    sButtonLayoutName = "swtBtn1Visible.btnF1";
                    break;
                case EMainButton.F2:
                    sButtonLayoutName = "swtBtn2Visible.btnF2";
                    break;
                case EMainButton.F3:
                    sButtonLayoutName = "swtBtn3Visible.btnF3";
                    
                    break;
                case EMainButton.F4:
                    sButtonLayoutName = "btnF4";
                    break;
            }
            return sButtonLayoutName;
        }

        /// <summary>
        /// Loading-switch path per slot; callers use only the last segment, such as lgF3.
        /// </summary>
        private string GetMainButtonLoadingLayoutName(EMainButton _eButton)
        {
            string sButtonLayoutName = null;
            switch (_eButton)
            {
                case EMainButton.F1:
                    sButtonLayoutName = "swtBtn1Visible.lgF1";
                    break;
                case EMainButton.F2:
                    sButtonLayoutName = "swtBtn2Visible.lgF2";
                    break;

                case EMainButton.F3:
                    sButtonLayoutName = "swtBtn2Visible.lgF3";
                    break;

                case EMainButton.F4:
                    sButtonLayoutName = "lgF4";
                    break;
            }
            return sButtonLayoutName;
        }

        private EMainButtonAction GetButtonActionFromEvent(EventProperties _eventProperties)
        {
            EMainButtonAction eButtonAction = EMainButtonAction.NONE;
            // Any path containing btnF4 is INFO. Otherwise the first stored key found in the path
            // wins, so the stored keys must not contain one another; an unknown source yields
            // NONE.
            if (_eventProperties.SourcePath.Contains("btnF4"))
            {
                eButtonAction = EMainButtonAction.INFO;
            }
            else
            {
                foreach (KeyValuePair<string, EMainButtonAction> kvp in m_LookupButtonAction)
                {
                    if (_eventProperties.SourcePath.Contains(kvp.Key))
                    {
                        return kvp.Value;
                    }
                }
            }

            return eButtonAction;
        }

        private void ShowLoadingData(bool _bDataIsLoading)
        {
            NuiManager.Instance.SendUpdate(factory =>
            {
                for (int i = 0; i < LOADED_GROUP_NAMES.Length; i++)
                {
                    // Index 0 shows the loading view of each group, 1 the loaded one.
                    SwitchProxy isLoadingSwitch = factory.Create<SwitchProxy>(string.Format("{0}.{1}@", Name, LOADED_GROUP_NAMES[i]));
                    isLoadingSwitch.CurrentIndex = _bDataIsLoading ? 0 : 1;
                }
            });
        }

        private void OnAllianceRelationOnChange(IAllianceRelation _relation)
        {
            // Only relations with the target's alliance matter; others are ignored.
            if (_relation.OtherAllianceId != m_iTargetOwnerAllianceId)
            {
                // change is not for this base
                return;
            }

            // A changed relation can turn a target friendly or hostile, which changes scout or
            // visit and the attack check.
            UpdateLayout();
        }

        /// <summary>
        /// Current target; null after Close.
        /// </summary>
        public VisEntity VisEntity
        {
            get { return m_VisEntity; }
        }

        /// <summary>
        /// Write-only flag set during layout for concealed foreign bases.
        /// </summary>
        private bool IsConcealedBase { set { m_bConcealedBase = value; } }

        /// <summary>
        /// Last region target result, null until the callback arrives.
        /// </summary>
        public GameStateServer.RegiontargetInfoResult CurrentRegiontargetInfo
        {
            get { return m_RegionTargetResult; }
        }
        /// <summary>
        /// Places the window beside the entity whenever the window reports a size change. The
        /// entity's screen point is shifted into 0-to-width pixel space; the window goes to its
        /// right when the point is on the left or centre, to its left when on the right, and is
        /// then pushed back inside the viewport vertically. The arrow switches and slider follow.
        /// </summary>
        private void OnSizeChanged(EventProperties _eventProperties)

        {
            // With Version.UseOldVersion set, OnSizeChanged_V0 places the window instead.
            if (Version.UseOldVersion)
            {
                OnSizeChanged_V0(_eventProperties);
                return;
            }

            if (m_VisEntity == null)
            {
                return;
            }

            // Only the window's own size event counts, not events from its children.
            if (_eventProperties.SourceName == this.Name)
            {
                // Adding half the viewport turns the centre-relative point into pixel space
                // starting at the top-left edge, which the thresholds below use.
                Vector2 _vScreenPosition = UI.View.ConvertWorldToScreen(m_VisEntity.PositionWorld);
                _vScreenPosition.X += Application.Instance.ViewportWidth / 2f;
                _vScreenPosition.Y += Application.Instance.ViewportHeight / 2f;

                WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
                // The window's local bounds transformed to screen space give its drawn width and
                // height.
                BoundingRect transformed = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
                BoundingRect boundingRect = new BoundingRect(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight);

                //expected pixel for closing distance on x axis
                float wClosingDestanceLeftScreen = boundingRect.Width * 0.625f;
                // E.g. width 1920: a point left of 912 (0.475 × width) puts the window on its
                // right, a point right of 1200 (0.625 × width) puts it on its left, and anything
                // between counts as centre.
                float wClosingDestanceRightScreen = boundingRect.Width * 0.475f;

                EScreenVisibility eVisibility = EScreenVisibility.Undefined;

                //influne the screen (w)idth / (h)eight depenting distance on x axis
                float wDistance = 0f;
                //influne the screen (w)idth / (h)eight depenting distance on y axis
                float hDistance = 0f;
                //slider value
                float anchorOffset = 50f;

                //convert scale point to pixel
                int border = (int)Layouter.ConvertHorizontal(new Magma.NUI.Measure {Unit = Unit.ScaledPoint, Count = 16});
                // 16 scaled points converted to pixels on each axis give the frame border that is
                // excluded from the half sizes.
                int borderH = (int)Layouter.ConvertVertical(new Magma.NUI.Measure { Unit = Unit.ScaledPoint, Count = 16 });

                // Half the window size without both borders, e.g. width 532 with border 16 gives
                // 250.
                float halfW = (transformed.Width - (2 * border)) / 2f;
                float halfH = (transformed.Height - (2 * borderH)) / 2f;

                //left of position
                if (_vScreenPosition.X < wClosingDestanceRightScreen)
                {
                    // Entity on the left: the window moves right by half its width plus the
                    // border. The slider term equals 50 whenever halfW is non-zero.
                    eVisibility |= EScreenVisibility.VisibleLeft;
                    wDistance = halfW + border;
                    anchorOffset = (halfW * 100) / (halfW * 2);

                }
                //right of position
                else if (_vScreenPosition.X > wClosingDestanceLeftScreen)
                {
                    // Entity on the right: the window moves left by the same amount; the slider
                    // term again equals 50 for non-zero halfW.
                    eVisibility |= EScreenVisibility.VisibleRight;
                    wDistance = -halfW - border;
                    anchorOffset = 100 - ((halfW * 100) / (halfW * 2));
                }

                //default
                if (!eVisibility.HasFlag(EScreenVisibility.VisibleRight) &&
                   !eVisibility.HasFlag(EScreenVisibility.VisibleLeft) &&
                   !eVisibility.HasFlag(EScreenVisibility.VisibleBottom) &&
                   !eVisibility.HasFlag(EScreenVisibility.VisibleTop) &&
                   !eVisibility.HasFlag(EScreenVisibility.NotVisible))
                {
                    // Centre behaves like the left case: the window sits to the right of the
                    // entity, and SetAnchorSlider shows the left arrow for it.
                    eVisibility = EScreenVisibility.VisibleCenter;

                    wDistance = halfW + border;
                    hDistance = 0f;
                }

                //calculate and contra bounching top and bottom

                //convert scale point to pixel
                float oneX = transformed.Height / 16f;

                // Vertical clamping: when the window would leave the bottom it moves up by the
                // overflow plus a sixteenth of its height. E.g. viewport 1080, Y 1000, halfH 150,
                // height 332: overflow 70 plus 20.75 gives -90.75, and the slider becomes 50 +
                // 30.25, cast to 80.
                if (hDistance == 0)
                {
                    if (_vScreenPosition.Y + halfH > Application.Instance.ViewportHeight)
                    {
                        hDistance -= _vScreenPosition.Y + halfH - Application.Instance.ViewportHeight;
                        hDistance -= oneX;
                        anchorOffset -= (hDistance * 100) / (halfH * 2);
                    }

                    // Leaving the top moves the window down; e.g. Y 100 with halfH 150 and height
                    // 332 moves it by 70.75 and the slider becomes about 26.
                    if (_vScreenPosition.Y - halfH < 0)
                    {
                        hDistance += halfH - _vScreenPosition.Y + oneX;
                        anchorOffset -= (hDistance * 100) / (halfH * 2);
                    }
                }

                // Stored for SetAnchorSlider, which reads the field inside the queued update.
                if (eVisibility != m_eVisibility)
                {
                    m_eVisibility = eVisibility;
                }

                // New window centre in pixel space, offset from the entity's point.
                Vector2 newScreenPos = new Vector2(_vScreenPosition.X + wDistance, _vScreenPosition.Y + hDistance);

                // The move is applied through EnqueueAction; subtracting half the viewport turns
                // the pixel position back into the centre-relative translation the window uses.
                Application.Instance.EnqueueAction(() =>
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        WindowProxy windowProxyCl;

                        windowProxyCl = factory.Create<WindowProxy>(Name + "@");
                        windowProxyCl.TranslationX = new Measure()
                        {
                            Count = newScreenPos.X - Application.Instance.ViewportWidth/2f,
                            Unit = Unit.Pixel
                        };
                        windowProxyCl.TranslationY = new Measure()
                        {
                            Count = newScreenPos.Y - Application.Instance.ViewportHeight/2f,
                            Unit = Unit.Pixel
                        };

                        SetAnchorSlider(factory, m_eVisibility, (int) anchorOffset);
                    });

                    // The first placement after OpenHidden makes the window visible.
                    if (IsHidden)
                    {
                        Show(false, false);
                    }
                });
            }
        }

        private void SetAnchorSlider(ProxyFactory _factory, EScreenVisibility _eVisibility, int _iSliderValue)
        {
            // Each side has an arrow switch and a slider; every slider gets the same value and
            // only the side flags decide which arrow shows. Left is also used for the centre case.
            SwitchProxy swtcSwitch = _factory.Create<SwitchProxy>(Name + "@SwtTop");
            swtcSwitch.CurrentIndex = _eVisibility.HasFlag(EScreenVisibility.VisibleTop) ? 1 : 0;
            SliderProxy sldlSlider = _factory.Create<SliderProxy>(Name + "@sldTop");
            sldlSlider.Value = _iSliderValue;

            swtcSwitch = _factory.Create<SwitchProxy>(Name + "@SwtBottom");
            swtcSwitch.CurrentIndex = _eVisibility.HasFlag(EScreenVisibility.VisibleBottom) ? 1 : 0;
            sldlSlider = _factory.Create<SliderProxy>(Name + "@sldBottom");
            sldlSlider.Value = _iSliderValue;

            swtcSwitch = _factory.Create<SwitchProxy>(Name + "@SwtLeft");
            swtcSwitch.CurrentIndex = _eVisibility.HasFlag(EScreenVisibility.VisibleLeft) || _eVisibility.HasFlag(EScreenVisibility.VisibleCenter) ? 1 : 0;
            sldlSlider = _factory.Create<SliderProxy>(Name + "@sldLeft");
            sldlSlider.Value = _iSliderValue;

            swtcSwitch = _factory.Create<SwitchProxy>(Name + "@SwtRight");
            swtcSwitch.CurrentIndex = _eVisibility.HasFlag(EScreenVisibility.VisibleRight) ? 1 : 0;
            sldlSlider = _factory.Create<SliderProxy>(Name + "@sldRight");
            sldlSlider.Value = _iSliderValue;
        }

        // Requests the current target info (owner, boosts, protection and loot) from the server.
        private void UpdateTargetInfo(long _baseId, ETargetType _targetType)
        {
            if (Version.UseOldVersion)
            {
                UpdateTargetInfo_V0(_baseId, _targetType);
                return;
            }

            // Achievement UI updates are suppressed from the request until its answer arrives.
            Frontend.Achievements.AchievementController.Instance.IgnoreUIUpdates = true;
            m_RegionTargetInfoCommand = null;
            // The begin call stores the command so Close can cancel it.
            DataManager.GameStateCommand(_async => { m_RegionTargetInfoCommand = DataManager.GameStateChannel.BeginGetRegionTargetInfo(_baseId, (byte)_targetType, _async, null); }, //Begin
                                         _async =>
                                         {
                                             Frontend.Achievements.AchievementController.Instance.IgnoreUIUpdates = false;
                                             GameStateServer.RegiontargetInfoResult res = DataManager.GameStateChannel.EndGetRegionTargetInfo(_async);

                                             // A result is applied only if the window is still
                                             // open on the same base id, so an answer for a
                                             // previous target is dropped.
                                             if (IsOpen && m_iTargetBaseId == _baseId)
                                             {
                                                 OnGetRegionTargetInfo(res);
                                             }

                                             // Cleared after completion whether or not the result
                                             // was used.
                                             m_RegionTargetInfoCommand = null;
                                         });
        }

        /// <summary>
        /// Applies the region target result: owner and alliance names per kind, support slot, loot
        /// figures, achievement state, labels, boost or protection and the retrieved flag, then
        /// redraws. Only a zero CommandResult while open changes anything.
        /// </summary>
        private void OnGetRegionTargetInfo(RegiontargetInfoResult _regionTargetResult)
        {
            if (Version.UseOldVersion)
            {
                OnGetRegionTargetInfo_V0(_regionTargetResult);
                return;
            }

            // Stored before the CommandResult check, so later readers see the latest result even
            // when it failed.
            m_RegionTargetResult = _regionTargetResult;

            if (m_RegionTargetResult.CommandResult == 0 && IsOpen)
            {
                string sOwnerName = m_VisEntity.DisplayName;

                // A null alliance name becomes empty, which hides the alliance row below.
                string sOwnerAllianceName = m_RegionTargetResult.OwnerAllianceName == null ? "" : m_RegionTargetResult.OwnerAllianceName;
                m_iTargetOwnerAllianceId = m_RegionTargetResult.OwnerAllianceId;
                m_iTargetOwnerPlayerId = m_RegionTargetResult.OwnerPlayerId;
                m_sTargetBaseOwnerName = m_RegionTargetResult.OwnerPlayerName;
                m_iTargetBaseLevel = m_RegionTargetResult.Level;
                m_sAttackerPlayerName = m_RegionTargetResult.AttackerPlayerName;

                bool bShowHPBoost = false;
                // Name rules: bases prefer the owner player name; camps and outposts show the NPC
                // faction as alliance; forts without a player owner show the faction, player forts
                // the formatted owner name; nuke sites combine player and alliance names when an
                // alliance exists.
                switch (m_VisEntity.Type)
                {
                    case EEntityType.Base:
                        if (!String.IsNullOrEmpty(m_sTargetBaseOwnerName))
                        {
                            // Onwer of the base...
                            sOwnerName = m_sTargetBaseOwnerName;
                        }
                        bShowHPBoost = true;
                        break;

                    case EEntityType.NPCCamp:
                        // Is a NPC Faction
                        sOwnerAllianceName = m_sNPCFactionName;
                        break;

                    case EEntityType.Fort:
                        bShowHPBoost = true;
                        if (m_iTargetOwnerPlayerId == 0)
                        {
                            // Is a NPC Faction
                            sOwnerAllianceName = m_sNPCFactionName;
                        }
                        else
                        {
                            sOwnerName = Localization.TranslateFormat("XsFort", m_sTargetBaseOwnerName);
                        }
                        break;
                    case EEntityType.Outpost:
                        bShowHPBoost = true;
                        // Is a NPC Faction
                        sOwnerAllianceName = m_sNPCFactionName;
                        break;

                    case EEntityType.SuperWeaponNukeSide:
                        if (!String.IsNullOrEmpty(m_RegionTargetResult.OwnerAllianceName))
                        {
                            sOwnerAllianceName = Localization.TranslateFormat("Player{0} of Alliance{1}", m_RegionTargetResult.OwnerPlayerName, m_RegionTargetResult.OwnerAllianceName);
                        }
                        else
                        {
                            sOwnerAllianceName = m_RegionTargetResult.OwnerPlayerName;
                        }
                        break;
                }

                // An empty alliance name hides the alliance row (index 2).
                if (sOwnerAllianceName == "")
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        SwitchProxy swtHide = factory.Create<SwitchProxy>(Name + "@swtAlliance");
                        swtHide.CurrentIndex = 2;
                    });
                }

                // Bases, forts and outposts refresh the support slot on F1 without loading once
                // support is possible.
                if (bShowHPBoost && DataManager.OwnPlayer != null && m_bPlayerCanSupport)
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        UpdateButton(factory, EMainButton.F1, EMainButtonAction.SUPPORT_BASE, false);
                    });
                }


                // ResourceKeys and ResourceAmounts are read as parallel arrays indexed together; a
                // repeated key keeps the last amount. A missing key array leaves the dictionary
                // empty.
                Dictionary<EResourceType, long> dictionaryCurrentLootData = new Dictionary<EResourceType, long>();
                if (m_RegionTargetResult.LootResources != null && m_RegionTargetResult.LootResources.ResourceKeys != null)
                {
                    for (int i = 0; i < m_RegionTargetResult.LootResources.ResourceKeys.Length; i++)
                    {
                        dictionaryCurrentLootData[(EResourceType)m_RegionTargetResult.LootResources.ResourceKeys[i]] = m_RegionTargetResult.LootResources.ResourceAmounts[i];
                    }
                }
                // The same loot figures go to the view and to the loot overview.
                UI.View.CurrentLootData = dictionaryCurrentLootData;

                m_LootOverviewContainer.UpdateLootDisplay(dictionaryCurrentLootData);
                // Achievement state is refreshed, then the force-click mode is evaluated for this
                // window.
                AchievementController.Instance.UpdateCurrentAchievement(true);
                TrySetForceClickMode();

                UpdateLabels(sOwnerName, sOwnerAllianceName, m_iTargetBaseLevel.ToString());
                // Labels first, then the boost or protection widget from the same result.
                UpdateHPBoostOrProtectionLabels(m_RegionTargetResult);

                //show NPC camp variants; enabled only with cheats
                if (DataManager.GlobalCheatsEnabled && m_iTargetOwnerAllianceId == 0 && Application.Instance.ShowNPCCampVariants)
                {
                    // Only with global cheats, the ShowNPCCampVariants option and no owning
                    // alliance: camps, forts and outposts fetch their NPC base state and the name
                    // label gets an underscore and the variation name appended.
                    if (m_VisEntity.Type != EEntityType.Base)
                    {
                        long iId = -1;
                        if (m_VisEntity.Type == EEntityType.NPCCamp)
                        {
                            iId = ((VisNPCCamp)m_VisEntity).Id;
                        }
                        else if (m_VisEntity.Type == EEntityType.Fort)
                        {
                            iId = ((VisFort)m_VisEntity).Id;
                        }
                        else if (m_VisEntity.Type == EEntityType.Outpost)
                        {
                            iId = ((VisOutpost)m_VisEntity).Id;
                        }

                        if (iId > 0)
                        {
                            GameStateAccess.GetNPCBasesResult callback = (INPCBase baseData) =>
                            {
                                // just process the first base...
                                if (baseData != null)
                                {
                                    NuiManager.Instance.SendUpdate(factory =>
                                    {
                                        //Updates the name of the candidate
                                        LabelProxy lblNameLabel = factory.Create<LabelProxy>(Name + "@lblPlayerName");
                                        lblNameLabel.Text = $"{m_VisEntity.DisplayName}_{((ENPCCampUnitVariation)baseData.NPCCampUnitVariation).ToString()}";
                                    });
                                }
                            };
                            GameStateAccess.GetNPCBasesState(iId, false, callback);
                        }
                    }
                }

                // Marked retrieved only here, after all fields are set, so clicks waiting on the
                // data see a complete target.
                m_bTargetDataRetrieved = true;
                ShowLoadingData(false);
                UpdateLayout();
            }
        }


        /// <summary>
        /// Requests the ruin info for the given id; while pending, the command field lets the ruin
        /// layout show its loading state.
        /// </summary>
        private void UpdateRuinTargetInfo(long _iNPCBaseId)
        {
            if (Version.UseOldVersion)
            {
                UpdateRuinTargetInfo_V0(_iNPCBaseId);
                return;
            }

            // The completion applies the result even if the window has been closed.
            DataManager.GameStateCommand(_async => { m_GetRuinInfoCommand = DataManager.GameStateChannel.BeginGetRuinTargetInfo(_iNPCBaseId, _async, null); } //Begin
                                         , _async =>
                                         {
                                             GameStateServer.RuinTargetInfoResult res = DataManager.GameStateChannel.EndGetRuinTargetInfo(_async);
                                             OnRuinTargetInfo(res);
                                             m_GetRuinInfoCommand = null;
                                         }); //End
        }

        /// <summary>
        /// Applies the ruin info: alliance id, name and alliance labels by ruin type, the ruin
        /// level, then ends loading and redraws. A null result changes only the stored field.
        /// </summary>
        private void OnRuinTargetInfo(RuinTargetInfoResult _result)
        {
            m_RuinTargetInfo = _result;

            if (m_RuinTargetInfo != null)
            {
                m_iTargetOwnerAllianceId = m_RuinTargetInfo.OwnerAllianceId;
                string sAllianceName = "";
                string sName = m_VisEntity.DisplayName;

                // make sure the label in the upper box is correct.
                switch ((m_VisEntity as VisRuin).RuinType)
                {
                    // Camp and outpost ruins keep the display name and show no alliance.
                    case RegionMapSector.ERuinType.RuinOutpost:
                    case RegionMapSector.ERuinType.RuinGrindCamp:
                    case RegionMapSector.ERuinType.RuinProgressCamp:
                    case RegionMapSector.ERuinType.RuinSpeedupCamp:
                        sName = m_VisEntity.DisplayName;
                        break;

                    case RegionMapSector.ERuinType.RuinFort:

                        // A fort ruin without a player owner shows the NPC faction; otherwise the
                        // name names the destroyed fort's player and the alliance comes from the
                        // result.
                        if (m_RuinTargetInfo.OwnerPlayerId == 0)
                        {
                            sAllianceName = m_sNPCFactionName;
                        }
                        else
                        {
                            sName = Localization.TranslateFormat("DestroyedFortOfPlayer", m_RuinTargetInfo.OwnerPlayerName);
                            sAllianceName = m_RuinTargetInfo.OwnerAllianceName ?? "";
                        }
                        break;

                    // Player-base ruins show the owner player name when present and the owner
                    // alliance, or an empty name.
                    case RegionMapSector.ERuinType.RuinPlayerBase:
                        // Just use the player name
                        if (m_RuinTargetInfo.OwnerPlayerName != null)
                        {
                            sName = m_RuinTargetInfo.OwnerPlayerName;
                        }
                        sAllianceName = m_RuinTargetInfo.OwnerAllianceName ?? "";
                        break;

                }

                // The ruin's own level is shown, not the level copied from the entity in Open.
                UpdateLabels(sName, sAllianceName, m_RuinTargetInfo.Level.ToString());
                ShowLoadingData(false);
                UpdateLayout();
            }
        }

        #endregion
#endregion
        #region Old content
        /// <summary>
        /// Prepare the arguments for the window, and open it (old layout version).
        /// </summary>
        /// <param name="_entity"> The entity the window is opened for.</param>
        public void Open_V0(VisEntity _entity)
        {
            // Same flow as Open: handlers, state reset, per-kind switch, one request, provisional
            // layout, subscriptions.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[Magma.NUI.Events.EventType.ControlDisabledClicked] = null;

            GameState.IPlayer player = DataManager.OwnPlayer;
            GameState.IBase ownBase = player.GetMainBase();

            m_VisEntity = _entity;
            m_TargetGridPosition = IntVector2.Zero;
            m_bTargetDataRetrieved = false;
            m_iTargetOwnerPlayerId = 0;
            m_iTargetBaseLevel = 0;
            m_iTargetBaseId = 0;
            m_iTargetOwnerAllianceId = 0;
            m_sTargetBaseOwnerName = "";
            m_RegionTargetResult = null;
            // Support and move flags are derived exactly as in Open, from the defense building and
            // the travel unlock or the two FTUE values.
            m_bPlayerCanSupport = ownBase.GetDefenseResearchBuilding() != null && !ownBase.GetDefenseResearchBuilding().IsConstructionRunning;
            m_bPlayerCanMove = player.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.RegionContextTravel) || player.FTUEProgress == 3011 || player.FTUEProgress == 4100;

            m_bForcedGuideMarker = false;
            m_bForcedGuideMode = false;
            m_VisEntity.StateUpdated += OnDataUpdated;
            m_VisEntity.Disposed += OnEntityDisposed;

            UpdateInitialLayout();
            ShowLoadingData(true);

            m_iRewardItemId = -1;
            bool bRequestRuinInfo = false;
            bool bRequestTargetInfo = false;
            bool bRequestPOIInfo = false;
            bool bItemCamp = false;
            bool bIsBossCamp = false;
            bool bIsShowingLootInfo = false;
            IsUnderGuideForceClick = false;

            AchievementController.Instance.RegisterMovableGuideHighlight(this);

            switch (_entity.Type)
            {
                case EEntityType.Base:
                    VisBase visBase = _entity as VisBase;
                    m_sTargetBaseOwnerName = visBase.OwnerName;
                    m_iTargetBaseLevel = visBase.Level;
                    m_iTargetBaseId = visBase.Id;
                    m_TargetGridPosition = visBase.PositionGrid;
                    m_bTargetUnderAttack = visBase.IsUnderAttack;
                    if (visBase.OwnerType == EOwnerType.Alliance)
                    {
                        m_iTargetOwnerAllianceId = visBase.OwnerId;
                    }
                    m_eTargetType = ETargetType.PlayerBase;
                    bIsShowingLootInfo = !visBase.IsOwnBase;
                    bRequestTargetInfo = true;
                    break;
                case EEntityType.NPCCamp:
                    VisNPCCamp visNPCCamp = _entity as VisNPCCamp;
                    m_sTargetBaseOwnerName = m_sNPCFactionName;
                    m_iTargetBaseLevel = visNPCCamp.Level;
                    m_iTargetBaseId = visNPCCamp.Id;
                    m_TargetGridPosition = visNPCCamp.PositionGrid;
                    m_bTargetUnderAttack = visNPCCamp.IsUnderAttack;
                    // Here every camp except counter-attack camps shows loot, including item and
                    // boss camps.
                    if (visNPCCamp.CampType != ENPCCampType.CounterAttackCamp)
                    {
                        bIsShowingLootInfo = true;
                    }
                    bItemCamp = visNPCCamp.CampType == ENPCCampType.ItemCamp;
                    m_iRewardItemId = visNPCCamp.ItemID;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestTargetInfo = true;

                    bIsBossCamp = visNPCCamp.CampType == ENPCCampType.BossCamp;
                    break;
                case EEntityType.Fort:
                case EEntityType.Outpost:
                    VisFort visFort = _entity as VisFort;
                    m_iTargetBaseLevel = visFort.Level;
                    m_iTargetBaseId = visFort.Id;
                    m_iTargetOwnerPlayerId = visFort.OwnerPlayerId;
                    m_TargetGridPosition = visFort.PositionGrid;
                    m_bTargetUnderAttack = visFort.IsUnderAttack;

                    if (visFort.Cell.OwnerType == EOwnerType.Alliance)
                    {
                        m_iTargetOwnerAllianceId = visFort.Cell.OwnerId;
                    }
                    // Forts and outposts show loot on this path.
                    bIsShowingLootInfo = true;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestTargetInfo = true;
                    break;
                case EEntityType.POI:
                    VisPOI visPOI = _entity as VisPOI;
                    m_iTargetBaseId = visPOI.Id;
                    m_iTargetBaseLevel = visPOI.Level;
                    m_iTargetOwnerPlayerId = 0;
                    m_TargetGridPosition = visPOI.PositionGrid;
                    if (visPOI.Id > 0 && visPOI.POIType != EPointOfInterestType.Decorational)
                    {
                        bRequestPOIInfo = true;
                    }
                    else
                    {
                        ShowLoadingData(false);
                    }
                    m_eTargetType = ETargetType.POI;
                    break;
                case EEntityType.SuperWeaponNukeSide:
                    VisSuperWeaponNukeSide visNukeSide = _entity as VisSuperWeaponNukeSide;

                    m_iTargetBaseId = visNukeSide.Id;
                    m_iTargetOwnerPlayerId = 0;
                    m_TargetGridPosition = visNukeSide.PositionGrid;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestTargetInfo = true;
                    break;
                case EEntityType.Ruin:
                    VisRuin visRuin = _entity as VisRuin;
                    m_iTargetBaseId = visRuin.Id;
                    m_iTargetBaseLevel = visRuin.Level;
                    m_iTargetOwnerPlayerId = 0;
                    m_TargetGridPosition = visRuin.PositionGrid;
                    m_eTargetType = ETargetType.NPCBase;
                    bRequestRuinInfo = true;
                    break;
                case EEntityType.Blocker:
                    m_eTargetType = ETargetType.None;
                    break;
                default:
                    m_VisEntity = null;
                    Close();
                    return;
            }

            if (bRequestTargetInfo)
            {
                ShowLoadingData(true);
                UpdateTargetInfo(m_iTargetBaseId, m_eTargetType);
            }
            else if (bRequestPOIInfo)
            {
                ShowLoadingData(true);
                m_GetPoiGainLossInfoCommand = player.GetPoiGainLossInfo((short)m_iTargetBaseId, OnGetPOIInfo);
            }
            else if (bRequestRuinInfo)
            {
                ShowLoadingData(true);
                UpdateRuinTargetInfo(m_iTargetBaseId);
            }
            else
            {
                ShowLoadingData(false);
            }

            UpdateAttackCosts();

            // Now that we're open, try to update our labels with the information that we have.
            UpdateLabels(m_VisEntity.DisplayName, "", m_iTargetBaseLevel.ToString());
            UpdateLayout();

            UI.View.AutoSelectedEntity = null;
            BaseExtensions.SupportInfoChanged += OnSupportInfoChanged;
            OwnPlayer.AllianceRelationAdded += OnAllianceRelationOnChange;
            OwnPlayer.AllianceRelationRemoved += OnAllianceRelationOnChange;
            OwnPlayer.AllianceRelationChanged += OnAllianceRelationOnChange;

            // The window opens hidden and placement is requested before the reward update is sent.
            OpenHidden(false);

            UpdatePosition();

            NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtLootOverviewVisibility = factory.Create<SwitchProxy>(Name + "@swtShowLootInfo");
                swtLootOverviewVisibility.CurrentIndex = bIsShowingLootInfo ? 1 : 0;

                SwitchProxy swtRewardOverviewVisibility = factory.Create<SwitchProxy>(Name + "@swtShowRewardInfo");
                swtRewardOverviewVisibility.CurrentIndex = m_iRewardItemId > 0 ? 1 : 0;

                if (m_iRewardItemId > 0)
                {
                    MDItem item = MDMain.Instance.Items.GetById(m_iRewardItemId);

                    // Show either Item count or the default reward text
                    SwitchProxy swtRewardText = factory.Create<SwitchProxy>(Name + "@swtRewardText");
                    swtRewardText.CurrentIndex = 0;
                    if (bItemCamp)
                    {
                        // Show item 
                        swtRewardText.CurrentIndex = 1;
                        LabelProxy lblRewardCount = factory.Create<LabelProxy>(Name, "grpLootOverview", "@lblRewardCount");
                        lblRewardCount.Text = Localization.TranslateFormat("You Own:", Application.Instance.PlayerInventory.GetAmountItemsById(m_iRewardItemId));
                    }

                    LabelProxy lblRewardText = factory.Create<LabelProxy>(Name, "grpLootOverview", "@lblRewardText");
                    int value;
                    if(item.IsXP(out value))
                    {
                        lblRewardText.Text = value.ToString();
                    }
                    else
                    {
                        lblRewardText.Text = item.GetTranslatedDisplayName();
                    }

                    // V04 - BR Consumables usage
                    bool bIsCombatItem = item.IsCategoryCombat;

                    SwitchProxy swtRewardType = factory.Create<SwitchProxy>(Name + "@swtRewardType");
                    // default = 0, item = 1
                    swtRewardType.CurrentIndex = bIsCombatItem ? 1 : 0;

                    if (bIsCombatItem)
                    {
                        InventoryDisplayItem.UpdateLayout(factory, Name + ".consumableRewardItem", m_iRewardItemId);
                    }
                    else
                    {
                        BitmapProxy bmpUnlockImage = factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
                        bmpUnlockImage.Texture = item.GetIconReference();
                    }
                }

                UpdateTimer(factory);

                // disable buttons when needed
                SetButtonEnabledState(factory, EMainButton.F1, !m_bForcedGuideMarker);
                // Only F1 and F4 follow the guidance lock on this path; F2 keeps its layout state.
                SetButtonEnabledState(factory, EMainButton.F4, !m_bForcedGuideMarker);

                ////Display BreakBossCamp?
                SwitchProxy swtBossCamp = factory.Create<SwitchProxy>(Name + "@swtBossCamp");
                swtBossCamp.CurrentIndex = bIsBossCamp ? 1 : 0;
            });

            //show loot overview only if it is needed and easily found!
            if (bIsShowingLootInfo)
            {
                // Loot container initialised only when loot is shown.
                m_LootOverviewContainer.Init(m_VisEntity);
            }
        }

        /// <summary>
        /// Draws one slot's label, cost, overlays, loading state and F3 checkmark, following the
        /// same rules as UpdateButton. The attack cost is rounded up instead of to the nearest
        /// integer.
        /// </summary>
        private void UpdateButton_V0(ProxyFactory _factory, EMainButton _eButton, EMainButtonAction _eButtonAction, bool _bShowLoading = false)
        {
            if (_eButton == EMainButton.NONE)
            {
                return;
            }

            string sButtonLayoutName = GetMainButtonLayoutName(_eButton);
            if (sButtonLayoutName == null)
            {
                return;
            }

            IPlayer player = DataManager.OwnPlayer;
            if (player == null)
            {
                return;
            }

            bool bShowCheckMark = false;
            int iCheckMarkType = 0;

            string[] arrayName = sButtonLayoutName.Split('.');
            string sLayout = arrayName.FirstOrDefault();
            var layout = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtButtonType");
            layout.CurrentIndex = 0;

            LabelProxy lblButton = _factory.Create<LabelProxy>(Name + "@" + sLayout + "." + sButtonLayoutName + ".lblText");
            lblButton.TextColor = "CodeWhite";


            // Translate label and set enabled button
            if (_eButtonAction == EMainButtonAction.ATTACK_BASE || !m_LookupButtonAction.ContainsKey(sButtonLayoutName) ||
                m_LookupButtonAction[sButtonLayoutName] != _eButtonAction)
            {
                // The stored key becomes the last segment of the layout name, e.g. btnF2.
                string sText = sButtonLayoutName.Split('.').LastOrDefault();
                sButtonLayoutName = sText;
                m_LookupButtonAction[sButtonLayoutName] = _eButtonAction;
                string sLabelText = null;

                switch (_eButtonAction)
                {
                    case EMainButtonAction.ATTACK_BASE:
                        bool bShowAttackDisabled = false;

                        if (!String.IsNullOrEmpty(m_sAttackBlockedReason))
                        {
                            // Grey out attack button and show tooltip
                            bShowAttackDisabled = true;
                        }
                        else
                        {
                            // Enable button
                            bShowAttackDisabled = false;
                        }

                        SwitchProxy hasCost = layout;
                        hasCost.CurrentIndex = 0;
                        if (player.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup) && m_fCurrentAttackCost > 0)
                        {
                            hasCost.CurrentIndex = 1;
                        }
                        sLabelText = Localization.Translate("Attack");

                        // While loading, the attack overlay stays off even with a reason.
                        bShowAttackDisabled = bShowAttackDisabled && !_bShowLoading;
                        // show/hide the grey-out/tooltip box
                        SwitchProxy swtAttackDisabled = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtAttackDisabled");
                        swtAttackDisabled.CurrentIndex = bShowAttackDisabled ? 1 : 0;

                        LabelProxy lblCost = _factory.Create<LabelProxy>(Name + "@" + sLayout + "." + sButtonLayoutName + ".lblText");


                        // Math.Ceiling rounds any fraction up, e.g. 12.1 shows 13.
                        lblCost.Text = Numbers.Format((int)Math.Ceiling(m_fCurrentAttackCost));

                        if ((m_ePlayerAttackBaseValidation & EPlayerAttackValidation.MissingResource) == 0)
                        {
                            lblCost.TextColor = "CodeWhite";
                        }
                        else
                        {
                            lblCost.TextColor = "CodeNoResWithDiamonds";
                        }

                        // Show the resource icon on the button.
                        BitmapProxy imgIcon = _factory.Create<BitmapProxy>(Name + "@" + sLayout + "." + sButtonLayoutName + ".imgIcon");
                        imgIcon.Texture = "IconSpeedUpResource";

                        break;

                    case EMainButtonAction.SUPPORT_BASE:

                        ESupportSentState eSupportSentState = ESupportSentState.NotSet;
                        short iSupportSendable = -1;

                        if (m_VisEntity != null && m_RegionTargetResult != null)
                        {
                            eSupportSentState = (ESupportSentState)m_RegionTargetResult.SupportSentState;
                            iSupportSendable = m_RegionTargetResult.SupportSendable;

                            // The previous support reason is removed before the level and sendable
                            // checks set a new one.
                            m_LookupBlockedReason.Remove(EMainButtonAction.SUPPORT_BASE);
                            if (m_RegionTargetResult.Level < MDMain.Instance.Globals.FortSupportLevelMin)
                            {
                                m_LookupBlockedReason[EMainButtonAction.SUPPORT_BASE] = Localization.TranslateFormat("SendSupportErrorNPCLevelTooLow", (int)MDMain.Instance.Globals.FortSupportLevelMin);
                            }
                            else if (m_RegionTargetResult.SupportSendable == -1)
                            {
                                m_LookupBlockedReason[EMainButtonAction.SUPPORT_BASE] = Localization.Translate("SendSupportErrorTargetHasNoDef");
                            }
                            else
                            {
                                if (m_VisEntity.Type == EEntityType.NPCCamp)
                                {
                                    eSupportSentState = ESupportSentState.NoneSentNoneAllowed;
                                }

                                // Checkmark priority: under attack type 1, some sent none allowed
                                // type 0, nothing sendable type 1.
                                if (m_bTargetUnderAttack)
                                {
                                    bShowCheckMark = true;
                                    iCheckMarkType = 1;
                                }
                                else if (eSupportSentState == ESupportSentState.SomeSentNoneAllowed)
                                {
                                    bShowCheckMark = true;
                                    iCheckMarkType = 0;
                                }
                                else if (iSupportSendable == 0)
                                {
                                    bShowCheckMark = true;
                                    iCheckMarkType = 1;
                                }
                            }

                            SwitchProxy swtSupportDisabled = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtAttackDisabled");

                            swtSupportDisabled.CurrentIndex = m_LookupBlockedReason.TryGetValue(EMainButtonAction.SUPPORT_BASE, out sLabelText) ? 1 : 0;
                        }

                        sLabelText = Localization.Translate("Support");
                        break;

                    case EMainButtonAction.SCOUT_OR_VISIT:
                        bool bShowScoutDisabled = false;
                        if (PlayerExtensions.IsTargetConsideredFriendly(player, m_iTargetOwnerAllianceId))
                        {
                            sLabelText = Localization.Translate("Visit");
                        }
                        else if (!String.IsNullOrEmpty(m_sScoutBlockedReason))
                        {
                            sLabelText = Localization.Translate("Scout");
                            bShowScoutDisabled = !_bShowLoading;
                        }
                        else
                        {
                            sLabelText = Localization.Translate("Scout");
                        }

                        SwitchProxy swtScoutDisabled = _factory.Create<SwitchProxy>(Name + "@" + sLayout + ".swtAttackDisabled");
                        swtScoutDisabled.CurrentIndex = bShowScoutDisabled ? 1 : 0;
                        break;

                    case EMainButtonAction.ENTER_BASE:
                        sLabelText = Localization.Translate("Enter");
                        break;

                    case EMainButtonAction.SPECTATE_COMBAT:
                        sLabelText = Localization.Translate("Spectate");
                        break;

                    case EMainButtonAction.MOVE_BASE:
                        if (m_VisEntity != null && m_VisEntity is VisBase && ((VisBase)m_VisEntity).IsUnderAttack || !m_bPlayerCanMove)
                        {
                            sLabelText = Localization.Translate("Move");
                        }
                        else
                        {
                            sLabelText = Localization.Translate("Move");
                        }
                        break;

                    case EMainButtonAction.OPEN_REPORT:
                        sLabelText = Localization.Translate("OpenReport");
                        break;

                    case EMainButtonAction.DISMISS_RUIN_MARKER:
                        sLabelText = Localization.Translate("DismissRuinMarker");
                        break;
                }


                // Loading switch of the slot, using only its last segment.
                string sLoadingLayout = GetMainButtonLoadingLayoutName(_eButton);
                string[] arraySwtName = sLoadingLayout.Split('.');

                sLoadingLayout = arraySwtName.LastOrDefault();

                if (sLoadingLayout != null)
                {

                    string sSwitchName = Name + "@" + sLoadingLayout;
                    SwitchProxy swtLoadingButton = _factory.Create<SwitchProxy>(sSwitchName);
                    swtLoadingButton.CurrentIndex = _bShowLoading ? 0 : 1;
                }

                string sFullLabelPath = string.Format("{0}@{1}", Name, sButtonLayoutName) + ".lblText";
                //if unlocked and action == attack, update layout path and store it to update layout during button change animation
                if (_eButtonAction == EMainButtonAction.ATTACK_BASE && player.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup) && m_fCurrentAttackCost > 0)
                {
                    sFullLabelPath = string.Format("{0}@{1}", Name, sButtonLayoutName) + ".lblButtonAction";
                }
                LabelProxy lblLabel = _factory.Create<LabelProxy>(sFullLabelPath);
                lblLabel.Text = sLabelText;

            }

            // The checkmark is written only for F3, with flags set only by the support case.
            if (_eButton == EMainButton.F3)
            {
                SwitchProxy checkMarkVisible = _factory.Create<SwitchProxy>(String.Format("{0}@swtRightButtonCheckmarkVisible", Name));
                checkMarkVisible.CurrentIndex = bShowCheckMark ? 1 : 0;

                SwitchProxy checkMarkUp = _factory.Create<SwitchProxy>(String.Format("{0}@swtRightButtonCheckmarkType", Name));
                checkMarkUp.CurrentIndex = iCheckMarkType;
            }
        }
        /// <summary>
        /// Places the window beside the entity using half-width and one-third-width thresholds of
        /// Application.UIViewPort; the right side is tested first. Vertical clamping and the slider
        /// follow the same arithmetic as OnSizeChanged.
        /// </summary>
        private void OnSizeChanged_V0(EventProperties _eventProperties)

        {
            if (m_VisEntity == null)
            {
                return;
            }

            if (_eventProperties.SourceName == this.Name)
            {
                Vector2 _vScreenPosition = UI.View.ConvertWorldToScreen(m_VisEntity.PositionWorld);
                _vScreenPosition.X += Application.Instance.ViewportWidth / 2f;
                _vScreenPosition.Y += Application.Instance.ViewportHeight / 2f;

                WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
                BoundingRect transformed = Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
                // The thresholds use the UI viewport width, e.g. 1920: right of 960 places the
                // window on the entity's left, left of 640 on its right, between counts as centre.
                BoundingRect boundingRect = Application.Instance.UIViewPort;

                //expected pixel for closing distance on x axis
                float wClosingDestanceLeftScreen = boundingRect.Width * 0.5f;
                float wClosingDestanceRightScreen = boundingRect.Width * 0.33333333333f;

                EScreenVisibility eVisibility = EScreenVisibility.Undefined;

                //influne the screen (w)idth / (h)eight depenting distance on x axis
                float wDistance = 0f;
                //influne the screen (w)idth / (h)eight depenting distance on y axis
                float hDistance = 0f;
                //slider value
                float anchorOffset = 50f;

                //convert scale point to pixel
                int border = (int)Layouter.ConvertHorizontal(new Magma.NUI.Measure { Unit = Unit.ScaledPoint, Count = 16 });
                int borderH = (int)Layouter.ConvertVertical(new Magma.NUI.Measure { Unit = Unit.ScaledPoint, Count = 16 });

                float halfW = (transformed.Width - (2 * border)) / 2f;
                float halfH = (transformed.Height - (2 * borderH)) / 2f;

                //right of position
                if (_vScreenPosition.X > wClosingDestanceLeftScreen)
                {
                    // Entity on the right: the window moves left by half its width plus the
                    // border.
                    eVisibility |= EScreenVisibility.VisibleRight;
                    wDistance = -halfW - border;
                    anchorOffset = 100 - ((halfW * 100) / (halfW * 2));
                }
                //left of position
                else if (_vScreenPosition.X < wClosingDestanceRightScreen)
                {
                    eVisibility |= EScreenVisibility.VisibleLeft;
                    wDistance = halfW + border;
                    anchorOffset = (halfW * 100) / (halfW * 2);
                }

                //default
                if (!eVisibility.HasFlag(EScreenVisibility.VisibleRight) &&
                   !eVisibility.HasFlag(EScreenVisibility.VisibleLeft) &&
                   !eVisibility.HasFlag(EScreenVisibility.VisibleBottom) &&
                   !eVisibility.HasFlag(EScreenVisibility.VisibleTop) &&
                   !eVisibility.HasFlag(EScreenVisibility.NotVisible))
                {
                    // Centre places the window to the right of the entity.
                    eVisibility = EScreenVisibility.VisibleCenter;

                    wDistance = halfW + border;
                    hDistance = 0f;
                }

                //calculate and contra bounching top and bottom

                //convert scale point to pixel
                float oneX = transformed.Height / 16f;

                // Vertical push-back by overflow plus a sixteenth of the window height, with the
                // slider shifted in proportion.
                if (hDistance == 0)
                {
                    if (_vScreenPosition.Y + halfH > Application.Instance.ViewportHeight)
                    {
                        hDistance -= _vScreenPosition.Y + halfH - Application.Instance.ViewportHeight;
                        hDistance -= oneX;
                        anchorOffset -= (hDistance * 100) / (halfH * 2);
                    }

                    if (_vScreenPosition.Y - halfH < 0)
                    {
                        hDistance += halfH - _vScreenPosition.Y + oneX;
                        anchorOffset -= (hDistance * 100) / (halfH * 2);
                    }
                }

                if (eVisibility != m_eVisibility)
                {
                    m_eVisibility = eVisibility;
                }

                Vector2 newScreenPos = new Vector2(_vScreenPosition.X + wDistance, _vScreenPosition.Y + hDistance);

                // Position and arrows are applied through EnqueueAction.
                Application.Instance.EnqueueAction(() =>
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        WindowProxy windowProxyCl;
                        windowProxyCl = factory.Create<WindowProxy>(Name + "@");
                        windowProxyCl.TranslationX = new Measure() { Count = newScreenPos.X - Application.Instance.ViewportWidth / 2f, Unit = Unit.Pixel };
                        windowProxyCl.TranslationY = new Measure() { Count = newScreenPos.Y - Application.Instance.ViewportHeight / 2f, Unit = Unit.Pixel };

                        SetAnchorSlider(factory, m_eVisibility, (int)anchorOffset);
                    });

                    if (IsHidden)
                    {
                        // Showing is queued as a further action after the move is sent.
                        Application.Instance.EnqueueAction(() => Show(false, true));
                    }
                });
            }
        }
        /// <summary>
        /// Requests region target info with achievement UI updates suppressed until the answer
        /// arrives; the result is applied only while open on the same base id.
        /// </summary>
        private void UpdateTargetInfo_V0(long _baseId, ETargetType _targetType)
        {
            Frontend.Achievements.AchievementController.Instance.IgnoreUIUpdates = true;
            m_RegionTargetInfoCommand = null;
            DataManager.GameStateCommand(_async => { m_RegionTargetInfoCommand = DataManager.GameStateChannel.BeginGetRegionTargetInfo(_baseId, (byte)_targetType, _async, null); }, //Begin
                                            _async =>
                                            {
                                                Frontend.Achievements.AchievementController.Instance.IgnoreUIUpdates = false;
                                                GameStateServer.RegiontargetInfoResult res = DataManager.GameStateChannel.EndGetRegionTargetInfo(_async);

                                                if (IsOpen && m_iTargetBaseId == _baseId)
                                                {
                                                    OnGetRegionTargetInfo(res);
                                                }

                                                m_RegionTargetInfoCommand = null;
                                            });
        }
        /// <summary>
        /// Applies a region target result with the same steps as OnGetRegionTargetInfo: names per
        /// kind, support slot, loot, achievements, labels, boost or protection, retrieved flag and
        /// redraw.
        /// </summary>
        private void OnGetRegionTargetInfo_V0(RegiontargetInfoResult _regionTargetResult)
        {
            m_RegionTargetResult = _regionTargetResult;
            
            // Only a zero CommandResult while the window is open updates fields and labels.
            if (m_RegionTargetResult.CommandResult == 0 && IsOpen)
            {
                string sOwnerName = m_VisEntity.DisplayName;

                string sOwnerAllianceName = m_RegionTargetResult.OwnerAllianceName == null ? "" : m_RegionTargetResult.OwnerAllianceName;
                m_iTargetOwnerAllianceId = m_RegionTargetResult.OwnerAllianceId;
                m_iTargetOwnerPlayerId = m_RegionTargetResult.OwnerPlayerId;
                m_sTargetBaseOwnerName = m_RegionTargetResult.OwnerPlayerName;
                m_iTargetBaseLevel = m_RegionTargetResult.Level;
                m_sAttackerPlayerName = m_RegionTargetResult.AttackerPlayerName;

                bool bShowHPBoost = false;
                switch (m_VisEntity.Type)
                {
                    case EEntityType.Base:
                        if (!String.IsNullOrEmpty(m_sTargetBaseOwnerName))
                        {
                            // Onwer of the base...
                            sOwnerName = m_sTargetBaseOwnerName;
                        }
                        bShowHPBoost = true;
                        break;


                    case EEntityType.NPCCamp:
                        // Is a NPC Faction
                        sOwnerAllianceName = m_sNPCFactionName;
                        break;

                    case EEntityType.Fort:
                        bShowHPBoost = true;
                        if (m_iTargetOwnerPlayerId == 0)
                        {
                            // Is a NPC Faction
                            sOwnerAllianceName = m_sNPCFactionName;
                        }
                        else
                        {
                            sOwnerName = Localization.TranslateFormat("XsFort", m_sTargetBaseOwnerName);
                        }
                        break;
                    case EEntityType.Outpost:
                        bShowHPBoost = true;
                        // Is a NPC Faction
                        sOwnerAllianceName = m_sNPCFactionName;
                        break;

                    case EEntityType.SuperWeaponNukeSide:
                        if (!String.IsNullOrEmpty(m_RegionTargetResult.OwnerAllianceName))
                        {
                            sOwnerAllianceName = Localization.TranslateFormat("Player{0} of Alliance{1}", m_RegionTargetResult.OwnerPlayerName, m_RegionTargetResult.OwnerAllianceName);
                        }
                        else
                        {
                            sOwnerAllianceName = m_RegionTargetResult.OwnerPlayerName;
                        }
                        break;
                }

                // An empty alliance name hides the alliance row (index 2).
                if (sOwnerAllianceName == "")
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        SwitchProxy swtHide = factory.Create<SwitchProxy>(Name + "@swtAlliance");
                        swtHide.CurrentIndex = 2;
                    });
                }

                if (bShowHPBoost && DataManager.OwnPlayer != null && m_bPlayerCanSupport)
                {
                    NuiManager.Instance.SendUpdate(factory =>
                    {
                        UpdateButton(factory, EMainButton.F1, EMainButtonAction.SUPPORT_BASE, false);
                    });
                }


                // Loot keys and amounts are paired by index into one dictionary for the view and
                // the overview.
                Dictionary<EResourceType, long> dictionaryCurrentLootData = new Dictionary<EResourceType, long>();
                if (m_RegionTargetResult.LootResources != null && m_RegionTargetResult.LootResources.ResourceKeys != null)
                {
                    for (int i = 0; i < m_RegionTargetResult.LootResources.ResourceKeys.Length; i++)
                    {
                        dictionaryCurrentLootData[(EResourceType)m_RegionTargetResult.LootResources.ResourceKeys[i]] = m_RegionTargetResult.LootResources.ResourceAmounts[i];
                    }
                }
                UI.View.CurrentLootData = dictionaryCurrentLootData;

                m_LootOverviewContainer.UpdateLootDisplay(dictionaryCurrentLootData);
                AchievementController.Instance.UpdateCurrentAchievement(true);
                TrySetForceClickMode();

                UpdateLabels(sOwnerName, sOwnerAllianceName, m_iTargetBaseLevel.ToString());

                UpdateHPBoostOrProtectionLabels(m_RegionTargetResult);

                //show NPC camp variants; enabled only with cheats
                if (DataManager.GlobalCheatsEnabled && m_iTargetOwnerAllianceId == 0 && Application.Instance.ShowNPCCampVariants)
                {
                    // Cheat-only variant naming for non-base targets without an alliance.
                    if (m_VisEntity.Type != EEntityType.Base)
                    {
                        long iId = -1;
                        if (m_VisEntity.Type == EEntityType.NPCCamp)
                        {
                            iId = ((VisNPCCamp)m_VisEntity).Id;
                        }
                        else if (m_VisEntity.Type == EEntityType.Fort)
                        {
                            iId = ((VisFort)m_VisEntity).Id;
                        }
                        else if(m_VisEntity.Type == EEntityType.Outpost)
                        {
                            iId = ((VisOutpost)m_VisEntity).Id;
                        }

                        if (iId > 0)
                        {
                            GameStateAccess.GetNPCBasesResult callback = (INPCBase baseData) =>
                            {
                                // just process the first base...
                                if (baseData != null)
                                {
                                    NuiManager.Instance.SendUpdate(factory =>
                                    {
                                        //Updates the name of the candidate
                                        LabelProxy lblNameLabel = factory.Create<LabelProxy>(Name + "@lblPlayerName");
                                        lblNameLabel.Text = $"{m_VisEntity.DisplayName}_{((ENPCCampUnitVariation)baseData.NPCCampUnitVariation).ToString()}";
                                    });
                                }
                            };
                            GameStateAccess.GetNPCBasesState(iId, false, callback);
                        }
                    }
                }

                // Set last so clicks waiting on the data see complete fields.
                m_bTargetDataRetrieved = true;

                ShowLoadingData(false);

                UpdateLayout();
            }
        }
        /// <summary>
        /// Requests ruin info and hands the answer to OnRuinTargetInfo, clearing the command
        /// afterwards.
        /// </summary>
        private void UpdateRuinTargetInfo_V0(long _iNPCBaseId)
        {
            DataManager.GameStateCommand(_async => { m_GetRuinInfoCommand = DataManager.GameStateChannel.BeginGetRuinTargetInfo(_iNPCBaseId, _async, null); } //Begin
                                          , _async =>
                                          {
                                              GameStateServer.RuinTargetInfoResult res = DataManager.GameStateChannel.EndGetRuinTargetInfo(_async);
                                              OnRuinTargetInfo(res);
                                              m_GetRuinInfoCommand = null;
                                          }); //End
        }

        /// <summary>
        /// Counter-attack camp layout inside an update batch: hides F4 and all three slots.
        /// </summary>
        private void UpdateCounterAttackCampLayout_V0(ProxyFactory _factory)
        {
            SwitchProxy swtHide = _factory.Create<SwitchProxy>(Name + ".swtHideBtnF4@");
            swtHide.CurrentIndex = 1;
            SetButtonCount(_factory, 0);
        }

        #endregion
    }
}
