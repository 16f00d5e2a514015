/*
 * Debug panel that lets the own player send cheat commands and inspect client state, organised
 * into tabs of which one, m_CurrentTab, is shown at a time. Open registers the click, text, choice
 * and visible-items handlers and subscribes to the own player's change event, and Close removes
 * both. While the panel is open, every player change and every tab switch refills the current tab
 * through UpdateTab, and OnUIUpdateTick refreshes the Events and Info tabs on each UI tick. Clicks
 * pass through OnButtonClicked, which handles the shared close, tab and choice buttons itself and
 * hands the rest to a per-tab handler. The resource handler turns button names and paths into
 * amounts and builds text commands for SendCheatCommand. When Version.UseOldVersion is set,
 * several entry points hand over to their old variants instead.
 */
#pragma warning disable 162, 429

using GameStaticData;
using Frontend.Data;
using Frontend.Data.Story;
using Frontend.DataExtensions;
using Frontend.View;
using Frontend.View.Base;
using Frontend.View.Base.VisEntities;
using Frontend.View.Camera;
using Frontend.View.Combat;
using Magma.NUI.Proxy;
using Magma.NUI.Events;
using SyraLin.Input;
using SyraLin.Math;
using SyraLin.UI;
using SyraLin.Util;
using SimulationShared;
using System;
using System.Collections.Generic;
using System.Linq;
using NuiManager = Magma.NUI.NuiManager;

namespace Frontend.UI.Windows
{
    public partial class CheatWindow : Window<MainUI>
    {
        /// <summary>
        /// Shared numeric argument for the building level, tech power and upgrade level commands,
        /// and the level for a specific upgrade; the resource handler formats it into the command
        /// text as it stands.
        /// </summary>
        private int m_CheatParameter = 0;
        /// <summary>
        /// Level sent with the Nuke super weapon grant; it starts at 0.
        /// </summary>
        private int m_SuperWeaponLevel = 0;
        /// <summary>
        /// Tab that is currently shown. SwitchToTab compares against it to skip switching to the
        /// same tab, so it must match the visible group from the first open, which is why it starts
        /// on Events.
        /// </summary>
        private ETab m_CurrentTab = ETab.Events;

        // Scene Data
        protected Vector3 m_DebugFogColor;
        protected Vector2 m_DebugFogParameterMin;
        protected Vector2 m_DebugFogParameterMax;
        protected Vector3 m_DebugAmbientLightColor;
        protected Vector3 m_DebugDiffuseLightColor;
        protected Vector3 m_DebugDiffuseLightDirection;
        protected float m_DebugTextureRepeat;
        protected float m_DebugShadowOpacity;
        protected Vector2 m_DebugCloudParameter;
        protected Vector3 m_DebugLightScale;

        // Camera
        protected Vector2 m_DebugCameraPitch;
        /// <summary>
        /// X holds the camera's minimum height and Y its maximum, both divided by the camera's
        /// ScaleFactor; refreshed whenever the Camera tab is updated.
        /// </summary>
        private Vector2 m_DebugCameraHeight;
        private EulerRotation m_DebugCameraAngle;

        // Misc
        protected string m_sSelectedLevel = "0";
        /// <summary>
        /// Server delay typed into the panel, kept as entered.
        /// </summary>
        private uint m_ServerDelay = 0;

        // Progress
        protected string m_sSelectedAmount = Constants.TextInvalidValue;
        /// <summary>
        /// The -1 defaults mark the Progress selections as not yet chosen.
        /// </summary>
        protected int m_iSelectedStoryID = -1;
        protected int m_iSelectedStoryDelay = -1;
        protected int m_iSelectedStoryDuration = -1;
        protected int m_iSelectedReadResetId = -1;
        protected int m_iSelectedConquerFortRange = -1;
        protected int m_iSelectedConquerFortMinutesOffset = 0;
        protected float m_fSelectedTimeJumpHours = 0.0f;

        // Server Check
        protected string m_sReportDump = string.Empty;

        /// <summary>
        /// Point scale factor of the UI manager, read again each time the Misc tab is refreshed.
        /// </summary>
        private float m_fScalePointFactor = 1.0f;
        /// <summary>
        /// Upgrade type picked from the choice list; while it is None, the Upgrade and Set Specific
        /// Upgrade Level buttons do nothing.
        /// </summary>
        private GameStaticData.EUpgradeType m_eSelectedUpgradeType = GameStaticData.EUpgradeType.None;
        /// <summary>
        /// Upgrade picked from the choice list. The specific upgrade command is only sent when this
        /// is above 0, so the -1 default blocks it until an upgrade is chosen.
        /// </summary>
        private int m_iSelectedUpgrade = -1;
        private EAchievement m_eSelectedAchievement = EAchievement.None;
        private int m_iSelectedPOIId = -1;
        private List<string> m_CheatButtons = new List<string>();
        private int m_iItemPreviewId = -1;
        private int m_iSpawnPlayersArg1 = 1;
        private int m_iSpawnPlayersArg2 = 1;
        /// <summary>
        /// Starts from the static boss loot contingent, cast to int.
        /// </summary>
        private int m_iLootContingent = (int)MDStaticData.BossLootContingent;

