/*
 * Shows the unit and tactical weapon research cards for an offense or defense research building,
 * lets the player pick an upgrade, and reports the pick through the callback passed to Open. The
 * constructor builds one card per researchable item into m_LookupUnitCards, and that dictionary
 * drives every later refresh. Open initializes the cards once, picks a starting tab, refreshes the
 * cards and subscribes to player, story event, achievement and back-button events; Close undoes
 * each subscription. While open, every UI tick recomputes each card's state and blocked reason and
 * redraws the achievement guide arrows. All visual changes go through NuiManager.SendUpdate
 * proxies addressed by NUI path strings.
 */
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Components;
using Frontend.UI.Util;
using Frontend.UI.Windows.Shop;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using SimulationShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// Shop-style window that also reports its open tab to the achievement system and closes itself
    /// when the back button is pressed.
    /// </summary>
    public class ResearchUpgradeWindow : ShopWindow<BaseUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        #region ENUM
        /// <summary>
        /// The numeric values are used as tab ids in the TabBar, as indices into the per-tab count
        /// array in SetDefaultTab, as the index of the swtShopContent switch, and as the tab
        /// segment of NUI paths such as "lstTabBar.0". Renumbering them would break all four uses
        /// together.
        /// </summary>
        private enum EResearchTabType
        {
            Army = 0,
            TacticalWeapons = 1,
        }
        #endregion

        #region MEMBER VARIABLES
        /// <summary>
        /// Stays null for defense research, because only the offense constructor path creates it;
        /// every method that reads it either checks for null or only reads it on the offense path.
        /// </summary>
        private TabBar m_TabBar = null;

        /// <summary>
        /// Fixed at construction. It chooses which cards exist, which header and building name are
        /// used, and which in-progress research is queried.
        /// </summary>
        private ELevelUpResearchType m_eResearchType;
        /// <summary>
        /// Set on each Open and invoked with true and the chosen upgrade id when a card is clicked.
        /// </summary>
        private Action<bool, LevelUpgradeId> m_Callback;
        /// <summary>
        /// Guide highlights from the achievement controller, minus those of kind
        /// FullQualifiedNUIElement or None. It is rebuilt on Open and whenever the current
        /// achievement changes, and read on every tick by CheckCurrentAchievementHighlights.
        /// </summary>
        private List<MDGuidedAchievementHighlightUIElement> m_AchievementHighlightsList = null;
        /// <summary>
        /// Snapshots taken from the story event manager on Open and on each story event change. A
        /// null list means no buff icons are shown.
        /// </summary>
        private List<EUnitType> m_aCurrentlyBuffedUnits = null;
        private List<ETacticalWeapon> m_aCurrentlyBuffedTacticalWeapons = null;
        /// <summary>
        /// Localized building names resolved once in CheckInitialized and inserted into the
        /// blocked-reason texts of locked cards.
        /// </summary>
        private string m_sResearchBuildingDisplayName = null;
        private string m_sUnlockBuildingDisplayName = null;

        /// <summary>
        /// Last blocked reason per card, keyed by LevelUpgradeId.RawId. UpdateDynamicTabContent
        /// writes it each refresh, and OnControlDisabledClicked reads it to show an error. An empty
        /// string means no message is shown.
        /// </summary>
        private Dictionary<int, String> m_LookupBlockedReason = new Dictionary<int, String>();
        /// <summary>
        /// Every card of this window keyed by upgrade type plus static data id. It is filled once
        /// in the constructor and never changes afterwards, so all refresh, lookup and effect loops
        /// iterate the same set.
        /// </summary>
        private Dictionary<LevelUpgradeId, UnitCardEntry> m_LookupUnitCards = new Dictionary<LevelUpgradeId, UnitCardEntry>();

        /// <summary>
        /// Guards CheckInitialized so that card initialization and name lookup run only on the
        /// first Open.
        /// </summary>
        private bool m_bInitialized = false;
        /// <summary>
        /// Set once the card arrow animation has been started for the last card of a highlight
        /// list, so later ticks only toggle arrow visibility instead of restarting the animation.
        /// Open resets it.
        /// </summary>
        private bool m_bAllArrowAnimationssRunning = false;
        /// <summary>
        /// Set when the tab guide animation starts, so repeated ticks keep it from being restarted.
        /// Open resets it.
        /// </summary>
        private bool m_bArrowTabAniRunning = false;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The trailing digit matches the tab value: list 0 holds unit cards (Army) and list 1
        /// holds tactical weapon cards.
        /// </summary>
        private string ListLayoutPathUnits { get { return String.Format("{0}.{1}", Name, "lstShopItems0"); } }
        private string ListLayoutPathTacticalWeapons { get { return String.Format("{0}.{1}", Name, "lstShopItems1"); } }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Builds the tab bar only for offense research, which shows both units and tactical
        /// weapons. For defense there is a single list, so m_TabBar stays null and the tab switch
        /// keeps its default state.
        /// </summary>
        public ResearchUpgradeWindow(BaseUI _baseUI, ELevelUpResearchType _eResearchType, String _postfix)
            : base(_baseUI, EWindowLayer.Shop, _postfix)
        {
            m_eResearchType = _eResearchType;

            // CreateTabBar must run before CreateTabContent only in the sense that both are
            // independent; content is created for both research types regardless of tabs.
            if (m_eResearchType == ELevelUpResearchType.Offense)
            {
                // setup TabBar
                CreateTabBar();
                SetTabBarVisible(true);
            }

            // create content
            CreateTabContent();
        }
        #endregion

        #region STATIC
        /// <summary>
        /// Registers the window's NUI template with the preload tracker so it is loaded before the
        /// window is built.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Shop/BaseShopWindow.raw.nui");
        }
        #endregion

        #region BASE METHODS
        /// <summary>
        /// Runs every UI tick while the window is updated. It recomputes card states so that
        /// countdowns, resource affordability and research status stay current without any event.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // update dynamically changing content
            UpdateDynamicTabContent();
            // Runs after the card refresh so that the arrow visibility uses the same research
            // status the cards just showed.
            CheckCurrentAchievementHighlights();
        }

        /// <summary>
        /// Reverses what Open did: it hides guide effects, resets the shared arrow switch, clears
        /// click handlers, and unsubscribes from player, story event, achievement and back-button
        /// sources.
        /// </summary>
        public override void Close()
        {
            base.Close();

            // Only offense windows have tab buttons, so tab guide effects exist only there.
            if (m_eResearchType == ELevelUpResearchType.Offense)
            {
                HideGuideEffectOnTab(EResearchTabType.Army);
                HideGuideEffectOnTab(EResearchTabType.TacticalWeapons);
            }

            // Resets the arrow switch to index 0 so that a guide arrow does not remain visible the
            // next time the window opens.
            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
            {
                SwitchProxy swtArrow = _factory.Create<SwitchProxy>(Name + "@aniShopItemCard.swtArrowVisible");
                swtArrow.CurrentIndex = 0;
            });

            // Each removal mirrors a subscription in Open; leaving one in place would keep calling
            // into a closed window.
            Application.Instance.StoryEventManager.StoryEventChanged -= OnStoryEventChanged;
            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.ControlDisabledClicked] = null;

            var currentPlayer = DataManager.OwnPlayer;
            if (currentPlayer != null)
            {
                currentPlayer.OnChange -= OnPlayerChanged;
            }

            // deregister achievement callbacks
            AchievementController.Instance.DeregisterDataProvider(this);
            // The current achievement is re-evaluated after this window stops providing data, so
            // the controller no longer sees it as open.
            AchievementController.Instance.UpdateCurrentAchievement();
            AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;

            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
        }
        #endregion

        #region METHODS
        /// <summary>
        /// The call order matters. Cards are initialized before any refresh writes to them, the
        /// buff lists are captured before UpdateDynamicTabContent reads them, and the tab and card
        /// contents are set before the base Open shows the window. Event handlers are attached only
        /// after that.
        /// </summary>
        public void Open(Action<bool, LevelUpgradeId> _callback)
        {
            // On the first call this resolves building names and initializes every card; later
            // calls return at once.
            CheckInitialized();

            m_Callback = _callback;

            m_bAllArrowAnimationssRunning = false;
            m_bArrowTabAniRunning = false;

            // Captured here as well as in OnStoryEventChanged, so a window reopened after a change
            // still sees the current buffs.
            m_aCurrentlyBuffedUnits = Application.Instance.StoryEventManager.CurrentlyBuffedUnits;
            m_aCurrentlyBuffedTacticalWeapons = Application.Instance.StoryEventManager.CurrentlyBuffedTacticalWeapons;

            // Must run before the dynamic refresh and before Open, so the window appears on the
            // tab that already has upgrades available.
            SetDefaultTab();
            UpdateAchievementHighlightsList();
            UpdateLevelSpecificTabContent();
            UpdateDynamicTabContent();
            Open();

            // Same filter as UpdateAchievementHighlightsList. It runs again after the window is
            // open and before the achievement callbacks are registered.
            m_AchievementHighlightsList = AchievementController.Instance.GetCurrentUIHighlights().Where(h => h.UIElement != MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement && h.UIElement != MDGuidedAchievementHighlightUIElement.EUIElement.None).ToList();

            // Handlers are assigned rather than added, and Close sets them back to null.
            EventHandlers[EventType.ControlClicked] = OnControlClicked;
            EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
            DataManager.OwnPlayer.OnChange += OnPlayerChanged;
            Application.Instance.StoryEventManager.StoryEventChanged += OnStoryEventChanged;

            // register achievement callbacks
            AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement();

            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
        }

        /// <summary>
        /// Building names and card setup depend only on static data and the research type, so they
        /// are computed once and reused for every later Open. The code expects the static buildings
        /// to include one matching the research type and one headquarters.
        /// </summary>
        private void CheckInitialized()
        {
            if (m_bInitialized)
            {
                return;
            }

            // get research building
            MDBuilding researchBuilding;
            if (m_eResearchType == ELevelUpResearchType.Offense)
            {
                researchBuilding = GameStaticData.MDMain.Instance.Buildings.FirstOrDefault(b => b.IsOffenseResearch());
                SetHeaderType(Frontend.UI.Windows.Shop.ShopWindow<BaseUI>.EHeaderType.TrainingCenter);
            }
            else // defense
            {
                researchBuilding = GameStaticData.MDMain.Instance.Buildings.FirstOrDefault(b => b.IsDefenseResearch());
                SetHeaderType(Frontend.UI.Windows.Shop.ShopWindow<BaseUI>.EHeaderType.DefenseAcademy);
            }
            // The display name is inserted into blocked reasons such as "Need building {0} level
            // {1}".
            m_sResearchBuildingDisplayName = SyraLin.Localization.Localization.DynamicTranslate(researchBuilding.Visuals.DisplayName);

            // get headquarters building
            MDBuilding unlockBuilding = GameStaticData.MDMain.Instance.Buildings.FirstOrDefault(b => b.IsHeadquarters());
            m_sUnlockBuildingDisplayName = SyraLin.Localization.Localization.DynamicTranslate(unlockBuilding.Visuals.DisplayName);

            // Every card is initialized and given the translated "Upgrade" button text once;
            // per-tick refreshes only change visibility, values and texts.
            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                foreach (UnitCardEntry card in m_LookupUnitCards.Values)
                {
                    card.Initialize(factory);
                    card.SetButtonText(Localization.Translate("Upgrade"), factory);
                }
            });

            m_bInitialized = true;
        }

        /// <summary>
        /// Moves an offense window to another tab when the active tab has no upgrade with status
        /// Ok. Among the other tabs it picks the one with the most Ok upgrades. For example, with
        /// counts {Army: 0, TacticalWeapons: 3} and Army active it switches to TacticalWeapons;
        /// with {2, 5} it stays on Army. A tie keeps the lower index, because only a strictly
        /// greater count replaces the choice.
        /// </summary>
        private void SetDefaultTab()
        {
            if (m_TabBar == null)
            {
                // no tabbar, leave it
                return;
            }

            var currentPlayer = DataManager.OwnPlayer;
            if (currentPlayer == null)
            {
                return;
            }

            var currentBase = currentPlayer.GetBase(Application.Instance.BaseView.CurrentBaseId);
            if (currentBase == null)
            {
                return;
            }

            // The array is sized from the enum so that each tab value can be used directly as an
            // index.
            int count = Enum.GetNames(typeof(EResearchTabType)).Length;
            int[] researchAvailableCounts = new int[count];

            // count available upgrades
            foreach (LevelUpgradeId id in m_LookupUnitCards.Keys)
            {
                short currentLevel, targetLevel;
                int iResearchAvailableCountTabIndex = -1;

                EUnitLevelUpStatus unitLevelUpStatus = EUnitLevelUpStatus.Invalid;

                // Unit ids are used as EUnitType and tactical weapon ids as ETacticalWeapon, and
                // each card type is counted toward its own tab. Any other upgrade type would leave
                // the index at -1 with status Invalid, so it is never counted.
                switch (id.UpgradeType)
                {
                    case EUpgradeType.UnitLevel:
                        MDUnit currentUnit = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)(short)id.MDBId);
                        unitLevelUpStatus = currentBase.GetUnitNextResearchableLevel(id.MDBId, out targetLevel, out currentLevel);
                        iResearchAvailableCountTabIndex = (int)EResearchTabType.Army;
                        break;
                    case EUpgradeType.TacticalWeapon:
                        MDTacticalWeapon currentTW = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)id.MDBId);
                        unitLevelUpStatus = currentBase.GetTacticalWeaponNextResearchableLevel(id.MDBId, out targetLevel, out currentLevel);
                        iResearchAvailableCountTabIndex = (int)EResearchTabType.TacticalWeapons;
                        break;
                }

                if (unitLevelUpStatus == EUnitLevelUpStatus.Ok)
                {
                    researchAvailableCounts[iResearchAvailableCountTabIndex]++;
                }
            }
            
            // The active tab id is used directly as an index into the counts, which relies on tab
            // ids matching the enum values used in CreateTabBar.
            int currentTabId = m_TabBar.ActiveTabId;
            // only do stuff if: 
            // 1. we currently do not have any available upgrades
            // 2. there is at least one tab with research available
            if (researchAvailableCounts[currentTabId] == 0)
            {
                // -1 means no other tab has an available upgrade, in which case the current tab is
                // kept.
                int iTabWithMaxResearchAvailable = -1;
                for (int i = 0; i < count; i++)
                {
                    if (i == currentTabId) continue;

                    if (researchAvailableCounts[i] > 0)
                    {
                        if (iTabWithMaxResearchAvailable == -1 || researchAvailableCounts[i] > researchAvailableCounts[iTabWithMaxResearchAvailable])
                        {
                            iTabWithMaxResearchAvailable = i;
                        }
                    }
                }

                // found a tab with
                if (iTabWithMaxResearchAvailable != -1)
                {
                    m_TabBar.SetActiveTab(iTabWithMaxResearchAvailable);
                }
            }
        }

        /// <summary>
        /// The list is not rebuilt while the cheat flag hides guide highlights, so the previous
        /// highlights stay in effect until the next change with the flag off.
        /// </summary>
        private void OnCurrentAchievementChanged()
        {
            if (AchievementController.Instance.CheatHideGuideHighlights)
            {
                return;
            }
            UpdateAchievementHighlightsList();
        }

        /// <summary>
        /// Highlights that name a full NUI element or none at all are dropped; the remaining kinds
        /// are handled by name in CheckCurrentAchievementHighlights.
        /// </summary>
        private void UpdateAchievementHighlightsList()
        {
            m_AchievementHighlightsList = AchievementController.Instance.GetCurrentUIHighlights().Where(h => h.UIElement != MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement && h.UIElement != MDGuidedAchievementHighlightUIElement.EUIElement.None).ToList();
        }

        /// <summary>
        /// Updates the card values that change with the player's levels: research time and shown
        /// level. OnPlayerChanged calls it on every player change. The level comes from the
        /// player's stored upgrade level when one exists; otherwise it falls back to the current
        /// level reported by the next-researchable query.
        /// </summary>
        public void UpdateLevelSpecificTabContent()
        {
            var currentPlayer = DataManager.OwnPlayer;
            if (currentPlayer == null)
            {
                return;
            }

            var currentBase = currentPlayer.GetBase(Application.Instance.BaseView.CurrentBaseId);
            if (currentBase == null)
            {
                return;
            }

            LevelUpgradeId? currentResearchId = null;
            ILevelUpgrade currentResearch = currentPlayer.GetCurrentResearchInProgress(m_eResearchType);
            if (currentResearch != null)
            {
                currentResearchId = new LevelUpgradeId(currentResearch.UpgradeIdAndType);
            }

            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
            {
                foreach (var kvp in m_LookupUnitCards)
                {
                    UnitCardEntry card = kvp.Value;
                    int iMDId = kvp.Key.MDBId;

                    short currentLevel = 0;
                    short targetLevel = 0;
                    MDCollection<EResourceType, MDResourceAmount> costs = null;

                    int iResearchDuration = 0;

                    // The target level from the next-researchable query feeds the cost query,
                    // whose out value is the research duration shown on the card.
                    switch (kvp.Key.UpgradeType)
                    {
                        case EUpgradeType.UnitLevel:
                            currentBase.GetUnitNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                            costs = currentBase.GetUnitLevelUpCosts(iMDId, targetLevel, out iResearchDuration);
                            break;
                        case EUpgradeType.TacticalWeapon:
                            currentBase.GetTacticalWeaponNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                            costs = currentBase.GetTacticalWeaponLevelUpCosts(iMDId, targetLevel, out iResearchDuration);
                            break;
                    }
                    
                    // time gets visible to player
                    card.SetTimeVisible(true, _factory);
                    card.SetTimeSeconds(iResearchDuration, _factory);

                    // The stored upgrade level takes priority over the query result.
                    if (currentPlayer.HasUpgradeLevel(kvp.Key))
                    {
                        int level = currentPlayer.GetUpgradeLevel(kvp.Key);
                        card.SetLevel((int)level, _factory);
                    }
                    else
                    {
                        card.SetLevel((int)currentLevel, _factory);
                    }
                }
            });
        }

        /// <summary>
        /// Runs every tick. For each guide highlight it selects a set of cards and shows a guide
        /// arrow on those that can be researched now and are not already under research. Tab
        /// highlights instead start the tab guide effect.
        /// </summary>
        private void CheckCurrentAchievementHighlights()
        {
            var currentPlayer = DataManager.OwnPlayer;
            if (currentPlayer == null)
            {
                return;
            }

            var currentBase = currentPlayer.GetBase(Application.Instance.BaseView.CurrentBaseId);
            if (currentBase == null)
            {
                return;
            }

            // Nothing is drawn when there is no player, no base, or no remaining highlight.
            if (m_AchievementHighlightsList != null && m_AchievementHighlightsList.Count > 0)
            {
                foreach (MDGuidedAchievementHighlightUIElement h in m_AchievementHighlightsList)
                {
                    List<LevelUpgradeId> researchList = null;
                    // Each case builds its own candidate list. Cases that only act on tabs leave
                    // the list null, so the card loop below is skipped for them.
                    switch (h.UIElement)
                    {
                        case MDGuidedAchievementHighlightUIElement.EUIElement.ResearchAssaultSquad:
                            researchList = m_LookupUnitCards.Keys.Where(el => el.MDBId == 1).ToList();
                            break;
                        case MDGuidedAchievementHighlightUIElement.EUIElement.ResearchGrenadier:
                            researchList = m_LookupUnitCards.Keys.Where(el => el.MDBId == 11).ToList();
                            break;
                        // Affordable means the player has every resource in the card's level-up cost
                        // for the next researchable level, checked with HasResourcesDetailed.
                        case MDGuidedAchievementHighlightUIElement.EUIElement.ResearchAllAffordable:
                            researchList = new List<LevelUpgradeId>();
                            foreach (var kvp in m_LookupUnitCards)
                            {
                                short currentLevel = 0;
                                short targetLevel = 0;
                                int iMDId = kvp.Key.MDBId;
                                MDUnit currentUnit = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)(short)iMDId);
                                int iResearchDuration = 0;
                                MDCollection<EResourceType, MDResourceAmount> costs;
                                if (kvp.Key.UpgradeType == EUpgradeType.TacticalWeapon)
                                {
                                    currentBase.GetTacticalWeaponNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                                    costs = currentBase.GetTacticalWeaponLevelUpCosts(iMDId, targetLevel, out iResearchDuration);
                                }
                                else
                                {
                                    currentBase.GetUnitNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                                    costs = currentBase.GetUnitLevelUpCosts(iMDId, targetLevel, out iResearchDuration);
                                }

                                if (DataManager.OwnPlayer.HasResourcesDetailed(costs) == EResourceCheckResult.HasResources)
                                {
                                    researchList.Add(kvp.Key);
                                }
                            }
                            break;
                        // Every card is added here without a check. The status test below decides
                        // which of them actually get the arrow.
                        case MDGuidedAchievementHighlightUIElement.EUIElement.ResearchAllUnlocked:
                            researchList = new List<LevelUpgradeId>();
                            foreach (var kvp in m_LookupUnitCards)
                            {
                                short currentLevel = 0;
                                short targetLevel = 0;
                                int iMDId = kvp.Key.MDBId;
                                MDUnit currentUnit = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)(short)iMDId);
                                currentBase.GetUnitNextResearchableLevel(iMDId, out targetLevel, out currentLevel);

                                int iResearchDuration = 0;
                                MDCollection<EResourceType, MDResourceAmount> costs = currentBase.GetUnitLevelUpCosts(iMDId, targetLevel, out iResearchDuration);
                                researchList.Add(kvp.Key);
                            }
                            break;
                        // Plays the guide effect on the Army tab; no card arrows are set for this
                        // highlight.
                        case MDGuidedAchievementHighlightUIElement.EUIElement.TabResearchUnit:
                            PlayGuideEffectOnTab(EResearchTabType.Army);
                            break;
                    }

                    // The status and in-progress checks are repeated for each candidate card, so
                    // the arrow appears only when the card's status is Ok and its RawId differs
                    // from the research in progress. For example, a card with status Ok that is
                    // the current research gets arrow index 0.
                    if (researchList != null)
                    {
                        foreach (LevelUpgradeId research in researchList)
                        {
                            EUnitLevelUpStatus unitLevelUpStatus = EUnitLevelUpStatus.Invalid;

                            short currentLevel = 0;
                            short targetLevel = 0;
                            switch (research.UpgradeType)
                            {
                                case EUpgradeType.UnitLevel:
                                    unitLevelUpStatus = currentBase.GetUnitNextResearchableLevel(research.MDBId, out targetLevel, out currentLevel);
                                    break;
                                case EUpgradeType.TacticalWeapon:
                                    unitLevelUpStatus = currentBase.GetTacticalWeaponNextResearchableLevel(research.MDBId, out targetLevel, out currentLevel);
                                    break;
                            }

                            ILevelUpgrade currentResearch = DataManager.OwnPlayer.GetCurrentResearchInProgress(m_eResearchType);
                            LevelUpgradeId? currentResearchId = null;
                            if (currentResearch != null)
                            {
                                currentResearchId = new LevelUpgradeId(currentResearch.UpgradeIdAndType);
                            }
                            // This is true only when the card is not the current research and its
                            // next level can be researched now.
                            bool bUnitNotUnderResearch = (currentResearch != null && currentResearchId.Value.RawId == research.RawId) == false && unitLevelUpStatus == EUnitLevelUpStatus.Ok;
                            UnitCardEntry card = m_LookupUnitCards[research];

                            // SetIcon, hide numbers & buy button
                            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
                            {
                                // The arrow animation is started once per card until the last card
                                // of this list has been processed. After that the flag stops
                                // restarts on later ticks, and Open clears it again.
                                if (!m_bAllArrowAnimationssRunning)
                                {
                                    AnimationProxy anim = _factory.Create<AnimationProxy>(String.Format("{0}.aniShopItemCard@", card.NodeFullPath));
                                    anim.CurrentState = new AnimationProxy.State { StartTrack = EAnimationTrack.Custom1Begin, NextTrack = EAnimationTrack.Custom1Begin };

                                    // The last list element is found by Equals on LevelUpgradeId,
                                    // so the flag is set when the final card's update runs.
                                    if (researchList.Last().Equals(research))
                                    {
                                        m_bAllArrowAnimationssRunning = true;
                                    }
                                }

                                // Index 1 shows the arrow and index 0 hides it. This is set on
                                // every tick even after the animation has started, so arrows
                                // follow status changes.
                                SwitchProxy swtArrow = _factory.Create<SwitchProxy>(String.Format("{0}.aniShopItemCard@swtArrowVisible", card.NodeFullPath));
                                swtArrow.CurrentIndex = bUnitNotUnderResearch ? 1 : 0;
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tab animation starts only once per open, but the tab arrow switch is set to visible
        /// on every call.
        /// </summary>
        private void PlayGuideEffectOnTab(EResearchTabType _shopTab)
        {
            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
            {
                //check if there is an animation already running
                if (!m_bArrowTabAniRunning)
                {
                    // The tab value is inserted into the path to address that tab's button inside
                    // the tab bar list.
                    AnimationProxy anim = _factory.Create<AnimationProxy>(Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab.aniTutorialButton@");
                    anim.CurrentState = (new AnimationProxy.State { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin });
                    m_bArrowTabAniRunning = true;
                }

                SwitchProxy switchproxy = _factory.Create<SwitchProxy>(Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab@swtArrowVisible");
                switchproxy.CurrentIndex = 1;
            });
        }

        /// <summary>
        /// Runs the tab animation back from Custom0Begin to None and hides the arrow. It does not
        /// clear m_bArrowTabAniRunning, so the animation restarts only after the next Open.
        /// </summary>
        private void HideGuideEffectOnTab(EResearchTabType _shopTab)
        {
            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
            {
                AnimationProxy anim = _factory.Create<AnimationProxy>(Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab.aniTutorialButton@");
                anim.CurrentState = (new AnimationProxy.State { StartTrack = EAnimationTrack.Custom0Begin, NextTrack = EAnimationTrack.None });

                SwitchProxy switchproxy = _factory.Create<SwitchProxy>(Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab@swtArrowVisible");
                switchproxy.CurrentIndex = 0;
            });
        }

        /// <summary>
        /// The tab ids are the enum values; ActiveTabChanged drives the content switch in
        /// OnActiveTabChanged.
        /// </summary>
        private void CreateTabBar()
        {
            m_TabBar = new TabBar(String.Format("{0}.{1}", Name, "ShopBar.swtTabBar.TabBar"));
            // The two numeric arguments after the label are passed through unchanged to the
            // TabBar.
            m_TabBar.AddTab((int)EResearchTabType.Army, Localization.Translate("Army"), 100, 16);
            m_TabBar.AddTab((int)EResearchTabType.TacticalWeapons, Localization.Translate("Tactical Weapons"), 100, 0);
            m_TabBar.Init();
            m_TabBar.ActiveTabChanged += OnActiveTabChanged;
        }

        /// <summary>
        /// Builds every card once and fills the lookup dictionary. Offense creates offense-side
        /// units in the UI sort order plus tactical weapons by UI order, excluding item-use-only
        /// weapons. Defense creates only mobile defense units. A list box is assigned only when it
        /// has children, so defense windows never write to the tactical weapon list.
        /// </summary>
        private void CreateTabContent()
        {
            List<ListBoxChild> lstUnit = new List<ListBoxChild>();
            List<ListBoxChild> lstTW = new List<ListBoxChild>();

            switch (m_eResearchType)
            {
                case ELevelUpResearchType.Offense:
                    // Cards are keyed by type and id, so a unit appearing twice in the sort order
                    // would replace its first entry in the dictionary while still being added to
                    // the list twice.
                    foreach (MDUnit currentUnitType in DataManager.MDUnitUISortOrder)
                    {
                        if (currentUnitType.Side == ECombatSide.Offense)
                        {
                            short iMDId = (short)currentUnitType.Id;
                            UnitCardEntry currentCardEntry = new UnitCardEntry(UnitCardEntry.EUnitCardType.Unit, iMDId, ListLayoutPathUnits, -1);
                            lstUnit.Add(currentCardEntry.UIElement);
                            m_LookupUnitCards[new LevelUpgradeId(EUpgradeType.UnitLevel, iMDId)] = currentCardEntry;
                        }
                    }

                    // Tactical weapons flagged ItemUseOnly get no research card.
                    foreach (MDTacticalWeapon currentUnitType in GameStaticData.MDMain.Instance.TacticalWeapons.OrderBy(t => t.Visuals.UIOrder).Where(q => !q.ItemUseOnly))
                    {
                        int iMDId = (int)currentUnitType.Id;
                        UnitCardEntry currentCardEntry = new UnitCardEntry(UnitCardEntry.EUnitCardType.TacticalWeapon, iMDId, ListLayoutPathTacticalWeapons, -1);
                        lstTW.Add(currentCardEntry.UIElement);
                        m_LookupUnitCards[new LevelUpgradeId(EUpgradeType.TacticalWeapon, iMDId)] = currentCardEntry;
                    }
                    break;
                case ELevelUpResearchType.Defense:
                    // Defense windows show no tactical weapons, so lstTW stays empty and its list
                    // box is not assigned below.
                    foreach (MDUnit currentUnitType in DataManager.MDUnitUISortOrder)
                    {
                        if (currentUnitType.IsMobileDefense)
                        {
                            short iMDId = (short)currentUnitType.Id;
                            UnitCardEntry currentCardEntry = new UnitCardEntry(UnitCardEntry.EUnitCardType.Unit, iMDId, ListLayoutPathUnits, -1);
                            lstUnit.Add(currentCardEntry.UIElement);
                            m_LookupUnitCards[new LevelUpgradeId(EUpgradeType.UnitLevel, iMDId)] = currentCardEntry;
                        }
                    }
                    break;
            }

            // Both list boxes receive their children here; the cards are initialized later, in
            // CheckInitialized.
            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                if (lstUnit.Count > 0)
                {
                    ListBoxProxy proxyUnits = factory.Create<ListBoxProxy>(String.Format("{0}@", ListLayoutPathUnits));
                    proxyUnits.Children = lstUnit;
                }

                if (lstTW.Count > 0)
                {
                    ListBoxProxy proxyTacticalWeapons = factory.Create<ListBoxProxy>(String.Format("{0}@", ListLayoutPathTacticalWeapons));
                    proxyTacticalWeapons.Children = lstTW;
                }
            });
        }

        /// <summary>
        /// Recomputes each card's visual state every tick. Each card gets exactly one of these
        /// states: research in progress, researchable (enabled only with enough progress resource),
        /// or blocked with a reason chosen by its status. The reason is stored for disabled clicks.
        /// The method also counts enabled cards per type for the tab badges.
        /// </summary>
        private void UpdateDynamicTabContent()
        {
            var currentPlayer = DataManager.OwnPlayer;
            if (currentPlayer == null)
            {
                return;
            }

            var currentBase = currentPlayer.GetBase(Application.Instance.BaseView.CurrentBaseId);
            if (currentBase == null)
            {
                return;
            }

            // The in-progress research is looked up once per refresh and compared by RawId against
            // each card.
            ILevelUpgrade currentResearch = currentPlayer.GetCurrentResearchInProgress(m_eResearchType);
            LevelUpgradeId? currentResearchId = null;
            if (currentResearch != null)
            {
                currentResearchId = new LevelUpgradeId(currentResearch.UpgradeIdAndType);
            }

            // Counters for the tab badge labels: Army counts unit cards and TW counts tactical
            // weapon cards whose button stays enabled.
            int iArmyAvailableUpgradeCount = 0;
            int iTWAvailableUpgradeCount = 0;


            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
            {
                foreach (var kvp in m_LookupUnitCards)
                {
                    short currentLevel = 0; ;
                    short targetLevel = 0;
                    MDCollection<EResourceType, MDResourceAmount> costs = null;
                    EUnitLevelUpStatus unitLevelUpStatus = EUnitLevelUpStatus.Invalid;
                    int researchDuration = 0;

                    int iMDId = kvp.Key.MDBId;

                    bool bUnitIsCurrentlyBuffed = false;
                    // The status, costs and research duration come from the same next-level query
                    // used elsewhere, and the buff flag is true only if the snapshot list contains
                    // this id.
                    switch (kvp.Key.UpgradeType)
                    {
                        case EUpgradeType.UnitLevel:
                            MDUnit currentUnit = GameStaticData.MDMain.Instance.Units.GetByKey((EUnitType)(short)iMDId);
                            unitLevelUpStatus = currentBase.GetUnitNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                            costs = currentBase.GetUnitLevelUpCosts(iMDId, targetLevel, out researchDuration);
                            bUnitIsCurrentlyBuffed = m_aCurrentlyBuffedUnits != null && m_aCurrentlyBuffedUnits.Contains(currentUnit.Id);
                            break;
                        case EUpgradeType.TacticalWeapon:
                            MDTacticalWeapon currentTW = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((ETacticalWeapon)iMDId);
                            unitLevelUpStatus = currentBase.GetTacticalWeaponNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                            costs = currentBase.GetTacticalWeaponLevelUpCosts(iMDId, targetLevel, out researchDuration);
                            bUnitIsCurrentlyBuffed = m_aCurrentlyBuffedTacticalWeapons != null && m_aCurrentlyBuffedTacticalWeapons.Contains(currentTW.Id);
                            break;
                    }

                    // A missing progress cost is treated as zero, so the affordability check below
                    // passes for it.
                    MDResourceAmount grindCost = costs.GetByKey(EResourceType.GrindResource);
                    MDResourceAmount progressCost = costs.GetByKey(EResourceType.ProgressResource);
                    double progressAmount = 0;
                    if (progressCost != null)
                    {
                        progressAmount = progressCost.Amount;
                    }

                    string blockedReason = String.Empty;

                    int remainingTime = 0;
                    long secondsAsDiamonds = 0;

                    bool bButtonEnabled = true;

                    bool bLockIconVisible = false;
                    bool bButtonVisible = true;
                    bool bBottomDescriptionVisible = false;
                    bool bTimeVisible = true;
                    bool bProgressBarVisible = false;

                    bool bResourceVisible = true;
                    bool bPortraitEnabled = true;
                    bool bBackgroundEnabled = true;
                    bool bGreenDescriptionVisible = false;
                    bool bSelectedTickVisible = false;
                    bool bUnitDescriptionVisible = true;
                    // The info button is shown when the player's FTUE flag reveals all info, or
                    // when the current level is below the FTUE threshold from static data.
                    bool bInfoButtonVisible = (currentPlayer.FTUEAllUnitAndBuildingInfoVisible()) || (currentLevel < MDMain.Instance.FTUE.BuildingOrUnitInfoLevelAvailable);


                    ProxyFactory dummyProxyForChecks = _factory;

                    SwitchProxy proxyProgressBarVisibility = dummyProxyForChecks.Create<SwitchProxy>(String.Format("{0}@swtProgressBarVisibility", "asdf"));

                    // The in-progress card hides its buy button, time and resources and shows a
                    // progress bar. Its button stays enabled, so it is counted as available here,
                    // and the tab count adjustment below subtracts it again.
                    if (currentResearch != null && currentResearchId.Value.RawId == kvp.Key.RawId)
                    {
                        blockedReason = Localization.Translate("Research in progress");
                        bBottomDescriptionVisible = true;
                        bButtonVisible = false;
                        bTimeVisible = false;
                        bProgressBarVisible = true;
                        bResourceVisible = false;
                        // The remaining seconds are converted to a premium currency price through
                        // the research time exchange table. Both upgrade types use the same
                        // conversion.
                        remainingTime = (int)currentPlayer.GetCurrentResearchRemainingTimeSeconds(m_eResearchType);

                        switch (kvp.Key.UpgradeType)
                        {
                            case EUpgradeType.UnitLevel:
                                currentBase.GetUnitNextResearchableLevel(iMDId, out targetLevel, out currentLevel);
                                secondsAsDiamonds = MDTimeExchange.GetResearchPremiumExchange(remainingTime);
                                break;
                            case EUpgradeType.TacticalWeapon:
                                secondsAsDiamonds = MDTimeExchange.GetResearchPremiumExchange(remainingTime);
                                break;
                        }
                    }
                    else if (unitLevelUpStatus == EUnitLevelUpStatus.Ok)
                    {
                        // Only the progress resource is checked here. The grind cost is shown on
                        // the card but does not disable the button.
                        if (currentPlayer.HasResources(EResourceType.ProgressResource, (float)progressAmount) == false)
                        {
                            bButtonEnabled = false;
                            blockedReason = Localization.Translate("Not enough power");
                        }
                        else
                        {
                            blockedReason = String.Empty;
                        }
                    }
                    else
                    {
                        // Every blocked status disables the button and shows the reason at the
                        // bottom, except max level, which switches to the green description and a
                        // completed tick instead.
                        bBottomDescriptionVisible = true;
                        bButtonEnabled = false;

                        switch (unitLevelUpStatus)
                        {
                            case EUnitLevelUpStatus.UnitReachedMaxLevel:
                                if (kvp.Key.UpgradeType == EUpgradeType.UnitLevel)
                                {
                                    blockedReason = Localization.Translate("Unit at max level!");
                                }
                                else
                                {
                                    blockedReason = Localization.Translate("Tactical Weapon at max level!");
                                }
                                bButtonVisible = false;
                                bResourceVisible = false;
                                bTimeVisible = false;
                                bSelectedTickVisible = true;
                                bUnitDescriptionVisible = false;
                                bGreenDescriptionVisible = true;
                                bBottomDescriptionVisible = false;
                                break;
                            case EUnitLevelUpStatus.DefenseResearchBuildingMissing:
                            case EUnitLevelUpStatus.DefenseResearchBuildingTooLow:
                            case EUnitLevelUpStatus.OffenseResearchBuildingMissing:
                            case EUnitLevelUpStatus.OffenseResearchBuildingTooLow:
                                // The level shown is the target level from the next-researchable
                                // query; the button stays visible but disabled, so tapping it
                                // shows this reason.
                                blockedReason = Localization.TranslateFormat("Need building {0} level {1}", m_sResearchBuildingDisplayName, targetLevel);
                                bLockIconVisible = false;
                                bButtonVisible = true;
                                bTimeVisible = false;
                                bResourceVisible = false;
                                bPortraitEnabled = true;
                                bBackgroundEnabled = true;
                                break;
                            case EUnitLevelUpStatus.UnitNotUnlocked:
                                switch (kvp.Key.UpgradeType)
                                {
                                    case EUpgradeType.UnitLevel:
                                        // For locked cards the level inserted into the text is the
                                        // currentLevel out value of the query, not the target
                                        // level.
                                        blockedReason = Localization.TranslateFormat("Unit unlocked at building {0} level {1}", m_sUnlockBuildingDisplayName, currentLevel);
                                        break;
                                    case EUpgradeType.TacticalWeapon:
                                        blockedReason = Localization.TranslateFormat("Tactical weapon unlocked at building {0} level {1}", m_sUnlockBuildingDisplayName, currentLevel);
                                        break;
                                }
                                bLockIconVisible = true;
                                bButtonVisible = false;
                                bTimeVisible = false;
                                bResourceVisible = false;
                                bPortraitEnabled = false;
                                bBackgroundEnabled = false;
                                break;
                            case EUnitLevelUpStatus.UnitUnlockedByConsumable:
                                switch (kvp.Key.UpgradeType)
                                {
                                    case EUpgradeType.UnitLevel:
                                        // Uses the first boss table entry whose loot unlocks this
                                        // id. If no entry matches, the reason stays empty, so a
                                        // disabled click shows nothing.
                                        MDBossTableData boss = GameStaticData.MDMain.Instance.BossData.FirstOrDefault(b => b.LootItem.Reference.IsUnlockUnitOffense(iMDId));
                                        if (boss != null)
                                        {
                                            blockedReason = Localization.TranslateFormat("Unlocked with boss camp level {0}", (int)boss.Level);
                                        }
                                        break;
                                    case EUpgradeType.TacticalWeapon:
                                        MDBossTableData boss2 = GameStaticData.MDMain.Instance.BossData.FirstOrDefault(b => b.LootItem.Reference.IsUnlockTacticalWeapon(iMDId));
                                        if (boss2 != null)
                                        {
                                            blockedReason = Localization.TranslateFormat("Unlocked with boss camp level {0}", (int)boss2.Level);
                                        }
                                        break;
                                }
                                bLockIconVisible = true;
                                bButtonVisible = false;
                                bTimeVisible = false;
                                bResourceVisible = false;
                                bPortraitEnabled = false;
                                bBackgroundEnabled = false;
                                break;
                            default:
                                // Unhandled statuses show the enum name itself as the reason text.
                                blockedReason = unitLevelUpStatus.ToString();
                                break;
                        }
                    }

                    // Only enabled buttons count toward the tab badges. Blocked cards and cards
                    // short of progress resource are excluded.
                    if (bButtonEnabled)
                    {
                        if (kvp.Key.UpgradeType == EUpgradeType.UnitLevel)
                        {
                            iArmyAvailableUpgradeCount++;
                        }
                        else if (kvp.Key.UpgradeType == EUpgradeType.TacticalWeapon)
                        {
                            iTWAvailableUpgradeCount++;
                        }
                    }

                    // Written for every card on each refresh, including an empty string when
                    // nothing blocks it, so stale reasons are overwritten.
                    m_LookupBlockedReason[kvp.Key.RawId] = blockedReason;


                    // update unit card with current informations
                    UnitCardEntry card = kvp.Value;

                    // button enabled/disabled
                    card.SetButtonEnabled(bButtonEnabled, _factory);
                    card.SetLockIconVisible(bLockIconVisible, _factory);
                    card.SetButtonVisible(bButtonVisible, _factory);
                    card.SetTimeVisible(bTimeVisible, _factory);
                    card.SetPortraitEnabled(bPortraitEnabled, _factory);
                    card.SetBackgroundEnabled(bBackgroundEnabled, _factory);
                    card.SetBuffIconVisible(bUnitIsCurrentlyBuffed, _factory);
                    card.SetCompleteTickVisible(bSelectedTickVisible, _factory);
                    card.SetUnitDescriptionVisible(bUnitDescriptionVisible, _factory);
                    card.SetInfoButtonEnabled(bInfoButtonVisible, _factory);
                    card.SetResourceVisible(bResourceVisible, _factory);
                    // The progression label is shown only when its cost is above zero; the grind
                    // label is always set while resources are visible.
                    if (bResourceVisible)
                    {
                        if (progressCost != null && progressCost.Amount > 0)
                        {
                            card.SetProgressionResourceVisible(true, _factory);
                            NUIHelper.SetResourceLabelState(_factory, String.Format("{0}.{1}", card.NodeFullPath, "IconLabelResourceProgression"), progressCost, false);
                        }
                        else
                        {
                            card.SetProgressionResourceVisible(false, _factory);
                        }
                        NUIHelper.SetResourceLabelState(_factory, String.Format("{0}.{1}", card.NodeFullPath, "IconLabelResourceGrinding"), grindCost, false);
                    }

                    // The bar uses the remaining time against the full duration of the next level,
                    // together with the premium price of the remaining time.
                    card.SetProgressBarVisible(bProgressBarVisible, _factory);
                    if (bProgressBarVisible)
                    {
                        card.SetProgressBarValues(remainingTime, researchDuration, secondsAsDiamonds, _factory);
                    }

                    card.SetBottomDescriptionVisible(bBottomDescriptionVisible, _factory);
                    if (bBottomDescriptionVisible)
                    {
                        card.SetBottomDescriptionText(blockedReason, _factory);
                    }

                    card.SetGreenDescriptionVisible(bGreenDescriptionVisible, _factory);
                    if (bGreenDescriptionVisible)
                    {
                        card.SetGreenDescriptionText(blockedReason, _factory);
                    }
                }
            });
            
            // update tab research counts
            if (m_TabBar != null)
            {
                // The card under research kept an enabled button above and was counted. This
                // subtracts it from its own tab. For example, three enabled unit cards, one of
                // them in progress, give an Army badge of 2. A count of 0 or less clears the
                // label.
                if (currentResearchId.HasValue)
                {
                    switch (currentResearchId.Value.UpgradeType)
                    {
                        case EUpgradeType.UnitLevel:
                            iArmyAvailableUpgradeCount--;
                            break;
                        case EUpgradeType.TacticalWeapon:
                            iTWAvailableUpgradeCount--;
                            break;
                    }
                }

                // The lookup checks for null so that a tab bar without one of the buttons is
                // skipped.
                TabButton ArmyTabButton = m_TabBar.GetButtonById((int)EResearchTabType.Army);
                if (ArmyTabButton != null)
                {
                    ArmyTabButton.SetNewItemCountLabel(iArmyAvailableUpgradeCount > 0 ? iArmyAvailableUpgradeCount.ToString() : "");
                }
                TabButton TacticalWeaponsTabButton = m_TabBar.GetButtonById((int)EResearchTabType.TacticalWeapons);
                if (TacticalWeaponsTabButton != null)
                {
                    TacticalWeaponsTabButton.SetNewItemCountLabel(iTWAvailableUpgradeCount > 0 ? iTWAvailableUpgradeCount.ToString() : "");
                }
            }
        }

        /// <summary>
        /// Finds the clicked card from the button tag, whose form is "&lt;EUnitCardType
        /// name&gt;:&lt;id&gt;". For example, a "Unit:5" tag parses to EUnitCardType.Unit and
        /// selects the UnitLevel entry with MDBId 5. An empty tag, a tag without exactly one colon,
        /// or a non-numeric id gives null. Enum.Parse throws on an unknown type name, and First
        /// throws when no entry matches.
        /// </summary>
        private UnitCardEntry GetUnitCardEntry(EventProperties _eventProperties)
        {
            // Retrieve the unit card entry from card that was clicked
            ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

            UnitCardEntry entry = null;

            if (!String.IsNullOrEmpty(eventData.Tag))
            {
                // Exactly two parts are required; any other count leaves the entry null.
                string[] arrStrings = eventData.Tag.Split(':');
                if (arrStrings.Length == 2)
                {
                    int iMDId;
                    if (Int32.TryParse(arrStrings[1], out iMDId))
                    {
                        // The type part maps to the dictionary's upgrade type: Unit to UnitLevel
                        // and TacticalWeapon to TacticalWeapon.
                        UnitCardEntry.EUnitCardType eType = (UnitCardEntry.EUnitCardType)Enum.Parse(typeof(UnitCardEntry.EUnitCardType), arrStrings[0]);
                        switch (eType)
                        {
                            case UnitCardEntry.EUnitCardType.Unit:
                                entry = m_LookupUnitCards.First(q => q.Key.UpgradeType == EUpgradeType.UnitLevel && q.Key.MDBId == iMDId).Value;
                                break;
                            case UnitCardEntry.EUnitCardType.TacticalWeapon:
                                entry = m_LookupUnitCards.First(q => q.Key.UpgradeType == EUpgradeType.TacticalWeapon && q.Key.MDBId == iMDId).Value;
                                break;
                        }
                    }
                }
            }

            return entry;
        }

        /// <summary>
        /// Back behaves like the close buttons.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }
        #endregion

        #region EVENT HANDLERS
        /// <summary>
        /// The tab bar gets the first chance at each click; if it handles the click, card and close
        /// handling are skipped.
        /// </summary>
        private void OnControlClicked(EventProperties _eventProperties)
        {
            bool eventHandled = false;
            if (m_TabBar != null)
            {
                eventHandled = m_TabBar.OnParentWindowControlClicked(_eventProperties);
            }

            if (eventHandled)
            {
                return;
            }

            // Source names identify the clicked control. Info opens the upgrade info window, and
            // the card click closes the window and reports the chosen upgrade.
            switch (_eventProperties.SourceName)
            {
                case "btnCloseShop":
                case "btnAreaCloseShop":
                {
                    Close();
                    break;
                }
                case "btnInfo":
                {
                    UnitCardEntry card = GetUnitCardEntry(_eventProperties);
                    if (card != null)
                    {
                        EUpgradeType upgradeType = card.CardType == UnitCardEntry.EUnitCardType.Unit ? EUpgradeType.UnitLevel : EUpgradeType.TacticalWeapon;
                        UI.OpenUnitInformation(upgradeType, card.MDId, UnitInformationWindow.EInformationType.UpgradeInfo);
                    }
                    break;
                }
                case "btnUnitItemCard":
                {
                    // The window closes before the callback runs, so the callback acts on an
                    // already closed window. The card lookup still works because Close leaves
                    // m_LookupUnitCards unchanged.
                    Close();

                    UnitCardEntry card = GetUnitCardEntry(_eventProperties);
                    if (card != null)
                    {
                        EUpgradeType upgradeType = card.CardType == UnitCardEntry.EUnitCardType.Unit ? EUpgradeType.UnitLevel : EUpgradeType.TacticalWeapon;
                        LevelUpgradeId id = new LevelUpgradeId(upgradeType, card.MDId);
                        // The id is rebuilt from the card's own type and id. A click that does not
                        // resolve to a card closes the window without calling the callback.
                        m_Callback(true, id);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Clicks on disabled controls explain why they are disabled. A disabled info button gives
        /// a fixed not-unlocked message; any other control shows the card's last stored blocked
        /// reason, if it is not empty.
        /// </summary>
        private void OnControlDisabledClicked(EventProperties _eventProperties)
        {
            UnitCardEntry card = GetUnitCardEntry(_eventProperties);
            if (card != null)
            {
                // This check runs only after the card lookup succeeds, so a disabled info click
                // without a resolvable tag shows nothing.
                if (_eventProperties.SourceName == "btnInfo")
                {
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
                    return;
                }

                // The key is found by comparing card references; each card object is stored under
                // exactly one key.
                LevelUpgradeId id = m_LookupUnitCards.First(q => q.Value == card).Key;

                string blockedReason = null;
                m_LookupBlockedReason.TryGetValue(id.RawId, out blockedReason);
                if (!String.IsNullOrEmpty(blockedReason))
                {
                    Application.Instance.MainUI.ShowFadingErrorText(blockedReason, "CodeRed");
                }
            }
        }

        /// <summary>
        /// Guide effects are cleared on every tab switch, and the content switch index is set to
        /// the tab id, which is how list 0 or list 1 becomes visible.
        /// </summary>
        private void OnActiveTabChanged(int _iTabId)
        {
            HideGuideEffectOnTab(EResearchTabType.Army);
            HideGuideEffectOnTab(EResearchTabType.TacticalWeapons);

            // update switch to currently selected tab
            NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
            {
                SwitchProxy switchProxy = _factory.Create<SwitchProxy>(String.Concat(Name, "@swtShopContent"));
                switchProxy.CurrentIndex = _iTabId;
            });

            // notify achievement system about changed tab
            AchievementController.Instance.UpdateCurrentAchievement();
        }

        /// <summary>
        /// Only levels and research times are refreshed here; the tick-driven dynamic refresh
        /// covers the rest.
        /// </summary>
        private void OnPlayerChanged(ChangeReason reason)
        {
            UpdateLevelSpecificTabContent();
        }

        /// <summary>
        /// The buff lists are updated first, so the immediate refresh already shows the new buff
        /// icons.
        /// </summary>
        private void OnStoryEventChanged()
        {
            m_aCurrentlyBuffedUnits = Application.Instance.StoryEventManager.CurrentlyBuffedUnits;
            m_aCurrentlyBuffedTacticalWeapons = Application.Instance.StoryEventManager.CurrentlyBuffedTacticalWeapons;

            UpdateDynamicTabContent();
        }
        #endregion

        #region TAB BAR
        /// <summary>
        /// Index 1 shows the tab bar and index 0 hides it.
        /// </summary>
        private void SetTabBarVisible(bool _bVisible)
        {
            NuiManager.Instance.SendUpdate((ProxyFactory factory) =>
            {
                SwitchProxy swtTabBar = factory.Create<SwitchProxy>(String.Format("{0}.swtTabBar@", Name));
                swtTabBar.CurrentIndex = _bVisible ? 1 : 0;
            });
        }
        #endregion

        #region CARD EFFECTS
        /// <summary>
        /// Schedules one cascading card effect per card of the visible list. Each card starts 0.15
        /// seconds after the previous one, so four cards start at t, t+0.15, t+0.30 and t+0.45,
        /// with t the scene timer time. Earlier effects are cleared first so two cascades do not
        /// overlap.
        /// </summary>
        protected virtual void PlayCardsCascadingEffect()
        {
            float fStartTime = UI.View.Scene.Timer.Time;
            ClearCascadingEffect();
            float fDelay = 0.15f;

            switch (m_eResearchType)
            {
                case ELevelUpResearchType.Offense:
                    switch ((EResearchTabType)m_TabBar.ActiveTabId)
                    {
                        case EResearchTabType.Army:
                            // Only the cards of the active tab's type are animated, in the
                            // dictionary's enumeration order.
                            foreach (var kvp in m_LookupUnitCards.Where(q => q.Key.UpgradeType == EUpgradeType.UnitLevel))
                            {
                                AddCascadingEffect(fStartTime, kvp.Value.NodeFullPath);
                                fStartTime += fDelay;
                            }
                            break;
                        case EResearchTabType.TacticalWeapons:
                            foreach (var kvp in m_LookupUnitCards.Where(q => q.Key.UpgradeType == EUpgradeType.TacticalWeapon))
                            {
                                AddCascadingEffect(fStartTime, kvp.Value.NodeFullPath);
                                fStartTime += fDelay;
                            }
                            break;
                    }
                    break;
                case ELevelUpResearchType.Defense:
                    foreach (var kvp in m_LookupUnitCards.Where(q => q.Key.UpgradeType == EUpgradeType.UnitLevel))
                    {
                        AddCascadingEffect(fStartTime, kvp.Value.NodeFullPath);
                        fStartTime += fDelay;
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same card selection as the cascade: the active tab's type for offense and unit
        /// cards for defense.
        /// </summary>
        protected virtual void HideShopItemCards()
        {
            switch (m_eResearchType)
            {
                case ELevelUpResearchType.Offense:
                    switch ((EResearchTabType)m_TabBar.ActiveTabId)
                    {
                        case EResearchTabType.Army:
                            foreach (var kvp in m_LookupUnitCards.Where(q => q.Key.UpgradeType == EUpgradeType.UnitLevel))
                            {
                                PlayShopItemCardHide(kvp.Value.NodeFullPath);
                            }
                            break;
                        case EResearchTabType.TacticalWeapons:
                            foreach (var kvp in m_LookupUnitCards.Where(q => q.Key.UpgradeType == EUpgradeType.TacticalWeapon))
                            {
                                PlayShopItemCardHide(kvp.Value.NodeFullPath);
                            }
                            break;
                    }
                    break;
                case ELevelUpResearchType.Defense:
                    foreach (var kvp in m_LookupUnitCards.Where(q => q.Key.UpgradeType == EUpgradeType.UnitLevel))
                    {
                        PlayShopItemCardHide(kvp.Value.NodeFullPath);
                    }
                    break;
            }
        }
        #endregion

        #region ACHIEVEMENT
        /// <summary>
        /// Tells the achievement system which research view is open. Offense maps the active tab to
        /// the Army or tactical weapon view, and defense always reports DefenseResearch. For
        /// offense without a tab bar, or with another tab id, UIWindow keeps its default value.
        /// </summary>
        MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
        {
            MDGuidedAchievementStepConditionUIWindowOpen returnValue = new MDGuidedAchievementStepConditionUIWindowOpen();
            switch (m_eResearchType)
            {
                case ELevelUpResearchType.Offense:
                    // Because the answer depends on the active tab, OnActiveTabChanged asks the
                    // controller to re-evaluate after each switch.
                    if (m_TabBar != null && m_TabBar.ActiveTabId == (int)EResearchTabType.Army)
                    {
                        returnValue.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.OffenseResearchArmy;
                    }
                    else if (m_TabBar != null && m_TabBar.ActiveTabId == (int)EResearchTabType.TacticalWeapons)
                    {
                        returnValue.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.OffenseResearchTW;
                    }
                    break;
                case ELevelUpResearchType.Defense:
                    returnValue.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.DefenseResearch;
                    break;
            }
            return returnValue;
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
