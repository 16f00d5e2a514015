/*
 * Shows a details popup for one point of interest on the region map. The caller opens it with a
 * POI id, and it first resets its widgets into a loading state. It then asks the server for
 * gain/loss data and, when the answer arrives, fills in the title, mesh, owner, level and the
 * texts for that POI type. The owner name comes either straight from the viewer's own alliance or
 * from an asynchronous alliance-state request, so the owner area can finish after the rest.
 * Buttons close the window, go back through a stored callback, show the owner alliance (reopening
 * this window on return), jump to the POI on the region view, or share it to a messenger channel.
 * Every widget change goes through NuiManager.Instance.SendUpdate, using proxies addressed by the
 * window's Name plus a control path.
 */
namespace Frontend.UI.Windows.Region
{
    using Frontend;
    using Frontend.Data;
    using Frontend.DataExtensions;
    using Frontend.Helper;
    using Frontend.UI;
    using Frontend.UI.Util;
    using Frontend.UI.Windows;
    using Frontend.UI.Windows.Main;
    using Frontend.View;
    using GameState;
    using Time = Frontend.UI.Util.Time;
    using GameStateServer;
    using GameStaticData;
    using SyraLin.Input;
    using SyraLin.Localization;
    using SyraLin.Math;
    using SyraLin.Util;
    using Magma.NUI;
    using Magma.NUI.Events;
    using Magma.NUI.Proxy;
    using MessengerFrontend;
    using SimulationShared;
    using System;
    using System.Collections.Generic;

    public class PoiInformationWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        #region Member Variables
        // parameters
        private IntVector2 m_GridPosition;
        /// <summary>
        /// Stays null until the first gain/loss answer arrives; GoHere, ShareWindow and the
        /// alliance button check it before using it.
        /// </summary>
        private PlayerGetPoiGainLossInfoResult m_PoiInfo = null;
        /// <summary>
        /// Reset to null on every Open. It is set either directly to the viewer's alliance or later
        /// by OnGetAllianceState, and btnAlliance works only once it is set.
        /// </summary>
        private IAlliance m_OwnerAlliance;
        /// <summary>
        /// Read from the own player on each Open and may be null; the code treats null as "viewer
        /// has no alliance" when choosing switch indices and texts.
        /// </summary>
        private IAlliance m_AllianceOfViewingPlayer;
        /// <summary>
        /// Invoked at most once by the back paths, which clear it after calling it so a second back
        /// press cannot run it again.
        /// </summary>
        private Action m_BackBtnCallback;

        // helper
        private bool m_bGroupControllersInitialised = false;

        // data
        private BoundingRect m_Rect;

        /// <summary>
        /// Static, so one end-callback delegate is created lazily and shared by every share request
        /// of every instance. It captures no instance state and reads only static managers, which
        /// is why sharing it works; ResetSharedChannelEndCallback drops it.
        /// </summary>
        private static Data.DataManager.EndCommand s_fcSetSharedChannelEnd;

        // controller
        private LoadedGroupController m_lgTitle;
        private LoadedGroupController m_lgOwnerInfo;
        /// <summary>
        /// Wraps the mesh area; it leaves its loading state only when a usable mesh file is found
        /// for the POI type.
        /// </summary>
        private LoadedGroupController m_lgMesh;

        /// <summary>
        /// Maps control names to the first-time-user components that must be unlocked before those
        /// buttons are enabled. It is used both to enable buttons and to explain presses on
        /// disabled ones.
        /// </summary>
        private Dictionary<string, EUIUnlockableComponents> m_dUnlockableButtons;
        #endregion Member Variables


        #region Constructors and Finalizers
        /// <summary>
        /// The layout path here must match the template registered in PreloadElements.
        /// </summary>
        public PoiInformationWindow(RegionUI _regionUI) : base(_regionUI, "GUI/Region/POIInformationWindow.raw.nui", EWindowLayer.InformationWindow, "", true)
        {
            // Clicks, size changes and presses on disabled buttons are routed to the handlers
            // below.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;
            EventHandlers[EventType.ButtonDisabledPressed] = OnButtonDisabledPressed;

            m_dUnlockableButtons = new Dictionary<string, EUIUnlockableComponents>()
            {
                {"btnGoHere",EUIUnlockableComponents.BaseGotoRegionButton},
                {"btnShareWindow",EUIUnlockableComponents.MessengerButton}
            };
        }
        #endregion Constructors and Finalizers