        /// <summary>
        /// Camera move settings: a source and target position, then the move durations with their
        /// ease-in and ease-out parts.
        /// </summary>
        private SyraLin.Math.Vector3 m_CameraMovePositionSource;
        private SyraLin.Math.Vector3 m_CameraMovePositionTarget;

        private float m_CameraMoveDuration;
        private float m_CameraMoveDurationEaseIn;
        private float m_CameraMoveDurationEaseOut;

        /// <summary>
        /// Copied from the camera's FreeMode each time the Camera tab is refreshed.
        /// </summary>
        private bool m_CameraMoveFreeMode;

        private float m_CameraZoomDuration;
        private float m_CameraZoomFactorSource;
        private float m_CameraZoomFactorTarget;

        private float m_CameraPauseDuration;

        /// <summary>
        /// Queue of entries that each pair a string with six untyped values.
        /// </summary>
        private List<Tuple<string, object, object, object, object, object, object>> m_MovieCameraQueue = new List<Tuple<string, object, object, object, object, object, object>>();

        /// <summary>
        /// Both flags are cleared on every open by OpenAndListen.
        /// </summary>
        private bool m_bCheatBossCamp = false;
        private bool m_bCheatItemCamp = false;

        /// <summary>
        /// Toggled by the Resource Building Value button and passed to BaseAddBuildingResource as
        /// the text "True" or "False" produced by bool.ToString.
        /// </summary>
        private bool m_bAddResourceToOverflow;


        /// <summary>
        /// Loads the panel layout on the top-most layer; the path must match the template
        /// registered in PreloadElements.
        /// </summary>
        public CheatWindow(MainUI _mainUI)
            : base(_mainUI, "GUI/CheatWindow.raw.nui", EWindowLayer.TopMost, "")
        {
        }

        /// <summary>
        /// Registers the same layout file that the constructor opens, so both strings have to
        /// change together.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/CheatWindow.raw.nui", false);
        }


        /// <summary>
        /// Entry point for showing the panel. The current layout sets the skin switch before
        /// opening, and fills the building resource UI after the handlers are in place.
        /// </summary>
        public void Open()
        {
            // The old layout uses its own open path.
            if (Version.UseOldVersion)
            {
                Open_old();
                return;
            }

            // Init only sets the skin switch; it must run before OpenAndListen so that the switch
            // is already right when the window first shows.
            Init();
            OpenAndListen();

            UpdateBuildingResourceUI();
        }

        /// <summary>
        /// Shared open sequence for both layouts: fill the current tab, show the window, attach
        /// listeners, then fill the progress, item and boss buttons and clear the camp flags.
        /// </summary>
        private void OpenAndListen()
        {
            UpdateTab();
            Open(false);

            // Removing the handler before adding it keeps a single subscription when the panel is
            // opened more than once without a Close in between.
            DataManager.OwnPlayer.OnChange -= OnPlayerChange;
            DataManager.OwnPlayer.OnChange += OnPlayerChange;

            // Handlers are stored by event type, so a repeated open replaces them rather than
            // adding a second copy.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.TextChanged] = OnTextClicked;
            EventHandlers[EventType.ChoiceChanged] = OnChoiceChanged;
            EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;

            UpdatePlayerProgressButtons();
            UpdatePlayerItemButtons();
            UpdateBossButtons();

            // Each open starts with both camp cheats off, whatever was chosen during the previous
            // session.
            m_bCheatBossCamp = false;
            m_bCheatItemCamp = false;
        }

        /// <summary>
        /// The old layout has no skin switch. It reads the scene values first, then fills the
        /// current tab; the handlers are the same, and each one hands over to its old variant.
        /// </summary>
        private void Open_old()
        {
            UpdateDebugValues();
            OpenAndListen();
        }