        #region Methods
        /// <summary>
        /// Hides the base method with new. It registers this window's layout template with the
        /// tracker so it can be loaded ahead of the first Open.
        /// </summary>
        public static new void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/POIInformationWindow.raw.nui", false);
        }


        #region IBtnBackBehaviour
        /// <summary>
        /// Hardware or global back: it deregisters first so the controller no longer routes back
        /// presses here, then closes and runs the stored callback once.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(false);

            if (m_BackBtnCallback != null)
            {
                m_BackBtnCallback();
                m_BackBtnCallback = null;
            }
        }
        #endregion IBtnBackBehaviour


        #region Worker
        /// <summary>
        /// Public entry point. It registers for back presses, resets per-POI state, stores the
        /// callback, prepares the widgets and opens the window. Data arrives later in
        /// OnGetGainLossInfo.
        /// </summary>
        public void Open(short _iPoiMdId, Action _backButtonCallback = null)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_OwnerAlliance = null;
            // The callback must be stored before CreateWindowObjects, because that method reads it
            // to decide whether the back button is shown.
            m_BackBtnCallback = _backButtonCallback;

            m_AllianceOfViewingPlayer = Data.DataManager.OwnPlayer.GetAlliance();

            CreateWindowObjects();
            Open();

            // With an id of 0 or below, no request is sent and the window stays in the reset,
            // loading state set up by CreateWindowObjects.
            if (_iPoiMdId > 0)
            {
                // Fetch gain/loss infos from server
                Data.DataManager.OwnPlayer.GetPoiGainLossInfo(_iPoiMdId, OnGetGainLossInfo);
            }
        }

        /// <summary>
        /// Close path used by the close button, GoHere and sharing; it passes true, whereas the
        /// back and alliance paths call Close(false) directly.
        /// </summary>
        public void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            Close(true);
        }

        /// <summary>
        /// Puts the widgets into a neutral state before data arrives. It runs on every Open, so it
        /// must undo anything left from a previously shown POI.
        /// </summary>
        private void CreateWindowObjects()
        {
            NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
            {
                SwitchProxy cDescriptionSwitchProx = factory.Create<SwitchProxy>(Name + "@swtDescription");
                SwitchProxy cBackButtonSwitchProx = factory.Create<SwitchProxy>(Name + "@swtBackButton");
                ButtonProxy cShareBtnProx = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
                SwitchProxy cOwnAllianceSwitchProxy = factory.Create<SwitchProxy>(Name + "@swtOwnAllianceConquerInfo");
                SwitchProxy cContentStateProxy = factory.Create<SwitchProxy>(Name + ".swtContentState@");
                MeshProxy cMeshProxy = factory.Create<MeshProxy>(Name + "@mshPOIInformationAsset");

                // Clearing the mesh proxy keeps a reopened window from showing the model of the
                // POI viewed before.
                cMeshProxy.Path = "";
                cMeshProxy.EffectSetPath = "";
                cMeshProxy.Animation = "";
                cMeshProxy.SkeletonPath = "";

                // The group controllers are created once per window instance. On later opens the
                // existing ones are only switched back to their loading state.
                if (!m_bGroupControllersInitialised)
                {
                    m_lgTitle = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@winPopup.lgTitle", Name + "@winPopup.lblTitle");
                    m_lgOwnerInfo = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgOwnerInfo");
                    m_lgMesh = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgMesh");

                    m_bGroupControllersInitialised = true;
                }
                else
                {
                    m_lgTitle.ShowLoadingState(true, factory);
                    m_lgOwnerInfo.ShowLoadingState(true, factory);
                    m_lgMesh.ShowLoadingState(true, factory);
                }

                cDescriptionSwitchProx.CurrentIndex = 0;
                cContentStateProxy.CurrentIndex = 0;
                cOwnAllianceSwitchProxy.CurrentIndex = 0;
                // Index 1 shows the back button when a callback was supplied, and index 0 hides
                // it, e.g. when opened from the map without a callback.
                cBackButtonSwitchProx.CurrentIndex = (m_BackBtnCallback != null) ? 1 : 0;
                // Sharing stays disabled until gain/loss data exists, because ShareWindow needs
                // the POI id from m_PoiInfo.
                cShareBtnProx.Enabled = false;
            });
        }

        /// <summary>
        /// Does nothing once the first-time-user flow is completed, so after that the buttons keep
        /// whatever enabled state the other updates gave them.
        /// </summary>
        private void TryCheckUIUnlocks()
        {
            if (IsOpen && Data.DataManager.OwnPlayer != null && !Data.DataManager.OwnPlayer.HasFTUECompleted())
            {
                NuiManager.Instance.SendUpdate(factory =>
                {
                    foreach (var pair in m_dUnlockableButtons)
                    {
                        // Checked again inside the update, so a window closed or a player cleared
                        // before the update is applied leaves the buttons untouched.
                        if (IsOpen && Data.DataManager.OwnPlayer != null)
                        {
                            var buttonProxy = factory.Create<ButtonProxy>(Name + "@" + pair.Key);
                            // Called after the gain/loss update that sets btnShareWindow enabled,
                            // so while the messenger component is still locked, this sets the
                            // share button back to disabled.
                            buttonProxy.Enabled = Data.DataManager.OwnPlayer.HasFTUEComponentUnlocked(pair.Value);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Server callback for the gain/loss request. Answers that arrive after the window was
        /// closed are dropped by the IsOpen check. It resolves static data for the POI, its admin
        /// area, its type and its production bonuses, then fills all widgets in one update.
        /// </summary>
        private void OnGetGainLossInfo(PlayerGetPoiGainLossInfoResult _gainLossInfo)
        {
            if (IsOpen)
            {
                m_PoiInfo = _gainLossInfo;
                m_GridPosition = new IntVector2((int)m_PoiInfo.PoiPosition);

                MDPointOfInterest mdPoi = MDMain.Instance.PointsOfInterestsStatic.GetById(m_PoiInfo.PoiMdId);
                MDPointOfInterestAdmin mdPoiAdmin1 = MDMain.Instance.PointsOfInterestsAdminStatic.GetById(mdPoi.Admin1Id);
                MDPointOfInterestTypeData mdPoiType = MDMain.Instance.PointOfInterestTypes.GetByKey((EPointOfInterestType)m_PoiInfo.PoiType);
                // Looks up the production bonuses for this POI type at the POI's current level;
                // the normal content branch below shows its three bonus values.
                MDSuperWeaponProductionTime mdProductionInfo = MDSuperWeaponProductionTime.GetSuperWeaponProductionTime(mdPoiType.Id, m_PoiInfo.PoiLevel);

                // The weapon name falls back to an empty string and the icon to null when the type
                // has no matching super weapon, so the texts still format and the bitmap gets no
                // texture.
                string sLocalizedSuperWeaponName = string.Empty;
                string sSuperWeaponIcon = null;

                MDSuperWeapon mdWeapon = MDMain.Instance.SuperWeapons.GetByKey(mdPoiType.SuperWeaponType);

                if (mdWeapon != null)
                {
                    sLocalizedSuperWeaponName = Localization.DynamicTranslate(mdWeapon.Visuals.Name);
                    sSuperWeaponIcon = mdWeapon.Visuals.Icon;
                }

                bool isOwnedByNpc = false;
                bool isOwnedByViewersAlliance = false;
                // Owner alliance ids above 0 mean an alliance owns the POI; anything else is
                // treated as NPC-owned.
                if (m_PoiInfo.PoiAllianceId > 0)
                {
                    if (m_AllianceOfViewingPlayer != null && m_PoiInfo.PoiAllianceId == m_AllianceOfViewingPlayer.Id)
                    {
                        m_OwnerAlliance = m_AllianceOfViewingPlayer;
                        isOwnedByViewersAlliance = true;
                        // The viewer's own alliance needs no request, so the owner label is filled
                        // right away through the same handler the asynchronous path uses.
                        OnGetAllianceState(m_OwnerAlliance);
                    }
                    else if (m_OwnerAlliance == null)
                    {
                        // Another alliance is fetched asynchronously; its name and the end of the
                        // owner loading state arrive in OnGetAllianceState, possibly after the
                        // update below.
                        GameStateAccess.GetAlliancesState(m_PoiInfo.PoiAllianceId, false, OnGetAllianceState);
                    }
                }
                else
                {
                    m_OwnerAlliance = null;
                    isOwnedByNpc = true;
                }

                if (m_AllianceOfViewingPlayer != null){
                    m_AllianceOfViewingPlayer.GetSuperWeaponLevel((EPointOfInterestType)m_PoiInfo.PoiType);
                }
                
                NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
                {
                    ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
                    LabelProxy lblLevel = factory.Create<LabelProxy>(Name + "@lblTechLevel");
                    LabelProxy lblLocation = factory.Create<LabelProxy>(Name + ".lblPoiName@");
                    LabelProxy lblLocation2 = factory.Create<LabelProxy>(Name + ".lblState@");
                    LabelProxy lblOwnerName = factory.Create<LabelProxy>(Name + "@lblOwnerName");
                    LabelProxy lblLastOfType = factory.Create<LabelProxy>(Name + "@lblLastOfType");
                    SwitchProxy cContentStateProxy = factory.Create<SwitchProxy>(Name + ".swtContentState@");
                    SwitchProxy cDescriptionSwitchProx = factory.Create<SwitchProxy>(Name + ".swtDescription@");
                    SwitchProxy cSWPAllianceSwitchProxy = factory.Create<SwitchProxy>(Name + ".swtHasAlliance@");
                    // Index 0 when the viewer is in an alliance, index 1 when not.
                    cSWPAllianceSwitchProxy.CurrentIndex = (m_AllianceOfViewingPlayer != null) ? 0 : 1;
                    
                    MeshProxy cMeshProxy = factory.Create<MeshProxy>(Name + "@mshPOIInformationAsset");

                    btnShareWindow.Enabled = true;

                    string sFactionColor = null;
                    ERegionObjectType eRegionObjectType = ERegionObjectType.POIDecorational;
                    // Chooses the region object whose UI mesh is shown. Types not listed keep the
                    // POIDecorational default, as Decorational, ProparandaTower and Reinforcements
                    // do explicitly.
                    switch ((EPointOfInterestType)m_PoiInfo.PoiType)
                    {
                        case EPointOfInterestType.Decorational:
                        case EPointOfInterestType.ProparandaTower:
                        case EPointOfInterestType.Reinforcements:
                        {
                            eRegionObjectType = ERegionObjectType.POIDecorational;
                        } break;

                        case EPointOfInterestType.EndGame:
                        {
                            eRegionObjectType = ERegionObjectType.POIEndgame;
                        } break;

                        case EPointOfInterestType.Nuke:
                        {
                            eRegionObjectType = ERegionObjectType.POINuke;

                            // Only nuke POIs get a faction colour: NPC by default, Alliance1 when
                            // the owner id equals the own player's alliance id, and Alliance2 for
                            // any other owning alliance.
                            sFactionColor = "FactionColorNPC";
                            if (m_PoiInfo.PoiAllianceId > 0)
                            {
                                sFactionColor = m_PoiInfo.PoiAllianceId == Data.DataManager.OwnPlayer.AllianceId ? "FactionColorAlliance1" : "FactionColorAlliance2";
                            }
                        } break;
                    }

                    MDMeshInfo meshInfo = MDMain.Instance.Region.Objects.GetByKey(eRegionObjectType).GetUIMesh(0, EAssetType.None);
                    // With no mesh entry or a blank file name, the mesh group stays in its loading
                    // state and the proxy keeps the empty paths set by CreateWindowObjects.
                    if (meshInfo != null && !string.IsNullOrWhiteSpace(meshInfo.FileName))
                    {
                        m_lgMesh.ShowLoadingState(false, factory);

                        cMeshProxy.FactionColor = sFactionColor;
                        cMeshProxy.Path = meshInfo.FileName;
                        cMeshProxy.EffectSetPath = meshInfo.EffectSet;

                        // Animation is set only for meshes with a skeleton; otherwise SkeletonPath
                        // and Animation stay empty.
                        if (!string.IsNullOrEmpty(meshInfo.SkeletonFileName))
                        {
                            cMeshProxy.SkeletonPath = meshInfo.SkeletonFileName;
                            cMeshProxy.Animation = "idle_v00";
                        }
                    }

                    // POI with static id 1 shows only its translated name; every other POI is
                    // formatted together with its admin area's ISO code.
                    if (m_PoiInfo.PoiMdId == 1)
                    {
                        lblLocation.Text = Localization.DynamicTranslate(mdPoi.Name);
                    }
                    else
                    {
                        lblLocation.Text = Localization.TranslateFormat("RegionPOINameAndFederalState", mdPoi.Name, mdPoiAdmin1.ISOCode);
                    }

                    lblLocation2.Text = mdPoiAdmin1.Name;
                    lblLevel.Text = m_PoiInfo.PoiLevel.ToString();

                    // The NPC and own-alliance cases can end the owner loading state here. For
                    // another alliance, OnGetAllianceState does it when the alliance data arrives.
                    if (isOwnedByNpc)
                    {
                        lblOwnerName.Text = Localization.Translate("npcFaction");
                        m_lgOwnerInfo.ShowLoadingState(false, factory);
                    }
                    else if (isOwnedByViewersAlliance)
                    {
                        lblOwnerName.Text = m_AllianceOfViewingPlayer.Name;
                        m_lgOwnerInfo.ShowLoadingState(false, factory);
                    }

                    m_lgTitle.SetText(Localization.DynamicTranslate(mdPoiType.Visuals.Name), factory);

                    SwitchProxy cAGButtonVisible = factory.Create<SwitchProxy>(Name + ".swtAllianceButtonVisible@");
                    SwitchProxy cOwnerinfoVisible = factory.Create<SwitchProxy>(Name + ".swtOwnerinfoVisible@");

                    // Content state indices as used below: 1 for normal POIs, 0 or 2 when the
                    // viewer's alliance owns a normal POI, 3 for decorational, 4 for nuke and 5
                    // for end-game POIs.
                    if (m_PoiInfo.PoiType == (int)EPointOfInterestType.Decorational)
                    {
                        cContentStateProxy.CurrentIndex = 3; // index of decorational infos
                        cDescriptionSwitchProx.CurrentIndex = 0; // index of information for switch "description"
                        cAGButtonVisible.CurrentIndex = 1; // Hide alliance button
                        cOwnerinfoVisible.CurrentIndex = 1; // Hide ownerinfo
                    }
                    else if (m_PoiInfo.PoiType == (int)EPointOfInterestType.EndGame)
                    {
                        cContentStateProxy.CurrentIndex = 5; // index of achievement infos
                        cDescriptionSwitchProx.CurrentIndex = 2; // index of information for switch "description"
                        // The alliance button is shown only when an alliance owns the POI, because
                        // btnAlliance needs an owner alliance to open.
                        cAGButtonVisible.CurrentIndex = m_PoiInfo.PoiAllianceId > 0 ? 0 : 1; // Hide alliance button if poi is owner by npc
                        cOwnerinfoVisible.CurrentIndex = 0;

                        LabelProxy lblPOISecondaryDescription = factory.Create<LabelProxy>(Name + ".lblPOISecondaryDescription@");
                        lblPOISecondaryDescription.Text = Localization.Translate("GainAchievementPOIDescription");

                        LabelProxy lblStatusText = factory.Create<LabelProxy>(Name + ".lblAchievementPOIStatus@");
                        lblStatusText.Text = Localization.Translate("AchievementPOINotConquered");

                        // The status reads conquered only when the owner id equals the viewer's
                        // alliance id; with no viewer alliance it stays at not conquered.
                        if (m_AllianceOfViewingPlayer != null && m_AllianceOfViewingPlayer.Id == m_PoiInfo.PoiAllianceId)
                        {
                            lblStatusText.Text = Localization.Translate("AchievementPOIConquered");
                        }
                    }
                    else if (m_PoiInfo.PoiType == (int)EPointOfInterestType.Nuke)
                    {
                        cContentStateProxy.CurrentIndex = 4; // index of nuke infos
                        cDescriptionSwitchProx.CurrentIndex = 0; // index of information for switch "description"
                        cAGButtonVisible.CurrentIndex = 1; // Hide alliance button
                        cOwnerinfoVisible.CurrentIndex = 1; // Hide ownerinfo
                    }
                    else
                    {
                        cContentStateProxy.CurrentIndex = 1; // Normal index
                        cDescriptionSwitchProx.CurrentIndex = 1; // index of information for switch "description"
                        cOwnerinfoVisible.CurrentIndex = 0; // Show ownerinfo
                        cAGButtonVisible.CurrentIndex = m_PoiInfo.PoiAllianceId > 0 ? 0 : 1; // Hide alliance button if poi is owner by npc
                        
                        LabelProxy lblPoiDescriptionIntro = factory.Create<LabelProxy>(Name + ".lblPoiDescriptionIntro@");
                        lblPoiDescriptionIntro.Text = Localization.TranslateFormat("POI:Reduces {0} time", sLocalizedSuperWeaponName);

                        LabelProxy lblReductionCurrentLevelInfo = factory.Create<LabelProxy>(Name + ".lblPoiReductionCurrentLevelInfo@");
                        lblReductionCurrentLevelInfo.Text = Localization.TranslateFormat("POI:ReductionCurrentLevelInfo", sLocalizedSuperWeaponName, m_PoiInfo.PoiLevel);

                        LabelProxy lblReductionCurrentLevel = factory.Create<LabelProxy>(Name + ".lblPoiReductionCurrentLevel@");
                        // The bonus minutes are cast to long before multiplying by 60, so the
                        // product is computed in long. For example, 90 minutes gives 5400 seconds
                        // for FormatSeconds.
                        lblReductionCurrentLevel.Text = Time.FormatSeconds((long)mdProductionInfo.BonusSameLevelMinutes * 60);

                        LabelProxy lblReductionNextLevelInfo = factory.Create<LabelProxy>(Name + ".lblPoiReductionNextLevelInfo@");
                        // The two following rows describe the bonus for a POI one and two levels
                        // below; at level 3 their texts name levels 4 and 5, with
                        // BonusBelowLevelMinutes and BonusBelowLevel2Minutes.
                        lblReductionNextLevelInfo.Text = Localization.TranslateFormat("POI:ReductionNextLevelInfo", sLocalizedSuperWeaponName, m_PoiInfo.PoiLevel + 1);

                        LabelProxy lblReductionNextLevel = factory.Create<LabelProxy>(Name + ".lblPoiReductionNextLevel@");
                        lblReductionNextLevel.Text = Time.FormatSeconds((long)mdProductionInfo.BonusBelowLevelMinutes * 60);

                        LabelProxy lblReductionNext2LevelInfo = factory.Create<LabelProxy>(Name + ".lblPoiReductionNext2LevelInfo@");
                        lblReductionNext2LevelInfo.Text = Localization.TranslateFormat("POI:ReductionNextLevelInfo", sLocalizedSuperWeaponName, m_PoiInfo.PoiLevel + 2);

                        LabelProxy lblReductionNext2Level = factory.Create<LabelProxy>(Name + ".lblPoiReductionNext2Level@");
                        lblReductionNext2Level.Text = Time.FormatSeconds((long)mdProductionInfo.BonusBelowLevel2Minutes * 60);

                        // Gain texts depend on the viewer: with no alliance nothing is set here,
                        // for the owner the "last of type" note is prepared, and for others the
                        // effect of conquering is computed.
                        if (m_AllianceOfViewingPlayer != null)
                        {
                            if (m_AllianceOfViewingPlayer.Id == m_PoiInfo.PoiAllianceId)
                            {
                                // Overrides the normal index 1 set above. It uses 2 to show the
                                // last-of-type text when the viewer's alliance holds the last POI
                                // of this type, and 0 otherwise.
                                cContentStateProxy.CurrentIndex = _gainLossInfo.IsLastOfTypeOwner ? 2 : 0; // index of information to show last one text

                                lblLastOfType.Text = Localization.TranslateFormat("POILastOfType", Localization.DynamicTranslate(mdPoiType.Visuals.Name), sLocalizedSuperWeaponName);
                            }
                            else
                            {
                                LabelProxy lblWinDescription = factory.Create<LabelProxy>(Name + "@lblPoiConquerDescription");
                                long speedUpByOtherAllianceInSeconds = 0;

                                if (_gainLossInfo.IsFirstOfTypeViewer)
                                {
                                    lblWinDescription.Text = Localization.TranslateFormat("POI:Start production", sLocalizedSuperWeaponName);
                                }
                                else if (_gainLossInfo.ProductionSpeedupByPoiViewer <= 0)
                                {
                                    lblWinDescription.Text = Localization.Translate("POI:No benefit");
                                }
                                else
                                {
                                    // Remaining production time is the step difference to the
                                    // viewer's production end, converted to seconds. The POI
                                    // speed-up in minutes is then subtracted as seconds. For
                                    // example, 7200 s left minus 30 minutes (1800 s) gives 5400 s.
                                    speedUpByOtherAllianceInSeconds = Data.DataManager.GetSecondsForSteps(_gainLossInfo.CurrentProductionEndStepViewer - Data.DataManager.GetCurrentServerStep());
                                    speedUpByOtherAllianceInSeconds -= (_gainLossInfo.ProductionSpeedupByPoiViewer * 60);

                                    // If the speed-up meets or exceeds the remaining time, e.g.
                                    // 7200 s left and 180 minutes (10800 s) of speed-up, the
                                    // result is 0 or below, and the text says production would
                                    // finish.
                                    if (speedUpByOtherAllianceInSeconds > 0)
                                    {
                                        lblWinDescription.Text = Localization.TranslateFormat("POI:Speed up to {0}", Time.FormatSeconds(speedUpByOtherAllianceInSeconds), sLocalizedSuperWeaponName);
                                    }
                                    else
                                    {
                                        lblWinDescription.Text = Localization.TranslateFormat("POI:Finish production", sLocalizedSuperWeaponName);
                                    }
                                }
                            }
                        }

                        LabelProxy lblLossDescription = factory.Create<LabelProxy>(Name + ".lblPoiLossDescription@");

                        // No owning alliance means nothing can be lost, so a dash is shown.
                        if (m_PoiInfo.PoiAllianceId == 0)
                        {
                            lblLossDescription.Text = "-";
                        }
                        else if (_gainLossInfo.IsLastOfTypeOwner)
                        {
                            lblLossDescription.Text = Localization.TranslateFormat("POI:Disable production", sLocalizedSuperWeaponName);
                        }
                        else if (_gainLossInfo.ProductionSpeedupByPoiOwner <= 0)
                        {
                            lblLossDescription.Text = Localization.Translate("POI:No loss");
                        }
                        else
                        {
                            // The mirror of the gain case: the owner's remaining time plus the
                            // speed-up they would lose. For example, 7200 s left plus 30 minutes
                            // gives 9000 s.
                            long slowdownByOtherAllianceInSeconds = Data.DataManager.GetSecondsForSteps(_gainLossInfo.CurrentProductionEndStepOwner - Data.DataManager.GetCurrentServerStep());
                            slowdownByOtherAllianceInSeconds += (_gainLossInfo.ProductionSpeedupByPoiOwner * 60);
                            lblLossDescription.Text = Localization.TranslateFormat("POI:Slow down to {0}", Time.FormatSeconds(slowdownByOtherAllianceInSeconds), sLocalizedSuperWeaponName);
                        }
                    }

                    // Set for every POI type; when no super weapon matched, the texture is null.
                    BitmapProxy bmpSuperWeaponIcon = factory.Create<BitmapProxy>(Name + "@bmpWeaponIcon");
                    bmpSuperWeaponIcon.Texture = sSuperWeaponIcon;
                });

                // Runs after the data update so the first-time-user locks have the last word on
                // the unlockable buttons.
                TryCheckUIUnlocks();
            }
        }

        /// <summary>
        /// Receives the owner alliance either directly from OnGetGainLossInfo or from the
        /// asynchronous alliance-state request. A null result leaves the owner area in its loading
        /// state.
        /// </summary>
        private void OnGetAllianceState(IAlliance _allianceData)
        {
            if (_allianceData != null)
            {
                m_OwnerAlliance = _allianceData;

                NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
                {
                    LabelProxy lblOwnerName = factory.Create<LabelProxy>(Name + "@lblOwnerName");
                    lblOwnerName.Text = m_OwnerAlliance.Name;
                    m_lgOwnerInfo.ShowLoadingState(false, factory);
                });
            }
        }

        /// <summary>
        /// Keeps the screen rectangle that centres the info tooltips. It only reacts to size events
        /// whose source is named BuildingInformationWindow; until one arrives, m_Rect keeps its
        /// default value.
        /// </summary>
        private void OnSizeChanged(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "BuildingInformationWindow")
            {
                WindowSizeEventData data = (WindowSizeEventData)_eventProperties.Data;
                m_Rect = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
            }
        }
        #endregion Worker


        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // When Frontend.Version.UseOldVersion is true, every click goes to
            // OnButtonClicked_ORG, which handles the same control names with an if/else chain.
            if (Frontend.Version.UseOldVersion)
            {
                OnButtonClicked_ORG(_eventProperties);
                return;
            }

            MainUI mainUI = Application.Instance.MainUI;

            Action<bool> allianceInfoCallback = null;

            switch (_eventProperties.SourceName)
            {
                // Clicks from controls not listed below are ignored.
                default:
                    return;
                case "btnClose": // HINT: The infowindow got opened from a Map screen (e.g. RegionView)
                    Close();
                    break;
                // Same sequence as OnBtnBackPressed: deregister, close, then run the stored
                // callback once and clear it.
                case "btnBack":
                    {
                        BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                        Close(false);
                        if (m_BackBtnCallback != null)
                        {
                            m_BackBtnCallback();
                            m_BackBtnCallback = null;
                        }
                    }
                    break;
                case "btnAlliance":
                    {
                        // Needs both the owner alliance and the POI data. Before the
                        // alliance-state answer arrives, or for NPC-owned POIs, the click does
                        // nothing.
                        if (m_OwnerAlliance != null && m_PoiInfo != null)
                        {
                            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                            Close(false);

                            // The callback passed to the alliance window reopens this window for
                            // the same POI with the stored back callback, so returning from the
                            // alliance view restores this popup.
                            mainUI.OpenAllianceInformationWindow(m_OwnerAlliance.Id, allianceInfoCallback ?? (allianceInfoCallback = (bool bIsPlayerInAlliance) =>
                            {
                                Open(m_PoiInfo.PoiMdId, m_BackBtnCallback);
                            }));
                        }
                    }
                    break;
                case "btnGoHere": // HINT: The infowindow got opened from a Map screen (e.g. RegionView)
                    GoHere();
                    break;
                case "btnShareWindow":
                    ShareWindow();
                    break;
                case "btnOwnAllianceConquerInfo":
                    {
                        // Both tooltip buttons look up the POI type from m_PoiInfo and open a
                        // centred description tooltip at the middle of m_Rect, with the type's
                        // translated name in the text.
                        MDPointOfInterestTypeData cSelectedPoiMDInformation = MDMain.Instance.PointOfInterestTypes.GetByKey((EPointOfInterestType)m_PoiInfo.PoiType);
                        mainUI.OpenBasicToolTip(EBasicToolTipType.Description, (int)m_Rect.Center.X, (int)m_Rect.Center.Y, string.Empty, Localization.TranslateFormat("POI:No bonus description", Localization.DynamicTranslate(cSelectedPoiMDInformation.Visuals.Name)), EBasicToolTipPosition.Center);

                    } break;

                case "btnOtherAllianceLossInfo":
                    {
                        MDPointOfInterestTypeData selectedPoiMDInformation = MDMain.Instance.PointOfInterestTypes.GetByKey((EPointOfInterestType)m_PoiInfo.PoiType);
                        mainUI.OpenBasicToolTip(EBasicToolTipType.Description, (int)m_Rect.Center.X, (int)m_Rect.Center.Y, string.Empty, Localization.TranslateFormat("POI:No loss description", Localization.DynamicTranslate(selectedPoiMDInformation.Visuals.Name)), EBasicToolTipPosition.Center);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reached only when Frontend.Version.UseOldVersion is true. It handles the same control
        /// names as OnButtonClicked, in the same way, but ignores unknown names through the missing
        /// else branch.
        /// </summary>
        private void OnButtonClicked_ORG(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnClose") // HINT: The infowindow got opened from a Map screen (e.g. RegionView)
            {
                Close();
            }
            else if (_eventProperties.SourceName == "btnBack")
            {
                BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                Close(false);
                if (m_BackBtnCallback != null)
                {
                    m_BackBtnCallback();
                    m_BackBtnCallback = null;
                }
            }
            else if (_eventProperties.SourceName == "btnAlliance")
            {
                if (m_OwnerAlliance != null && m_PoiInfo != null)
                {
                    BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                    Close(false);

                    MainUI mainUI = Application.Instance.MainUI;
                    // The alliance window's bool argument is ignored; the window is always
                    // reopened for the same POI.
                    mainUI.OpenAllianceInformationWindow(m_OwnerAlliance.Id, delegate(bool _isInAlliance)
                    {
                        Open(m_PoiInfo.PoiMdId, m_BackBtnCallback);
                    });
                }
            }
            else if (_eventProperties.SourceName == "btnGoHere") // HINT: The infowindow got opened from a Map screen (e.g. RegionView)
            {
                GoHere();
            }
            else if (_eventProperties.SourceName == "btnShareWindow")
            {
                ShareWindow();
            }
            else if (_eventProperties.SourceName == "btnOwnAllianceConquerInfo")
            {
                MDPointOfInterestTypeData cSelectedPoiMDInformation = MDMain.Instance.PointOfInterestTypes.GetByKey((EPointOfInterestType)m_PoiInfo.PoiType);
                Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, (int)m_Rect.Center.X, (int)m_Rect.Center.Y, string.Empty, Localization.TranslateFormat("POI:No bonus description", Localization.DynamicTranslate(cSelectedPoiMDInformation.Visuals.Name)), EBasicToolTipPosition.Center);
            }
            else if (_eventProperties.SourceName == "btnOtherAllianceLossInfo")
            {
                MDPointOfInterestTypeData selectedPoiMDInformation = MDMain.Instance.PointOfInterestTypes.GetByKey((EPointOfInterestType)m_PoiInfo.PoiType);
                Application.Instance.MainUI.OpenBasicToolTip(EBasicToolTipType.Description, (int)m_Rect.Center.X, (int)m_Rect.Center.Y, string.Empty, Localization.TranslateFormat("POI:No loss description", Localization.DynamicTranslate(selectedPoiMDInformation.Visuals.Name)), EBasicToolTipPosition.Center);
            }
        }

        /// <summary>
        /// Explains presses on disabled buttons, but only during the first-time-user flow. Names
        /// outside m_dUnlockableButtons, and components already unlocked, show nothing.
        /// </summary>
        private void OnButtonDisabledPressed(EventProperties _eventProperties)
        {
            if (!Data.DataManager.OwnPlayer.HasFTUECompleted())
            {
                EUIUnlockableComponents eComponent = EUIUnlockableComponents.None;
                if (m_dUnlockableButtons.TryGetValue(_eventProperties.SourceName, out eComponent) && !Data.DataManager.OwnPlayer.HasFTUEComponentUnlocked(eComponent))
                {
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
                }
            }
        }

        /// <summary>
        /// Without POI data nothing happens and the window stays open. Otherwise it moves the
        /// region view to the POI's grid cell and then closes.
        /// </summary>
        private void GoHere()
        {
            if (this.m_PoiInfo != null)
            {
                // HINT: open the own region or switch to it, then focus on the node
                if (Application.Instance.CurrentViewType != EViewType.Region)
                {
                    // Outside the region view, the view is switched with a parameter carrying the
                    // grid position. Inside it, the existing view just focuses that cell.
                    Application.Instance.SwitchToView(EViewType.Region, new RegionViewParameter(m_GridPosition, true));
                }
                else
                {
                    this.UI.View.FocusGridPosition(m_GridPosition, true);
                }

                this.Close();
            }
        }

        /// <summary>
        /// Lets the user pick a messenger channel, then asks the game state to post a link to this
        /// POI there. It does nothing before the POI data has arrived.
        /// </summary>
        private void ShareWindow()
        {
            Action<long> delSharePoi = null;

            if (this.m_PoiInfo != null)
            {
                MessengerWindow mainMessengerWindow = Application.Instance.Messenger;
                mainMessengerWindow.OpenChannelSelection(delSharePoi ?? (delSharePoi = (long _channelId) =>
                {
                    // A channel id of 0 or below sends nothing and leaves the window open.
                    if (_channelId > 0)
                    {
                        // The request carries only the channel id and the POI's static id. The
                        // cached static end callback decodes the result code and shows an error
                        // text only for InvalidArguments.
                        Data.DataManager.GameStateCommand(_handler => Data.DataManager.GameStateChannel.BeginCreateLinkMessagePoi(_channelId, m_PoiInfo.PoiMdId, _handler, null), s_fcSetSharedChannelEnd ?? (s_fcSetSharedChannelEnd = (_result) =>
                        {
                            var resultCode = (ESimulationErrorCode)Data.DataManager.GameStateChannel.EndCreateLinkMessagePoi(_result);
                            if (resultCode == ESimulationErrorCode.InvalidArguments)
                            {
                                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorPlayerInvalid"), "CodeRed");
                            }
                        }));
                        // The window closes right after the request is sent, without waiting for
                        // its result.
                        Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Drops the shared end callback so the next share creates a fresh delegate.
        /// </summary>
        public static void ResetSharedChannelEndCallback()
        {
            s_fcSetSharedChannelEnd = null;
        }
        #endregion Methods

        /// <summary>
        /// Called on a version change; it clears the shared end callback through
        /// ResetSharedChannelEndCallback.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetSharedChannelEndCallback();
        }
    }
}