        /// <summary>
        /// Closes the window first, then clears all four event handlers and drops the player change
        /// subscription.
        /// </summary>
        public void Close(bool _bDeferred)
        {
            base.Close(_bDeferred);

            EventHandlers[EventType.ControlClicked] = null;
            EventHandlers[EventType.TextChanged] = null;
            EventHandlers[EventType.ChoiceChanged] = null;
            EventHandlers[EventType.VisibleItemsChanged] = null;

            // The own player may already be gone when the panel closes, hence the check before
            // unsubscribing.
            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChange;
            }
        }


        /// <summary>
        /// Per-tick refresh of the live parts of the panel; it returns at once while the panel is
        /// closed, and tabs without a case here only change through UpdateTab.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            if (!IsOpen)
            {
                return;
            }

            switch (m_CurrentTab)
            {
                case ETab.Events:
                    { 
                        StoryManager storyEventManager = Application.Instance.StoryEventManager;

                        // Times below are differences between an item's server step and this
                        // current step; for example an EndStep of 1200 at step 1000 gives 200.
                        long currentStep = DataManager.GetCurrentServerStep();

                        string eventHeadline = "<none>";
                        string newsClipHeadline = "<none>";

                        long startIn = 0;
                        long endIn = 0;

                        string nextStoryEventHeadline = "<none>";
                        long nextEventIn = 0;

                        // Each of the three story items is checked separately, so any of them can
                        // be absent without affecting the others.
                        if (storyEventManager.ActiveStoryEvent != null)
                        {
                            eventHeadline = storyEventManager.ActiveStoryEvent.LocalizedEventHeadline;
                            endIn = storyEventManager.ActiveStoryEvent.EndStep - currentStep;
                        }

                        if (storyEventManager.NextNewsClip != null)
                        {
                            newsClipHeadline = storyEventManager.NextNewsClip.LocalizedHeadline;
                            startIn = storyEventManager.NextNewsClip.StartStep - currentStep;
                        }

                        if (storyEventManager.NextStoryEvent != null)
                        {
                            nextStoryEventHeadline = storyEventManager.NextStoryEvent.LocalizedEventHeadline;
                            nextEventIn = storyEventManager.NextStoryEvent.StartStep - currentStep;
                        }

                        // Single line of text naming the active event, the next news clip and the
                        // next event, with the step differences computed above.
                        string txt = string.Format(" Current Event: \"{0}\", next Clip \"{1}\" in {2} seconds, ends in {3} seconds [br] Next Event: \"{4}\" in {5} seconds",
                                                   eventHeadline, newsClipHeadline, startIn, endIn, nextStoryEventHeadline, nextEventIn);

                        NuiManager.Instance.SendUpdate(_factory =>
                        {                           
                        });
                    }
                    break;

                case ETab.Info:
                    {
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            // Labels are refreshed every tick from live values: the connection
                            // quality here, then the managed heap size from
                            // GC.GetTotalMemory(false), which does not force a collection, then
                            // the socket state.
                            _factory.Create<LabelProxy>(Name + ".lblLatency@").Text = "" + DataManager.GetConnectionQuality();
                            _factory.Create<LabelProxy>(Name + ".lblLastError@").Text = "" + System.GC.GetTotalMemory(false);
                            _factory.Create<LabelProxy>(Name + ".lblStatus@").Text = DataManager.SocketState;

                            // Shows the player's name, whether the starter pack was bought, and
                            // whether the shop offer is available; it reads OwnPlayer without a
                            // null check.
                            _factory.Create<LabelProxy>(Name + ".lblPlayerStarterPack@").Text = string.Format("Player [c=CodeGreen]{0}[/c] has bought starter pack: [c=CodeGreen]{1}[/c][br]Shop Starter Pack Offer Available: [c=CodeGreen]{2}[/c].", DataManager.OwnPlayer.Name, DataManager.OwnPlayer.HasStarterPackBought ? "yes" : "no", Application.Instance.ClientPremiumCurrencyShop.IsStarterPackOfferAvailable());
                        });
                    }
                    break;

                case ETab.Camera:
                    {
                    }
                    break;
            }
        }


        /// <summary>
        /// Any change to the own player refills whichever tab is shown.
        /// </summary>
        private void OnPlayerChange(SyraLin.Network.ChangeReason _reason)
        {
            UpdateTab();
        }

        #region Helper

        /// <summary>
        /// Sets the skin switch to index 0 when the selected skin matches the one for the player's
        /// faction and to 1 otherwise.
        /// </summary>
        private void Init()
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                // Vegas is the fallback: Hunters map to Junkers, Enclave to Enclave, and any other
                // faction is logged and keeps Vegas.
                EUiSkinType skinType = EUiSkinType.Vegas;
                switch (UserStandingDataManager.FactionType)
                {
                    case FactionType.Hunters:
                        skinType = EUiSkinType.Junkers;
                        break;

                    case FactionType.Enclave:
                        skinType = EUiSkinType.Enclave;
                        break;
                    default:
                        LogManager.LogFormat("WindowCheats.Init Player factionType {0}  equals none", UserStandingDataManager.FactionType);
                        break;
                }

                _factory.Create<SwitchProxy>(Name + ".switcheUISkins@").CurrentIndex = Application.Instance.MainUI.SelectedSkin == skinType ? 0 : 1;
            });
        }


        /// <summary>
        /// Takes the tab's name without the "btn" prefix, for example "TabMisc", shows its group,
        /// disables its button and refills it; in the old layout OnTabClicked handles the name
        /// instead.
        /// </summary>
        private void SwitchToTab(string _tabName)
        {
            if (Version.UseOldVersion)
            {
                OnTabClicked(_tabName);
                return;
            }

            // Names not listed here leave eTab null, and the method then returns without any
            // change.
            ETab? eTab = null;
            switch (_tabName)
            {
                case "TabResources":
                    eTab = CheatWindow.ETab.Resources;
                    break;
                case "TabSceneData":
                    eTab = CheatWindow.ETab.SceneData;
                    break;
                case "TabMisc":
                    eTab = CheatWindow.ETab.Misc;
                    break;
                case "TabProgress":
                    eTab = CheatWindow.ETab.Progress;
                    break;
                case "TabInfo":
                    eTab = CheatWindow.ETab.Info;
                    break;
                case "TabCamera":
                    eTab = CheatWindow.ETab.Camera;
                    break;
                case "TabEvents":
                    eTab = CheatWindow.ETab.Events;
                    break;
                case "TabMovie":
                    eTab = CheatWindow.ETab.Movie;
                    break;
                case "TabFlags":
                    eTab = CheatWindow.ETab.Flags;
                    break;
            }

            // Returns for an unknown name and also when the tab is already open, so clicking the
            // open tab does not refill it.
            if (!(eTab.HasValue && m_CurrentTab != eTab.Value))
            {
                return;
            }

            m_CurrentTab = eTab.Value;


            NuiManager.Instance.SendUpdate(_factory =>
            {
                _factory.Create<GroupProxy>(Name + ".grpTabEvents@isVisible").Value = m_CurrentTab == ETab.Events;
                _factory.Create<GroupProxy>(Name + ".grpTabCamera@isVisible").Value = m_CurrentTab == ETab.Camera;
                _factory.Create<GroupProxy>(Name + ".grpTabResources@isVisible").Value = m_CurrentTab == ETab.Resources;
                _factory.Create<GroupProxy>(Name + ".grpTabSceneData@isVisible").Value = m_CurrentTab == ETab.SceneData;
                _factory.Create<GroupProxy>(Name + ".grpTabMisc@isVisible").Value = m_CurrentTab == ETab.Misc;
                _factory.Create<GroupProxy>(Name + ".grpTabProgress@isVisible").Value = m_CurrentTab == ETab.Progress;
                _factory.Create<GroupProxy>(Name + ".grpTabInfo@isVisible").Value = m_CurrentTab == ETab.Info;
                _factory.Create<GroupProxy>(Name + ".grpTabMovie@isVisible").Value = m_CurrentTab == ETab.Movie;
                _factory.Create<GroupProxy>(Name + ".grpTabFlags@isVisible").Value = m_CurrentTab == ETab.Flags;
                // The content switch shows the group named "grpTab" + the ETab member name.
                _factory.Create<SwitchProxy>(Name + ".grpContent.swtTabContent@").SetCurrentIndexByChildName("grpTab" + m_CurrentTab);

                // The button key is built from the enum name, so each button must be named
                // "btnTab" + the ETab member name. The open tab's button is disabled.
                foreach (ETab tab in Enum.GetValues(typeof(ETab)))
                {
                    _factory.Create<ButtonProxy>(Name + "@btnTab" + tab).Enabled = tab != m_CurrentTab;
                }
            });

            // Refill happens after the visibility update is queued, so the tab's values go out
            // with the newly shown group.
            UpdateTab();
        }


        /// <summary>
        /// Fills the current tab's controls from live data. It is called on open, on every
        /// own-player change and after a tab switch; tabs without a case are left as they are.
        /// </summary>
        private void UpdateTab()
        {
            switch (m_CurrentTab)
            {
                case ETab.SceneData:
                    SetData();
                    break;

                case ETab.Camera:
                    {
                        VisCamera visCamera = null;
                        // Views other than Base, Region and Combat leave visCamera null, so the
                        // camera fields keep their previous values.
                        switch (Application.Instance.CurrentViewType)
                        {
                            case EViewType.Base:
                                visCamera = Application.Instance.BaseView.Camera;
                                break;
                            case EViewType.Region:
                                visCamera = Application.Instance.RegionView.Camera;
                                break;
                            case EViewType.Combat:
                                visCamera = Application.Instance.CombatView.Camera;
                                break;
                        }

                        float zoomFactor = 0;

                        if (visCamera != null)
                        {
                            // The camera stores pitch limits in radians; they are kept here in
                            // degrees, min in X and max in Y.
                            m_DebugCameraPitch = new Vector2(MathTools.RadiansToDegrees(visCamera.PitchMin),
                                                             MathTools.RadiansToDegrees(visCamera.PitchMax));

                            // Dividing by ScaleFactor gives unscaled heights; a HeightMin of 50
                            // with a ScaleFactor of 2 is stored as 25.
                            m_DebugCameraHeight = new Vector2(visCamera.HeightMin / visCamera.ScaleFactor, visCamera.HeightMax / visCamera.ScaleFactor);

                            m_CameraMoveFreeMode = visCamera.FreeMode;

                            m_DebugCameraAngle = EulerRotation.FromMatrix(visCamera.RotationMatrix);

                            zoomFactor = visCamera.ZoomFactor;
                        }

                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                        });
                    }
                    break;
                case ETab.Misc:
                    {
                        // Reads OwnPlayer and its cheat flags without a null check.
                        GameState.IPlayer playerSelf = DataManager.OwnPlayer;

                        ECheatFlag playerCheatFlags = (ECheatFlag)playerSelf.CheatFlags;

                        m_fScalePointFactor = NuiManager.Instance.PointScaleFactor;

                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                        });
                    }
                    break;
                case ETab.Progress:
                    {
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            // In the old layout only the old proxies are filled; the return leaves
                            // this update lambda alone, so the three button updates below still
                            // run.
                            if (Version.UseOldVersion)
                            {
                                UpdatePlayerProgressProxies(_factory);
                                return;
                            }

                            {
                                TextBoxProxy textBox = _factory.Create<TextBoxProxy>(Name + ".txtNPCType@");
                                textBox.Text = m_sSelectedLevel;
                                textBox = _factory.Create<TextBoxProxy>(Name + ".txtConquerFortRange@");
                                textBox.Text = m_iSelectedConquerFortRange.ToString();
                                textBox = _factory.Create<TextBoxProxy>(Name + ".txtConquerFortTimeOffset@");
                                textBox.Text = m_iSelectedConquerFortMinutesOffset.ToString();
                                textBox = _factory.Create<TextBoxProxy>(Name + ".txtTimeJumpHours@");
                                textBox.Text = m_fSelectedTimeJumpHours.ToString();
                                textBox = _factory.Create<TextBoxProxy>(Name + ".txtItemAmount@");
                                textBox.Text = m_sSelectedAmount;
                            }
                        });

                        // Button lists are rebuilt after the text boxes are queued, for both
                        // layouts.
                        UpdatePlayerProgressButtons();
                        UpdatePlayerItemButtons();
                        UpdateBossButtons();
                    }
                    break;

                case ETab.Flags:
                    {
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            // Each cheat's switch is found by the enum member's name inside
                            // lstCheatFlags; index 0 means enabled and 1 disabled.
                            foreach (ECheat flag in Enum.GetValues(typeof(ECheat)))
                            {
                                SwitchProxy swtFlag = _factory.Create<SwitchProxy>(Name + ".grpTabFlags.lstCheatFlags." + flag + "@swtStates");
                                swtFlag.CurrentIndex = Application.Instance.CheatIsEnabled(flag) ? 0 : 1;
                            }
                        });
                    }
                    break;

                // Shows the build number and refreshes the item preview; the live labels of this
                // tab are kept current by OnUIUpdateTick.
                case ETab.Info:
                    {
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            _factory.Create<LabelProxy>(Name + "@lblVersion").Text = string.Format("Version: #{0}", Frontend.Version.Build);
                        });

                        UpdateItemPreview();
                    }
                    break;
            }
        }


        /// <summary>
        /// Order matters: the close button, any name starting with "btnTab", the choice close
        /// button and choice list entries are checked before the click is handed to the current
        /// tab's handler.
        /// </summary>
        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnClose")
            {
                Close(false);
            }
            else if (_eventProperties.SourceName.StartsWith("btnTab"))
            {
                // Substring(3) drops "btn", so "btnTabMisc" becomes "TabMisc", the form
                // SwitchToTab expects.
                SwitchToTab(_eventProperties.SourceName.Substring(3));
            }
            else if (_eventProperties.SourceName == "btnCloseChoice")
            {
                HideChoice();
            }
            else if (_eventProperties.SourcePath.Contains(".swtChoice.scrlChoice.lstChoices"))
            {
                // The choice is hidden before its tag is applied.
                HideChoice();

                // Tags take the form "kind:value"; "upgrade:12" calls SetUpgrade with "12". A tag
                // whose kind is not listed is ignored after the choice closes.
                string[] tokens = (((ButtonEventData)(_eventProperties.Data)).Tag).Split(':');
                switch (tokens[0])
                {
                    case "type":
                        SetUpgradeType(tokens[1]);
                        break;
                    case "upgrade":
                        SetUpgrade(tokens[1]);
                        break;
                    case "achievement":
                        SetAchievement(tokens[1]);
                        break;
                }
            }
            else
            {
                // Clicks reach the tab handler only when none of the shared checks matched;
                // ETab.Flags has no case here, so its clicks end in this switch.
                switch (m_CurrentTab)
                {
                    case ETab.Resources:
                        TabResourcesOnButtonClicked(_eventProperties);
                        break;
                    case ETab.SceneData:
                        TabSceneDataOnButtonClicked(_eventProperties);
                        break;
                    case ETab.Misc:
                        TabMiscOnButtonClicked(_eventProperties);
                        break;
                    case ETab.Progress:
                        TabProgressOnButtonClicked(_eventProperties);
                        break;
                    case ETab.Camera:
                        TabCameraOnButtonClicked(_eventProperties);
                        break;
                    case ETab.Events:
                        TabEventsOnButtonClicked(_eventProperties);
                        break;
                    case ETab.Movie:
                        TabMovieOnButtonClicked(_eventProperties);
                        break;
                    case ETab.Info:
                        TabInfoOnButtonClicked(_eventProperties);
                        break;
                }
            }
        }

        /// <summary>
        /// Checks fixed button names first, then any path containing ".PowerLevel", and treats
        /// everything else as a resource add or remove button; the old layout hands the whole click
        /// to OnControlClicked.
        /// </summary>
        private void TabResourcesOnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnControlClicked(_eventProperties);
                return;
            }

            // Deletion waits for the confirmation window, whose answer is passed to
            // DeleteAnonymousTokenIfConfirmed.
            if (_eventProperties.SourceName == "btnDeletePlayer")
            {
                UI.OpenMessageConfirmationWindow("Delete player?", "Are you sure you want to delete player " + DataManager.OwnPlayer.Name + "?", b => DeleteAnonymousTokenIfConfirmed(b));
            }
            else if (_eventProperties.SourceName == "btnRepairBase")
            {
                // Repair and damage send the same command for the main base with a ratio of 100 or
                // 0.
                SendCheatCommand(string.Format("Cheat SetBaseHpRatio {0} {1}", DataManager.OwnPlayer.MainBase, 100));
            }
            else if (_eventProperties.SourceName == "btnDamageBase")
            {
                SendCheatCommand(string.Format("Cheat SetBaseHpRatio {0} {1}", DataManager.OwnPlayer.MainBase, 0));
            }
            else if (_eventProperties.SourceName == "btnMakeMeRich")
            {
                // Adds or removes 99999999 of each of the first four resources, with 0 premium;
                // these two buttons send five arguments where the other AddResources commands send
                // seven.
                SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4}", 99999999, 99999999, 99999999, 99999999, 0));
            }
            else if (_eventProperties.SourceName == "btnMakeMePoor")
            {
                SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4}", -99999999, -99999999, -99999999, -99999999, 0));
            }
            else if (_eventProperties.SourceName == "btnSetBuildingLevel")
            {
                SendCheatCommand(string.Format("Cheat basesetbuildinglevel {0}", m_CheatParameter));
            }
            else if (_eventProperties.SourceName == "btnSetTechLevel")
            {
                SendCheatCommand(string.Format("Cheat settechpower {0}", m_CheatParameter));
            }
            else if (_eventProperties.SourceName == "btnSetUpgradeLevel")
            {
                SendCheatCommand(string.Format("Cheat setupgradelevel {0}", m_CheatParameter));
            }
            else if (_eventProperties.SourceName == "btnEnableAttackTriangle")
            {
                Application.Instance.CombatView.SetDisplayAttackTriangle(true);
            }
            else if (_eventProperties.SourceName == "btnDisableAttackTriangle")
            {
                Application.Instance.CombatView.SetDisplayAttackTriangle(false);
            }
            else if (_eventProperties.SourceName == "btnSupwerWeaponNuke")
            {
                SendCheatCommand(string.Format("Cheat GrantSuperWeapon Nuke {0}", m_SuperWeaponLevel));
            }
            else if (_eventProperties.SourceName == "btnUpgradeType")
            {
                ShowUpgradeTypeChoice();
            }
            else if (_eventProperties.SourceName == "btnUpgrade")
            {
                // Opening the upgrade list needs a type first, since the upgrades offered depend
                // on it.
                if (m_eSelectedUpgradeType != EUpgradeType.None)
                {
                    ShowUpgradeChoice();
                }
            }
            else if (_eventProperties.SourceName == "btnSetSpecificUpgradeLevel")
            {
                // Sends the type as its int value, the chosen upgrade and m_CheatParameter as the
                // level.
                if (m_eSelectedUpgradeType != EUpgradeType.None && m_iSelectedUpgrade > 0)
                {
                    SendCheatCommand(string.Format("Cheat setspecificupgradelevel {0} {1} {2}", (int)m_eSelectedUpgradeType, m_iSelectedUpgrade, m_CheatParameter));
                }
            }
            else if (_eventProperties.SourceName == "btnSetResourcesToStorageLimit")
            {
                // Adds just enough of each resource to reach its storage limit, with 0 premium; a
                // storage of 1000 holding 400 sends 600. An amount already above the limit gives a
                // negative value.
                GameState.IPlayer playerSelf = DataManager.OwnPlayer;

                SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4} {5} {6}",
                    playerSelf.CoolantResourceStorage - playerSelf.CoolantResourceAmount,
                    playerSelf.GrindResourceStorage - playerSelf.GrindResourceAmount,
                    playerSelf.ProgressResourceStorage - playerSelf.ProgressResourceAmount,
                    playerSelf.SpeedupResourceStorage - playerSelf.SpeedupResourceAmount,
                    0,
                    playerSelf.CommandPointResourceMaxStorage - playerSelf.CommandPointResourceAmount,
                    playerSelf.SupportPointResourceMaxStorage - playerSelf.SupportPointResourceAmount));
            }
            else if (_eventProperties.SourceName == "btnResourceBuildingValue")
            {
                // Toggles the overflow flag and redraws the building resource controls to match
                // it.
                m_bAddResourceToOverflow = !m_bAddResourceToOverflow;
                UpdateBuildingResourceUI();
            }
            else if (_eventProperties.SourcePath.Contains(".PowerLevel"))
            {
                // Power level buttons change tech power relative to its current value rather than
                // adding a resource.
                OnCheatPowerLevel(_eventProperties);
            }
            else
            {
                // Resource kind comes from the button's path, while the amount comes from its
                // name.
                bool bGrinding = _eventProperties.SourcePath.Contains("Grinding");
                bool bProgression = _eventProperties.SourcePath.Contains("Progression");
                bool bSpeedup = _eventProperties.SourcePath.Contains("Speedup");
                bool bCurrency = _eventProperties.SourcePath.Contains("Currency");
                bool bCoolant = _eventProperties.SourcePath.Contains("Coolant");
                bool bCommand = _eventProperties.SourcePath.Contains("CommandPoints");
                bool bSupport = _eventProperties.SourcePath.Contains("SupportPoints");

                // Names with neither prefix, or with a number that does not parse, leave the
                // amount at 0.
                int iAmount = 0;

                // "btnAdd" and "btnDel" are both six characters, so Substring(6) leaves the
                // number: "btnAdd500" gives 500 and "btnDel500" gives -500.
                if (_eventProperties.SourceName.StartsWith("btnAdd"))
                {
                    int resultNumber;
                    if (int.TryParse(_eventProperties.SourceName.Substring(6), out resultNumber))
                    {
                        iAmount = resultNumber;
                    }
                }
                else if (_eventProperties.SourceName.StartsWith("btnDel"))
                {
                    int resultNumber;
                    if (int.TryParse(_eventProperties.SourceName.Substring(6), out resultNumber))
                    {
                        iAmount = -resultNumber;
                    }
                }

                // Each slot is indexed by casting an EResourceType to int, one slot per value. The
                // seven AddResources arguments below pick their slots by name.
                int[] resourceValueArray = new int[(int)EResourceType.XP + 1];

                // Only the first matching kind in this order receives the amount; all other slots
                // stay 0.
                if (bCoolant)
                {
                    resourceValueArray[(int)EResourceType.Coolant] = iAmount;
                }
                else if (bGrinding)
                {
                    resourceValueArray[(int)EResourceType.GrindResource] = iAmount;
                }
                else if (bProgression)
                {
                    resourceValueArray[(int)EResourceType.ProgressResource] = iAmount;
                }
                else if (bSpeedup)
                {
                    resourceValueArray[(int)EResourceType.SpeedupResource] = iAmount;
                }
                else if (bCurrency)
                {
                    // A removal larger than the spendable premium currency is cut down to it; with
                    // 30 spendable, "btnDel100" sends -30 instead of -100.
                    if (iAmount < 0
                        && DataManager.User.Inventory.GetSpendablePremiumCurrency() < Math.Abs(iAmount))
                    {
                        iAmount = (int)DataManager.User.Inventory.GetSpendablePremiumCurrency() * -1;
                    }

                    resourceValueArray[(int)EResourceType.Premium] = iAmount;
                }
                else if (bCommand)
                {
                    resourceValueArray[(int)EResourceType.CommandPoints] = iAmount;
                }
                else if (bSupport)
                {
                    resourceValueArray[(int)EResourceType.SupportPoints] = iAmount;
                }

                // Add building specific resource
                Application app = Application.Instance;
                // With a building selected in the base view, the amount goes to that building when
                // it produces the matching resource; otherwise the player-wide command below is
                // used.
                if (app.CurrentViewType == EViewType.Base && app.BaseView.SelectedEntity != null &&
                    app.BaseView.SelectedEntity.Type == EEntityType.Building)
                {
                    VisBuilding building = app.BaseView.SelectedEntity as VisBuilding;

                    // Looks the selected entity up by id among the main base's buildings; no match
                    // means no building command.
                    GameState.IBuilding spawnerBuilding = DataManager.OwnPlayer.GetMainBase().AllBuildings
                        .FirstOrDefault(el => el.Id == building.Id);

                    long buildingId = -1;
                    string command = "";

                    if (spawnerBuilding != null)
                    {
                        GameStaticData.EResourceType resourceType = spawnerBuilding.GetResourceProductionType();

                        // Buildings that produce nothing fall through to the player-wide command.
                        if (resourceType != GameStaticData.EResourceType.None)
                        {
                            // Building command arguments are the id, then coolant, grind, progress
                            // and speedup amounts, then the overflow flag.
                            string sOverflow = m_bAddResourceToOverflow.ToString();

                            if (bGrinding && resourceType == GameStaticData.EResourceType.GrindResource)
                            {
                                buildingId = spawnerBuilding.Id;
                                command = string.Format(
                                    "Cheat BaseAddBuildingResource {0} 0 {1} 0 0 {2}",
                                    buildingId, resourceValueArray[(int)EResourceType.GrindResource],
                                    sOverflow);
                            }
                            else if (bProgression && resourceType == GameStaticData.EResourceType.ProgressResource)
                            {
                                buildingId = spawnerBuilding.Id;
                                command = string.Format(
                                    "Cheat BaseAddBuildingResource {0} 0 0 {1} 0 {2}",
                                    buildingId, resourceValueArray[(int)EResourceType.ProgressResource],
                                    sOverflow);
                            }
                            else if (bCoolant)
                            {
                                // Coolant is sent to the selected building for any producing
                                // building, without comparing its production type.
                                buildingId = spawnerBuilding.Id;
                                command = string.Format(
                                    "Cheat BaseAddBuildingResource {0} {1} 0 0 0 {2}",
                                    buildingId, resourceValueArray[(int)EResourceType.Coolant],
                                    sOverflow);
                            }
                            else if (bSpeedup && resourceType == GameStaticData.EResourceType.SpeedupResource)
                            {
                                buildingId = spawnerBuilding.Id;
                                command = string.Format(
                                    "Cheat BaseAddBuildingResource {0} 0 0 0 {1} {2}",
                                    buildingId, resourceValueArray[(int)EResourceType.SpeedupResource],
                                    sOverflow);
                            }
                        }
                    }

                    // A building command is only sent when a branch above set the id; otherwise
                    // the click falls through to AddResources.
                    if (buildingId > 0)
                    {
                        SendCheatCommand(command);
                        return;
                    }
                }

                // Player-wide command with all seven slots in a fixed order: coolant, grind,
                // progress, speedup, premium, command points, support points.
                SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4} {5} {6}",
                    resourceValueArray[(int)EResourceType.Coolant],
                    resourceValueArray[(int)EResourceType.GrindResource],
                    resourceValueArray[(int)EResourceType.ProgressResource],
                    resourceValueArray[(int)EResourceType.SpeedupResource],
                    resourceValueArray[(int)EResourceType.Premium],
                    resourceValueArray[(int)EResourceType.CommandPoints],
                    resourceValueArray[(int)EResourceType.SupportPoints]));
            }
        }

        /// <summary>
        /// Sets tech power to its current value plus or minus the number in the button name, and
        /// never below 31.
        /// </summary>
        private void OnCheatPowerLevel(EventProperties _eventProperties)
        {
            // Starts from the current tech power, so an unparseable name sends that value back
            // unchanged apart from the floor of 31.
            long iAmount = DataManager.OwnPlayer.TechPower;

            if (_eventProperties.SourceName.StartsWith("btnAdd"))
            {
                long resultNumber;
                if (long.TryParse(_eventProperties.SourceName.Substring(6), out resultNumber))
                {
                    iAmount += resultNumber;
                }
            }
            else if (_eventProperties.SourceName.StartsWith("btnDel"))
            {
                long resultNumber;
                if (long.TryParse(_eventProperties.SourceName.Substring(6), out resultNumber))
                {
                    iAmount -= resultNumber;
                }
            }

            // Floor of 31: a tech power of 40 with "btnDel100" gives -60, and 31 is sent.
            iAmount = Math.Max(31L, iAmount);
            SendCheatCommand(string.Format("Cheat settechpower {0}", iAmount));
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
