/*
 * Shows a popup with details about one NPC base on the region map: a fort, an outpost or an NPC
 * camp. Every open path runs Init to reset the widgets and cancel pending requests, then asks game
 * state access for the base. OnGetNPCBasesState stores the reply in m_Base and calls UpdateUI.
 * UpdateUI fills in the title, description, loot, reward, HP boost, attack status, buttons and
 * mesh through proxy updates sent to the NUI manager. For player-owned forts it also fetches the
 * owner, and OnGetPlayersState finishes the owner and alliance labels and sets the mesh colour. A
 * map entity passed to Open stays subscribed to StateUpdated until ReleaseEntityAndRequests
 * unsubscribes it, and the GoHere and Share buttons check again that the base still exists before
 * they act.
 */
namespace Frontend.UI.Windows.Region
{
    using global::Magma.NUI;
    using global::Magma.NUI.Events;
    using global::Magma.NUI.Proxy;
    using global::SyraLin.Localization;
    using global::SyraLin.Math;
    using global::SyraLin.UI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::SyraLin.Util;

    /// <summary>
    /// One instance is reused for every open, so each open path must go through Init to clear
    /// per-base fields and pending requests. It implements IBtnBackBehaviour so the back-button
    /// controller can call OnBtnBackPressed while the window is registered.
    /// </summary>
    public class OutpostInformationWindow : Window<RegionUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Grid cell used by GoHere to switch or focus the view and by the outpost territory check.
        /// It is first taken from the map entity, then replaced by the position in the base state
        /// once that arrives.
        /// </summary>
        IntVector2 m_GridPosition;
        Frontend.View.Region.VisEntities.VisEntity m_VisEntity;
        /// <summary>
        /// Keeps the newest StateUpdated entity received while m_Base was still null.
        /// OnGetNPCBasesState replays it once after storing m_Base and then clears it. Older queued
        /// updates are overwritten, not stacked.
        /// </summary>
        Frontend.View.Region.VisEntities.VisEntity m_onDataUpdatedQeuedObject;
        /// <summary>
        /// Chooses which UpdateUI branch renders the base. It is set from the map entity's type and
        /// then recomputed from the server camp type in OnGetNPCBasesState. Camp types missing from
        /// that mapping leave the previous value in place.
        /// </summary>
        Frontend.View.Region.VisEntities.EEntityType m_eEntityType;
        /// <summary>
        /// Null until the base state reply arrives. UpdateUI only fills the detail panels when it
        /// is non-null. Close resets it to null.
        /// </summary>
        GameState.INPCBase m_Base;
        GameState.IPlayer m_Player;
        Action m_BackBtnCallback;
        /// <summary>
        /// Screen-space rectangle of the consumable reward widget. OnSizeChanged keeps it current,
        /// and OnInputDeviceUp uses it to place the item tooltip.
        /// </summary>
        BoundingRect m_RectConsumableRewardItem;
        /// <summary>
        /// Maps control names to the FTUE component that must be unlocked before that button may be
        /// enabled. TryCheckUIUnlocks reads it to enable buttons, and OnDisabledButtonClicked reads
        /// it to explain a refused click.
        /// </summary>
        Dictionary<string, GameStaticData.EUIUnlockableComponents> m_dUnlockableButtons;
        /// <summary>
        /// The loaded-group controllers are created once, on the first CreateWindowObjects call.
        /// Later opens only put them back into the loading state.
        /// </summary>
        Frontend.UI.Util.LoadedGroupController m_lgWindowTitle;
        Frontend.UI.Util.LoadedGroupController m_lgStatus;
        Frontend.UI.Util.LoadedGroupController m_lgAllianceButton;
        Frontend.UI.Util.LoadedGroupController m_lgDescription;
        Frontend.UI.Util.LoadedGroupController m_lgOwnerButton;
        Frontend.UI.Util.LoadedGroupController m_lgMesh;
        /// <summary>
        /// Attacker name from the combat-information reply. It is shown only while
        /// m_bIsAttackerNameSet is true, and Init clears that flag so a name from an earlier base
        /// is not reused.
        /// </summary>
        string m_sCurrentAttackerName;
        string m_sNPCFactionName;
        bool m_bGroupControllersInitialised;
        bool m_bUnderAttack;
        bool m_bIsAttackerNameSet;
        /// <summary>
        /// Set when a GoHere or Share existence check finds no base. OnDisabledButtonClicked then
        /// explains why those buttons are off. Init clears it.
        /// </summary>
        bool m_bBaseNoLongerExists;
        /// <summary>
        /// True only after OpenFromShared. In that case loot for NPC camps comes from the server
        /// target-info reply instead of the view's CurrentLootData.
        /// </summary>
        bool m_bIsShared;
        /// <summary>
        /// Resource type to amount map drawn by UpdateLootDisplay. Null produces an empty list.
        /// </summary>
        Dictionary<GameStaticData.EResourceType, long> m_dCurrentLootData;
        /// <summary>
        /// Handles to the pending target-info and NPC-base requests. Init and
        /// ReleaseEntityAndRequests cancel and clear them before a new base is shown or when the
        /// window is released.
        /// </summary>
        global::SyraLin.Network.ICancelableAssyncResult m_CommandGetTargetInfo;
        global::SyraLin.Network.ICancelableAssyncResult m_CommandGetNPCData;
        /// <summary>
        /// Tech level shown in lblTechLevel. It stays -1 until a map entity or the base state
        /// supplies a level.
        /// </summary>
        int m_iLevel = -1;

        /// <summary>
        /// The template path passed to the base constructor must match the one registered in
        /// PreloadElements.
        /// </summary>
        public OutpostInformationWindow(RegionUI _regionUI) :
            base(_regionUI, "GUI/Region/OutpostInformationWindow.raw.nui", EWindowLayer.InformationWindow, "", true)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.ControlDisabledClicked] = OnDisabledButtonClicked;
            // Touch end and mouse button up share one handler, so the consumable tooltip opens for
            // either kind of input.
            EventHandlers[EventType.TouchEnd] = OnInputDeviceUp;
            EventHandlers[EventType.MouseButtonUp] = OnInputDeviceUp;
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;
            // Keys must equal the control names exactly, because they are compared against event
            // SourceName and appended after "@" to build proxy paths.
            m_dUnlockableButtons = new Dictionary<string, GameStaticData.EUIUnlockableComponents>
            {
                {"btnGoHere",           GameStaticData.EUIUnlockableComponents.BaseGotoRegionButton },
                {"btnShareWindow",      GameStaticData.EUIUnlockableComponents.MessengerButton }    // The game refuses to call this button anything else
            };
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            // Registers the same template the constructor loads, so both strings have to stay
            // identical.
            AddTemplate(_tracker, "GUI/Region/OutpostInformationWindow.raw.nui");
        }

        /// <summary>
        /// Resets the window for a new base. It runs CreateWindowObjects, which reads m_eEntityType
        /// and m_iLevel, so callers that set those fields before calling Open get them reflected in
        /// the default widgets.
        /// </summary>
        private void Init()
        {
            // When Frontend.Version.UseOldVersion is set, OldInit runs instead. OldInit differs
            // only in that it leaves the queued entity update alone.
            if (Frontend.Version.UseOldVersion)
            {
                OldInit();
                return;
            }
            m_Base = null;
            m_onDataUpdatedQeuedObject = null;
            m_bBaseNoLongerExists = false;
            CreateWindowObjects();
            m_bIsAttackerNameSet = false;

            // Cancels requests still pending for the previous base, so their replies do not
            // overwrite the base about to be loaded.
            if (m_CommandGetTargetInfo != null)
            {
                m_CommandGetTargetInfo.Cancel();
                m_CommandGetTargetInfo = null;
            }
            if (m_CommandGetNPCData != null)
            {
                m_CommandGetNPCData.Cancel();
                m_CommandGetNPCData = null;
            }

            // Puts the loot switch back to its first page. UpdateUI chooses the page per entity
            // type later.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    SwitchProxy swtLoot = factory.Create<SwitchProxy>(Name + "@swtLoot");
                    swtLoot.CurrentIndex = 0;
                });
        }

        /// <summary>
        /// Same reset as Init except that m_onDataUpdatedQeuedObject is not cleared.
        /// </summary>
        private void OldInit()
        {
            m_Base = null;
            m_bBaseNoLongerExists = false;
            CreateWindowObjects();
            m_bIsAttackerNameSet = false;

            if (m_CommandGetTargetInfo != null)
            {
                m_CommandGetTargetInfo.Cancel();
                m_CommandGetTargetInfo = null;
            }
            if (m_CommandGetNPCData != null)
            {
                m_CommandGetNPCData.Cancel();
                m_CommandGetNPCData = null;
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    SwitchProxy swtLoot = factory.Create<SwitchProxy>(Name + "@swtLoot");
                    swtLoot.CurrentIndex = 0;
                });
        }

        /// <summary>
        /// Opens the window for a base id. Init runs first, and the back callback is stored only
        /// afterwards. base.Open runs before the request is sent, because OnGetNPCBasesState drops
        /// any reply while IsOpen is false.
        /// </summary>
        public void Open(long _baseId, Action _backButtonCallback = null)
        {
            Init();
            m_BackBtnCallback = _backButtonCallback;
            // Loot comes from the view's CurrentLootData for normal opens. OpenFromShared clears
            // it instead.
            m_dCurrentLootData = UI.View.CurrentLootData;
            base.Open();
            m_bIsShared = false;

            // The reply goes to OnGetNPCBasesState. The handle is kept so Init or
            // ReleaseEntityAndRequests can cancel it.
            m_CommandGetNPCData = GameState.GameStateAccess.GetNPCBasesState(_baseId, false, OnGetNPCBasesState);
            // Registration lets the hardware back button reach OnBtnBackPressed. Close and the
            // back paths deregister it again.
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
        }

        /// <summary>
        /// Opening from a shared link starts with no loot data. For NPC camps, OnGetNPCBasesState
        /// then requests target info, and OnGetTargetInfo fills m_dCurrentLootData from the server.
        /// </summary>
        public void OpenFromShared(long _baseId, Action _backButtonCallback = null)
        {
            Init();
            m_BackBtnCallback = _backButtonCallback;
            base.Open();
            m_bIsShared = true;
            m_dCurrentLootData = null;

            m_CommandGetNPCData = GameState.GameStateAccess.GetNPCBasesState(_baseId, false, OnGetNPCBasesState);
            Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
        }

        /// <summary>
        /// Opens from a map entity. Attack flag, level and id are read through the concrete
        /// VisFort, VisOutpost or VisNPCCamp. For example, a VisOutpost with Id 42 and Level 3 sets
        /// m_iLevel to 3 and calls Open(42, null). Any other entity type keeps iBaseId at -1 and
        /// nothing opens.
        /// </summary>
        public void Open(Frontend.View.Region.VisEntities.VisEntity _visEntity)
        {
            if (Frontend.Version.UseOldVersion)
            {
                OldOpen(_visEntity);
                return;
            }
            long iBaseId = -1;

            m_CommandGetTargetInfo = null;
            m_bIsShared = false;
            // Both fields are assigned before Open(long) runs Init, so CreateWindowObjects already
            // sees the new entity type and level.
            m_dCurrentLootData = UI.View.CurrentLootData;        // The information we can see, that is injected to our window

            m_onDataUpdatedQeuedObject = null;
            m_eEntityType = _visEntity.Type;
            switch (m_eEntityType)
            {
                case Frontend.View.Region.VisEntities.EEntityType.Fort:
                    Frontend.View.Region.VisEntities.VisFort fort = _visEntity as Frontend.View.Region.VisEntities.VisFort;
                    m_bUnderAttack = fort.IsUnderAttack;
                    m_iLevel = fort.Level;
                    iBaseId = fort.Id;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.Outpost:
                    Frontend.View.Region.VisEntities.VisOutpost outpost = _visEntity as Frontend.View.Region.VisEntities.VisOutpost;
                    m_bUnderAttack = outpost.IsUnderAttack;
                    m_iLevel = outpost.Level;
                    iBaseId = outpost.Id;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                    Frontend.View.Region.VisEntities.VisNPCCamp NPCCamp = _visEntity as Frontend.View.Region.VisEntities.VisNPCCamp;
                    m_bUnderAttack = NPCCamp.IsUnderAttack;
                    m_iLevel = NPCCamp.Level;
                    iBaseId = NPCCamp.Id;
                    break;
            }

            // Only positive ids open the window, so an id of 0 is ignored just like a non-base
            // entity.
            if (iBaseId > 0)
            {
                m_GridPosition = _visEntity.PositionGrid;
                // Clearing the callback first makes CreateWindowObjects choose back-button index 0
                // during Init.
                m_BackBtnCallback = null;
                m_VisEntity = _visEntity;
                // From here, entity state changes reach OnDataUpdated. ReleaseEntityAndRequests
                // removes this handler.
                m_VisEntity.StateUpdated += OnDataUpdated;
                Open(iBaseId, null);
            }
            else
            {
                // this entity is not a base and thus cannot be visualised
            }
        }

        /// <summary>
        /// Same flow as Open(VisEntity), but it does not clear a queued entity update before
        /// opening.
        /// </summary>
        public void OldOpen(Frontend.View.Region.VisEntities.VisEntity _visEntity)
        {
            long iBaseId = -1;

            m_CommandGetTargetInfo = null;
            m_bIsShared = false;
            m_dCurrentLootData = UI.View.CurrentLootData;

            m_eEntityType = _visEntity.Type;
            switch (m_eEntityType)
            {
                case Frontend.View.Region.VisEntities.EEntityType.Fort:
                    Frontend.View.Region.VisEntities.VisFort fort = _visEntity as Frontend.View.Region.VisEntities.VisFort;
                    m_bUnderAttack = fort.IsUnderAttack;
                    m_iLevel = fort.Level;
                    iBaseId = fort.Id;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.Outpost:
                    Frontend.View.Region.VisEntities.VisOutpost outpost = _visEntity as Frontend.View.Region.VisEntities.VisOutpost;
                    m_bUnderAttack = outpost.IsUnderAttack;
                    m_iLevel = outpost.Level;
                    iBaseId = outpost.Id;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                    Frontend.View.Region.VisEntities.VisNPCCamp NPCCamp = _visEntity as Frontend.View.Region.VisEntities.VisNPCCamp;
                    m_bUnderAttack = NPCCamp.IsUnderAttack;
                    m_iLevel = NPCCamp.Level;
                    iBaseId = NPCCamp.Id;
                    break;
            }

            if (iBaseId > 0)
            {
                m_GridPosition = _visEntity.PositionGrid;
                m_BackBtnCallback = null;
                m_VisEntity = _visEntity;
                m_VisEntity.StateUpdated += OnDataUpdated;
                Open(iBaseId, null);
            }
        }

        /// <summary>
        /// Full close: deregister from the back controller, unsubscribe and cancel requests, drop
        /// m_Base, then close the base window. The back and owner paths instead call Close(false),
        /// which binds to the inherited overload and leaves m_Base set.
        /// </summary>
        public void Close()
        {
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            ReleaseEntityAndRequests();
            m_Base = null;
            base.Close(true);
        }

        /// <summary>
        /// Safe to call repeatedly. Each step checks for null and leaves the field null afterwards.
        /// </summary>
        private void ReleaseEntityAndRequests()
        {
            if (m_VisEntity != null)
            {
                // Unsubscribing is what stops a closed window from still reacting to the entity's
                // state changes.
                m_VisEntity.StateUpdated -= OnDataUpdated;
                m_VisEntity = null;
            }

            if (m_CommandGetTargetInfo != null)
            {
                m_CommandGetTargetInfo.Cancel();
                m_CommandGetTargetInfo = null;
            }
            if (m_CommandGetNPCData != null)
            {
                m_CommandGetNPCData.Cancel();
                m_CommandGetNPCData = null;
            }
        }

        /// <summary>
        /// Refreshes come from OnUIUpdateTick and from the request callbacks instead.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            // This window is not updated every frame!
        }

        /// <summary>
        /// Only item camps need a periodic refresh, because their description contains a despawn
        /// countdown. All other types change only when new data arrives.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            if (m_Base != null)
            {
                switch (m_eEntityType)
                {
                    case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                        switch ((SimulationShared.ECampType)m_Base.Type)
                        {
                            case SimulationShared.ECampType.ItemCamp:
                                UpdateItemCampDescription();
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Despawn step is the base's SpawnStep plus CampDespawnSeconds converted to steps. The
        /// remaining steps are clamped at zero, converted back to seconds and formatted. Example:
        /// spawn step 1000, duration 600 steps and current step 1300 leave 300 steps. A current
        /// step of 1700 clamps to 0.
        /// </summary>
        void UpdateItemCampDescription()
        {
            GameStaticData.MDNPCBaseTypeData mdBaseType = GameStaticData.MDMain.Instance.NPCBaseData.TypeData.GetByKey(GameStaticData.ENPCBaseType.ItemCamp);

            long lSpawnDurationSteps = Data.DataManager.GetStepsForSeconds(mdBaseType.CampDespawnSeconds);
            long iDespawnStep = m_Base.SpawnStep + lSpawnDurationSteps;

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                string sDescription = Localization.TranslateFormat("OutpostWindowDescriptionItemCamp",
                    Frontend.UI.Util.Time.FormatSeconds(Data.DataManager.GetSecondsForSteps(Math.Max(0, iDespawnStep - Data.DataManager.GetCurrentServerStep()))));
                m_lgDescription.SetText(sDescription, factory);
            });
        }

        /// <summary>
        /// Handles a state change of the subscribed map entity. Without m_Base it only queues the
        /// entity. Otherwise it refreshes the attack flag and position by entity type, requests
        /// fresh base state, and redraws right away with the m_Base it already has.
        /// </summary>
        void OnDataUpdated(Frontend.View.Region.VisEntities.VisEntity _visEntity)
        {
            if (Frontend.Version.UseOldVersion)
            {
                OldOnDataUpdated(_visEntity);
                return;
            }
            // The entity update is kept rather than applied while the base state has not arrived.
            // OnGetNPCBasesState replays it after setting m_Base.
            if (m_Base == null)
            {
                m_onDataUpdatedQeuedObject = _visEntity;
                return;
            }
            switch (_visEntity.Type)
            {
                case Frontend.View.Region.VisEntities.EEntityType.Fort:
                    m_bUnderAttack = (_visEntity as Frontend.View.Region.VisEntities.VisFort).IsUnderAttack;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.Outpost:
                    m_bUnderAttack = (_visEntity as Frontend.View.Region.VisEntities.VisOutpost).IsUnderAttack;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                    m_bUnderAttack = (_visEntity as Frontend.View.Region.VisEntities.VisNPCCamp).IsUnderAttack;
                    break;
            }
            m_GridPosition = _visEntity.PositionGrid;

            // New Object for this grid position, get the object state and update UI
            GameState.GameStateAccess.GetNPCBasesState(m_Base.Id, false, OnGetNPCBasesState);
            // Redraws immediately with the updated attack flag and position. The requested base
            // state triggers another UpdateUI when it arrives.
            UpdateUI();
        }

        /// <summary>
        /// Same update without the queue. It reads m_Base.Id directly, so it expects the base state
        /// to have arrived already.
        /// </summary>
        void OldOnDataUpdated(Frontend.View.Region.VisEntities.VisEntity _visEntity)
        {
            switch (_visEntity.Type)
            {
                case Frontend.View.Region.VisEntities.EEntityType.Fort:
                    m_bUnderAttack = (_visEntity as Frontend.View.Region.VisEntities.VisFort).IsUnderAttack;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.Outpost:
                    m_bUnderAttack = (_visEntity as Frontend.View.Region.VisEntities.VisOutpost).IsUnderAttack;
                    break;
                case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                    m_bUnderAttack = (_visEntity as Frontend.View.Region.VisEntities.VisNPCCamp).IsUnderAttack;
                    break;
            }
            m_GridPosition = _visEntity.PositionGrid;

            GameState.GameStateAccess.GetNPCBasesState(m_Base.Id, false, OnGetNPCBasesState);
            UpdateUI();
        }

        /// <summary>
        /// Puts every widget into its default, hidden or disabled state before data arrives.
        /// Buttons stay disabled until UpdateUI or TryCheckUIUnlocks enables them, and the faction
        /// name is translated once per call for later titles.
        /// </summary>
        void CreateWindowObjects()
        {
            m_sNPCFactionName = Localization.Translate("npcFaction");
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                SwitchProxy swtBackButton       = factory.Create<SwitchProxy>(Name + "@swtBackButton");
                SwitchProxy swtStateInfo        = factory.Create<SwitchProxy>(Name + "@swtStateInfo");
                SwitchProxy swtHPBoost          = factory.Create<SwitchProxy>(Name + "@swtHPBoost");
                SwitchProxy swtRequestSupport   = factory.Create<SwitchProxy>(Name + "@swtRequestSupport");
                SwitchProxy swtSendSupport      = factory.Create<SwitchProxy>(Name + "@swtSendSupport");
                SwitchProxy swtOwner            = factory.Create<SwitchProxy>(Name + "@swtOwner");
                SwitchProxy swtAlliance         = factory.Create<SwitchProxy>(Name + "@swtAlliance");

                ButtonProxy btnGoHere           = factory.Create<ButtonProxy>(Name + "@btnGoHere");
                ButtonProxy btnSupport          = factory.Create<ButtonProxy>(Name + "@btnSupport");    // UNUSED
                ButtonProxy btnRequestSupport   = factory.Create<ButtonProxy>(Name + "@btnRequestSupport");
                ButtonProxy btnShareWindow      = factory.Create<ButtonProxy>(Name + "@btnShareWindow");

                SwitchProxy swtMesh             = factory.Create<SwitchProxy>(Name + "@swtMesh");
                SwitchProxy swtAllianceButtonOrLabel = factory.Create<SwitchProxy>(Name + "@swtAllianceButtonOrLabel");
                MeshProxy mshBaseInformationAsset = factory.Create<MeshProxy>(Name + "@mshBaseInformationAsset");

                // The first call builds the controllers with this factory and the window's control
                // paths. Later calls reuse them and only switch them back to loading.
                if (!m_bGroupControllersInitialised)
                {
                    // Create all groupcontrollers only once, so when we open the window a second time it works!
                    m_lgWindowTitle                 = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Label,
                        factory, Name + "@winPopup.lgTitle", Name + "@winPopup.lblTitle");
                    m_lgStatus                      = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Label,
                        factory, Name + "@lgStatus", Name + "@lblStatus");
                    m_lgAllianceButton              = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Custom,
                        factory, Name + "@lgAllianceButton");
                    m_lgOwnerButton                 = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Custom,
                        factory, Name + "@lgOwnerButton");
                    m_lgDescription                 = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Label,
                        factory, Name + "@lgDescription", Name + "@lblDescription");
                    m_lgMesh                        = new Frontend.UI.Util.LoadedGroupController(Frontend.UI.Util.LoadedGroupController.ELoadedGroupControllerType.Custom,
                        factory, Name + "@lgMesh");

                    m_bGroupControllersInitialised = true;
                }
                else
                {
                    m_lgWindowTitle.ShowLoadingState(true, factory);
                    m_lgAllianceButton.ShowLoadingState(true, factory);
                    m_lgOwnerButton.ShowLoadingState(true, factory);
                    m_lgDescription.ShowLoadingState(true, factory);
                    m_lgStatus.ShowLoadingState(true, factory);
                    m_lgMesh.ShowLoadingState(true, factory);
                }

                // Back button switch: index 0 when there is no back callback, 1 when there is one.
                swtBackButton.CurrentIndex = m_BackBtnCallback == null ? 0 : 1;
                swtStateInfo.CurrentIndex = 1;
                swtHPBoost.CurrentIndex = 1;
                swtOwner.CurrentIndex = 1;
                swtAlliance.CurrentIndex = 1;
                btnGoHere.Enabled = false;
                btnSupport.Enabled = false;
                btnRequestSupport.Enabled = false;
                btnShareWindow.Enabled = false;
                swtAllianceButtonOrLabel.CurrentIndex = 0;
                // Clearing every mesh field keeps the previous base's model from showing before
                // the new mesh data arrives.
                mshBaseInformationAsset.Path = "";
                mshBaseInformationAsset.EffectSetPath = "";
                mshBaseInformationAsset.SkeletonPath = "";
                mshBaseInformationAsset.Animation = "";
                mshBaseInformationAsset.FactionColor = null;

                swtMesh.CurrentIndex = 1;

                LabelProxy lblTechLevel = factory.Create<LabelProxy>(Name + "@lblTechLevel");
                // Uses whatever m_iLevel holds at this point. That is -1 unless the caller set a
                // level before Init.
                lblTechLevel.Text = Frontend.UI.Util.Numbers.Format(m_iLevel);

                // No support UI elements for now
                switch (m_eEntityType)
                {
                    case Frontend.View.Region.VisEntities.EEntityType.Fort:
                        swtRequestSupport.CurrentIndex = 1;
                        swtSendSupport.CurrentIndex = 1;
                        break;
                    case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                        swtRequestSupport.CurrentIndex = 1;
                        swtSendSupport.CurrentIndex = 1;
                        break;
                    case Frontend.View.Region.VisEntities.EEntityType.Outpost:
                        swtRequestSupport.CurrentIndex = 1;
                        swtSendSupport.CurrentIndex = 1;
                        break;
                    default:
                        swtRequestSupport.CurrentIndex = 1;     // Hidden until we need this
                        swtSendSupport.CurrentIndex = 1;        // Support can always send support to enemy / own bases regardless of FTUE state
                        break;
                }
            });
        }

        /// <summary>
        /// Applies FTUE unlocks to the buttons in m_dUnlockableButtons. Once FTUE is completed it
        /// does nothing, so UpdateUI's enabled state stands. Before that, each button is enabled
        /// purely from its unlock state, replacing what UpdateUI chose.
        /// </summary>
        void TryCheckUIUnlocks()
        {
            if (IsOpen == false || Data.DataManager.OwnPlayer == null)
            {
                return;
            }
            if (Frontend.DataExtensions.PlayerExtensions.HasFTUECompleted(Data.DataManager.OwnPlayer))
            {
                return;
            }
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                foreach (KeyValuePair<string, GameStaticData.EUIUnlockableComponents> keyValuePair in m_dUnlockableButtons)
                {
                    // Checked again inside the deferred delegate, because the window may have
                    // closed or the player been cleared between queueing and running.
                    if (IsOpen == false || Data.DataManager.OwnPlayer == null)
                    {
                        continue;
                    }
                    ButtonProxy btnView = factory.Create<ButtonProxy>(Name + "@" + keyValuePair.Key);
                    btnView.Enabled = Frontend.DataExtensions.PlayerExtensions.HasFTUEComponentUnlocked(Data.DataManager.OwnPlayer, keyValuePair.Value);
                }
            });
        }

        /// <summary>
        /// Receives the base state. Replies are dropped while the window is closed. A null reply or
        /// a ruin camp type shows the missing-base view. Otherwise the entity type is recomputed,
        /// the base is stored, and any queued entity update is replayed. Combat info and, for
        /// shared NPC camps, target info are then requested, and UpdateUI redraws.
        /// </summary>
        void OnGetNPCBasesState(GameState.INPCBase _baseData)
        {
            if (Frontend.Version.UseOldVersion)
            {
                OldOnGetNPCBasesState(_baseData);
                return;
            }
            if (IsOpen == false)
            {
                return;
            }
            if (_baseData == null)
            {
                // Base does no longer exist
                ShowMissingEntity();
                return;
            }
            // Forts and outposts map one-to-one, and all five live camp types map to NPCCamp. Ruin
            // types count as gone, and this method returns before any state is stored.
            switch ((SimulationShared.ECampType)_baseData.Type)
            {
                case SimulationShared.ECampType.Fort:
                    m_eEntityType = Frontend.View.Region.VisEntities.EEntityType.Fort;
                    break;
                case SimulationShared.ECampType.Outpost:
                    m_eEntityType = Frontend.View.Region.VisEntities.EEntityType.Outpost;
                    break;
                case SimulationShared.ECampType.GrindCamp:
                case SimulationShared.ECampType.ProgressCamp:
                case SimulationShared.ECampType.SpeedupCamp:
                case SimulationShared.ECampType.ItemCamp:
                case SimulationShared.ECampType.BossCamp:
                    m_eEntityType = Frontend.View.Region.VisEntities.EEntityType.NPCCamp;
                    break;
                case SimulationShared.ECampType.RuinFort:
                case SimulationShared.ECampType.RuinGrindCamp:
                case SimulationShared.ECampType.RuinOutpost:
                case SimulationShared.ECampType.RuinPlayerBase:
                case SimulationShared.ECampType.RuinProgressCamp:
                case SimulationShared.ECampType.RuinSpeedupCamp:
                case SimulationShared.ECampType.RuinItemCamp:
                case SimulationShared.ECampType.RuinBossCamp:
                    ShowMissingEntity();
                    return;
            }

            // Level, attack state and position now come from the server data and replace the
            // values read from the map entity. A base counts as under attack exactly when
            // IncomingAttackId is positive.
            m_Base = _baseData;
            m_iLevel = m_Base.Level;
            m_bUnderAttack = m_Base.IncomingAttackId > 0;
            m_GridPosition = new IntVector2((int)_baseData.Position);

            if (m_onDataUpdatedQeuedObject != null)
            {
                // m_Base is set by now, so OnDataUpdated takes its update path instead of queueing
                // again. The queue is cleared afterwards.
                OnDataUpdated(m_onDataUpdatedQeuedObject);
                m_onDataUpdatedQeuedObject = null;
            }

            // Get Combat Info
            if (m_bUnderAttack)
            {
                // The attacker name is loaded separately. Only CommandResult 0 stores it and
                // redraws, and any other result leaves the generic under-attack text.
                Data.DataManager.GameStateCommand((_callback) =>
                {
                    Data.DataManager.GameStateChannel.BeginGetCombatInformation(m_Base.IncomingAttackId, _callback, null);
                }, delegate(System.IAsyncResult _result)
                {
                    GameStateServer.SpectateCombatResult result = Data.DataManager.GameStateChannel.EndGetCombatInformation(_result);
                    if (result.CommandResult == 0)
                    {
                        m_sCurrentAttackerName = result.AttackerPlayerName;
                        m_bIsAttackerNameSet = true;
                        UpdateUI();
                    }
                });
            }

            // Get Target infos based on server data (loot) if shared
            if (m_bIsShared &&
                m_eEntityType == Frontend.View.Region.VisEntities.EEntityType.NPCCamp)
            {
                GetTargetInfo(_baseData.Id, OnGetTargetInfo);
            }
            UpdateUI();
        }

        /// <summary>
        /// Same processing as OnGetNPCBasesState without the queued-update replay.
        /// </summary>
        void OldOnGetNPCBasesState(GameState.INPCBase _baseData)
        {
            if (IsOpen == false)
            {
                return;
            }
            if (_baseData == null)
            {
                ShowMissingEntity();
                return;
            }
            switch ((SimulationShared.ECampType)_baseData.Type)
            {
                case SimulationShared.ECampType.Fort:
                    m_eEntityType = Frontend.View.Region.VisEntities.EEntityType.Fort;
                    break;
                case SimulationShared.ECampType.Outpost:
                    m_eEntityType = Frontend.View.Region.VisEntities.EEntityType.Outpost;
                    break;
                case SimulationShared.ECampType.GrindCamp:
                case SimulationShared.ECampType.ProgressCamp:
                case SimulationShared.ECampType.SpeedupCamp:
                case SimulationShared.ECampType.ItemCamp:
                case SimulationShared.ECampType.BossCamp:
                    m_eEntityType = Frontend.View.Region.VisEntities.EEntityType.NPCCamp;
                    break;
                case SimulationShared.ECampType.RuinFort:
                case SimulationShared.ECampType.RuinGrindCamp:
                case SimulationShared.ECampType.RuinOutpost:
                case SimulationShared.ECampType.RuinPlayerBase:
                case SimulationShared.ECampType.RuinProgressCamp:
                case SimulationShared.ECampType.RuinSpeedupCamp:
                case SimulationShared.ECampType.RuinItemCamp:
                case SimulationShared.ECampType.RuinBossCamp:
                    ShowMissingEntity();
                    return;
            }

            m_Base = _baseData;
            m_iLevel = m_Base.Level;
            m_bUnderAttack = m_Base.IncomingAttackId > 0;
            m_GridPosition = new IntVector2((int)_baseData.Position);

            if (m_bUnderAttack)
            {
                Data.DataManager.GameStateCommand((_callback) =>
                {
                    Data.DataManager.GameStateChannel.BeginGetCombatInformation(m_Base.IncomingAttackId, _callback, null);
                }, delegate(System.IAsyncResult _result)
                {
                    GameStateServer.SpectateCombatResult result = Data.DataManager.GameStateChannel.EndGetCombatInformation(_result);
                    if (result.CommandResult == 0)
                    {
                        m_sCurrentAttackerName = result.AttackerPlayerName;
                        m_bIsAttackerNameSet = true;
                        UpdateUI();
                    }
                });
            }

            if (m_bIsShared &&
                m_eEntityType == Frontend.View.Region.VisEntities.EEntityType.NPCCamp)
            {
                GetTargetInfo(_baseData.Id, OnGetTargetInfo);
            }
            UpdateUI();
        }

        /// <summary>
        /// Switches to the not-found page and sets the title. UpdateUI puts swtFound back to 0, so
        /// callers return without calling UpdateUI after this.
        /// </summary>
        void ShowMissingEntity()
        {
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                SwitchProxy swt = factory.Create<SwitchProxy>(string.Format("{0}@swtFound", Name));
                swt.CurrentIndex = 1;
                m_lgWindowTitle.SetText(Localization.Translate("CampNotFoundTitle"), factory);

                SwitchProxy swtTitle = factory.Create<SwitchProxy>(Name + "@swtTitle");
                swtTitle.SetCurrentIndexByChildName("grpTitle");
            });
        }

        /// <summary>
        /// Requests server target info for an NPC base. The handle is stored so it can be
        /// cancelled, and the result goes to _callback only when a callback was given.
        /// </summary>
        void GetTargetInfo(long _iId, Action<GameStateServer.RegiontargetInfoResult> _callback)
        {
            m_CommandGetTargetInfo = Frontend.DataExtensions.PlayerExtensions.GetTargetInfo(Data.DataManager.OwnPlayer, _iId, SimulationShared.Combat.CombatSetup.ETargetType.NPCBase, delegate(GameStateServer.RegiontargetInfoResult result)
            {
                if (_callback != null)
                {
                    _callback(result);
                }
            });
        }

        /// <summary>
        /// Replaces the loot map with the server's loot when the window is open and the command
        /// succeeded. ResourceKeys and ResourceAmounts are read as parallel arrays at the same
        /// index: keys {1, 4} with amounts {100, 50} give 1→100 and 4→50. A repeated key keeps its
        /// last amount, and missing loot yields an empty map.
        /// </summary>
        void OnGetTargetInfo(GameStateServer.RegiontargetInfoResult _result)
        {
            if (IsOpen == true && _result.CommandResult == 0)
            {
                m_dCurrentLootData = new Dictionary<GameStaticData.EResourceType, long>();
                if (_result.LootResources != null && _result.LootResources.ResourceKeys != null)
                {
                    for (int i = 0; i < _result.LootResources.ResourceKeys.Length; i++)
                    {
                        m_dCurrentLootData[(GameStaticData.EResourceType)_result.LootResources.ResourceKeys[i]] = _result.LootResources.ResourceAmounts[i];
                    }
                }
                UpdateUI();
            }
        }

        /// <summary>
        /// Redraws everything from m_Base and the entity type. The outgoing-attack check runs
        /// before the update is queued, and its value is captured for the delegate. Shared defaults
        /// are set first, then the per-type branch, attack status, HP boost, buttons and mesh. FTUE
        /// unlocks are applied at the end.
        /// </summary>
        void UpdateUI()
        {
            bool bViewerHasOutgoingAttack = Frontend.DataExtensions.PlayerExtensions.HasOutgoingAttack(Frontend.Data.DataManager.OwnPlayer);
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
                ButtonProxy btnSupport = factory.Create<ButtonProxy>(Name + "@btnSupport");
                ButtonProxy btnRequestSupport = factory.Create<ButtonProxy>(Name + "@btnRequestSupport");
                factory.Create<ButtonProxy>(Name + "@btnSendSupport");
                ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
                SwitchProxy swtStateInfo = factory.Create<SwitchProxy>(Name + "@swtStateInfo");
                SwitchProxy swtLoot = factory.Create<SwitchProxy>(Name + "@swtLoot");
                SwitchProxy swtReward = factory.Create<SwitchProxy>(Name + "@swtReward");
                SwitchProxy swtDescriptionKind = factory.Create<SwitchProxy>(Name + "@swtDescriptionKind");
                SwitchProxy swtShareWindow = factory.Create<SwitchProxy>(Name + "@swtShareWindow");
                SwitchProxy swtAlliance = factory.Create<SwitchProxy>(Name + "@swtAlliance");
                SwitchProxy swtOwner = factory.Create<SwitchProxy>(Name + "@swtOwner");
                LabelProxy lblAllianceButton = factory.Create<LabelProxy>(Name + "@lblAllianceButton");
                SwitchProxy swtTitle = factory.Create<SwitchProxy>(Name + "@swtTitle");
                SwitchProxy swtAllianceButtonOrLabel = factory.Create<SwitchProxy>(Name + "@swtAllianceButtonOrLabel");

                LabelProxy lblTechLevel = factory.Create<LabelProxy>(Name + "@lblTechLevel");
                lblTechLevel.Text = Frontend.UI.Util.Numbers.Format(m_iLevel);                    // just in case

                // States:
                // 0: Got response from server => Informaiotn visible
                // 1: Base is not existing
                SwitchProxy swtFound = factory.Create<SwitchProxy>(string.Format("{0}@swtFound", Name));
                swtFound.CurrentIndex = 0;

                // Sharing needs a loaded base, so the button stays off until the reply arrives.
                btnShareWindow.Enabled = m_Base != null;

                swtTitle.CurrentIndex = 2;
                swtShareWindow.CurrentIndex = 0;
                swtReward.CurrentIndex = 0;
                bool bIsBossCamp = false;

                if (m_Base != null)
                {
                    // OwnerAlliance is set to the collecting alliance if the boss NPC camp is defeated.
                    // Do not reset this from the alliance to the facmon anymore to get the correct inheritance everytime (via local GetAlliance result) 
                    swtAllianceButtonOrLabel.CurrentIndex = m_Base.OwnerAllianceId > 0L ? 0 : 1;        // Always show an alliance button (= visualize it is an alliance?) if there is an infos object

                    // Setup the 3D scene
                    GameStaticData.EAssetType? eAssetType = null;
                    GameStaticData.ERegionObjectType? eEntityType = null;
                    switch (m_eEntityType)
                    {
                        #region case Fort
                        case Frontend.View.Region.VisEntities.EEntityType.Fort:
                            eEntityType = GameStaticData.ERegionObjectType.Fort;
                            swtDescriptionKind.CurrentIndex = 0;
                            swtLoot.CurrentIndex = 0;
                            // Player-owned fort. The owner's own player data is reused directly.
                            // For any other owner, player state is requested, and
                            // OnGetPlayersState fills the labels and recolours the mesh later.
                            if (m_Base.OwnerPlayerId > 0)
                            {
                                swtOwner.CurrentIndex = 0;
                                if (m_Base.OwnerPlayerId == Data.DataManager.OwnPlayer.PlayerId)    // We own this fort?
                                {
                                    // We already have the infos for ourself from the server, no need to ask, re-use the existing infos since they are the same as the server DB ones
                                    OnGetPlayersState(Data.DataManager.OwnPlayer);
                                    eAssetType = GameStaticData.EAssetType.Player1;
                                }
                                else
                                {
                                    GameState.GameStateAccess.GetPlayersState(m_Base.OwnerPlayerId, false, OnGetPlayersState);
                                }
                                // OwnerPlayerId is positive in this branch, so the index is 0 when
                                // the fort has an owning alliance and 1 otherwise. Example: owner
                                // player 7 with alliance 0 gives 1.
                                swtAlliance.CurrentIndex = (m_Base.OwnerAllianceId != 0L || m_Base.OwnerPlayerId <= 0L) ? 0 : 1;
                            }
                            else
                            {
                                swtOwner.CurrentIndex = 1;          // NPC owned
                                // The variant suffix appears only when global cheats are enabled
                                // and camp variants are turned on.
                                if (Data.DataManager.GlobalCheatsEnabled == true
                                && Application.Instance.ShowNPCCampVariants)
                                {
                                    m_lgWindowTitle.SetText(Localization.TranslateFormat("XsFort", m_sNPCFactionName) + " Variant " + ((GameStaticData.ENPCCampUnitVariation)m_Base.NPCCampUnitVariation).ToString(), factory);
                                }
                                else
                                {
                                    m_lgWindowTitle.SetText(Localization.TranslateFormat("XsFort", m_sNPCFactionName), factory);
                                }
                                swtAlliance.CurrentIndex = 0;
                                lblAllianceButton.Text = m_sNPCFactionName;
                                m_lgAllianceButton.ShowLoadingState(false, factory);
                                m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionNPCFort"), factory);
                                eAssetType = GameStaticData.EAssetType.NPC;
                            }
                            break;
                        #endregion
                        #region case NPCCamp
                        case Frontend.View.Region.VisEntities.EEntityType.NPCCamp:
                            // Camp types without their own case keep an empty title and the NPC
                            // fort description.
                            string sTranslatedTitle = "";
                            int iIdMDItem = -1;
                            string sDescription = Localization.Translate("OutpostWindowDescriptionNPCFort");
                            switch ((SimulationShared.ECampType)m_Base.Type)
                            {
                                case SimulationShared.ECampType.GrindCamp:
                                    eEntityType = GameStaticData.ERegionObjectType.GrindCamp;
                                    sTranslatedTitle = Localization.Translate("GrindNPCCamp");
                                    sDescription = Localization.Translate("OutpostWindowDescriptionGrindNPCCamp");
                                    break;
                                case SimulationShared.ECampType.ProgressCamp:
                                    eEntityType = GameStaticData.ERegionObjectType.ProgressCamp;
                                    sTranslatedTitle = Localization.Translate("ProgressNPCCamp");
                                    sDescription = Localization.Translate("OutpostWindowDescriptionProgressNPCCamp");
                                    break;
                                case SimulationShared.ECampType.SpeedupCamp:
                                    eEntityType = GameStaticData.ERegionObjectType.SpeedupCamp;
                                    sTranslatedTitle = Localization.Translate("SpeedupNPCCamp");
                                    sDescription = Localization.Translate("OutpostWindowDescriptionSpeedupNPCCamp");
                                    break;
                                case SimulationShared.ECampType.BossCamp:
                                    eEntityType = GameStaticData.ERegionObjectType.BossCamp;
                                    sTranslatedTitle = Localization.Translate("BossCamp");
                                    sDescription = Localization.Translate("OutpostWindowDescriptionBossCamp");
                                    // Boss and item camps both show an item reward. Only boss
                                    // camps set bIsBossCamp, which changes the loot page and the
                                    // boss-camp switch.
                                    iIdMDItem = m_Base.IdMDItemLoot;
                                    swtShareWindow.CurrentIndex = 1;
                                    bIsBossCamp = true;
                                    break;
                                case SimulationShared.ECampType.ItemCamp:
                                    eEntityType = GameStaticData.ERegionObjectType.ItemCamp;
                                    sTranslatedTitle = Localization.Translate("ItemCamp");
                                    iIdMDItem = m_Base.IdMDItemLoot;
                                    swtShareWindow.CurrentIndex = 1;
                                    break;
                            }
                            // Boss camps use loot page 0 like forts and outposts, and every other
                            // camp type uses page 1. The loot list is rebuilt for all camp types.
                            swtLoot.CurrentIndex = bIsBossCamp ? 0 : 1;
                            UpdateLootDisplay();

                            // The reward panel is shown only for a positive item id. Camps without
                            // loot keep id -1.
                            swtReward.CurrentIndex = iIdMDItem > 0 ? 1 : 0;
                            if (iIdMDItem > 0)
                            {
                                GameStaticData.MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById(iIdMDItem);

                                int iXpReward;
                                if (mdItem.IsXP(out iXpReward))
                                {
                                    factory.Create<LabelProxy>(Name, "@lblRewardText").Text = iXpReward.ToString();           // Handling "XP_" ItemIds, these always return the id as display name, as they are virtual items with >= 400000
                                }
                                else
                                {
                                    factory.Create<LabelProxy>(Name, "@lblRewardText").Text = Frontend.MDExtensions.MDItemExtensions.GetTranslatedDisplayName(mdItem);
                                }

                                SwitchProxy swtItemRarity = factory.Create<SwitchProxy>(Name + "@swtItemRarity");
                                // Example: a rarity of 3 selects switch index 2.
                                swtItemRarity.CurrentIndex = (byte)mdItem.Rarity - 1;                                       // Rarity elements begin at index 0

                                LabelProxy lblItemOwnedCount = factory.Create<LabelProxy>(Name, "@lblItemOwnedCount");
                                lblItemOwnedCount.Text = Localization.TranslateFormat("You own X of this item", Application.Instance.PlayerInventory.GetAmountItemsById(iIdMDItem));

                                // Combat-category items get the inventory item layout under
                                // ".consumableRewardItem". OnInputDeviceUp matches that path
                                // segment, and OnSizeChanged tracks the widget's rectangle. Other
                                // items show only an icon.
                                bool bIsConsumableReward = mdItem.IsCategoryCombat;
                                SwitchProxy swtRewardType = factory.Create<SwitchProxy>(Name + "@swtRewardType");
                                swtRewardType.CurrentIndex = bIsConsumableReward ? 1 : 0;

                                if (bIsConsumableReward)
                                {
                                    Frontend.UI.Windows.Inventory.InventoryDisplayItem.UpdateLayout(factory, Name + ".consumableRewardItem", iIdMDItem);
                                }
                                else
                                {
                                    BitmapProxy imgUnlockImage = factory.Create<BitmapProxy>(Name + "@bmpUnlockImage");
                                    imgUnlockImage.Texture = Frontend.MDExtensions.MDItemExtensions.GetIconReference(mdItem);
                                }
                            }

                            if (Data.DataManager.GlobalCheatsEnabled == true
                            && Application.Instance.ShowNPCCampVariants)
                            {
                                m_lgWindowTitle.SetText(sTranslatedTitle + " Variant " + ((GameStaticData.ENPCCampUnitVariation)m_Base.NPCCampUnitVariation).ToString(), factory);
                            }
                            else
                            {
                                m_lgWindowTitle.SetText(sTranslatedTitle, factory);
                            }
                            swtAlliance.CurrentIndex = 0;
                            lblAllianceButton.Text = m_sNPCFactionName;
                            m_lgAllianceButton.ShowLoadingState(false, factory);
                            // Item camps get the countdown text from UpdateItemCampDescription,
                            // which queues its own update. OnUIUpdateTick keeps that text current.
                            if (eEntityType.HasValue && eEntityType.Value == GameStaticData.ERegionObjectType.ItemCamp)
                            {
                                UpdateItemCampDescription();
                            }
                            else
                            {
                                m_lgDescription.SetText(sDescription, factory);
                            }

                            break;
                        #endregion

                        #region case Outpost
                        case Frontend.View.Region.VisEntities.EEntityType.Outpost:
                            if (Data.DataManager.GlobalCheatsEnabled == true
                            && Application.Instance.ShowNPCCampVariants)
                            {
                                m_lgWindowTitle.SetText(Localization.TranslateFormat("XsOutpost", m_sNPCFactionName) + " Variant " + ((GameStaticData.ENPCCampUnitVariation)m_Base.NPCCampUnitVariation).ToString(), factory);
                            }
                            else
                            {
                                m_lgWindowTitle.SetText(Localization.TranslateFormat("XsOutpost", m_sNPCFactionName), factory);
                            }
                            swtAlliance.CurrentIndex = 0;
                            lblAllianceButton.Text = m_sNPCFactionName;
                            swtDescriptionKind.CurrentIndex = 0;
                            swtLoot.CurrentIndex = 0;
                            m_lgAllianceButton.ShowLoadingState(false, factory);
                            // The description depends on whether the base's grid position lies in
                            // alliance territory according to the view.
                            if (this.UI.View.IsAllianceTerritory(m_GridPosition))
                            {
                                m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionNPCOutpostMyTerritory"), factory);
                            }
                            else
                            {
                                m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionNPCOutpostOtherTerritory"), factory);
                            }
                            eAssetType = GameStaticData.EAssetType.NPC;
                            eEntityType = GameStaticData.ERegionObjectType.Outpost;
                            break;
                        #endregion
                    }

                    // BOSS CAMP "found" index
                    SwitchProxy swtBossCamp = factory.Create<SwitchProxy>(Name + "@swtBossCamp");
                    // Shows the boss-camp state only for boss camps. It is reset to 0 for every
                    // other type on each redraw.
                    swtBossCamp.CurrentIndex = bIsBossCamp ? 1 : 0;

                    // Attack Validation
                    double fTravelDurationSeconds = 0;
                    // Returns a flag set, so several validation results can hold at once. Only the
                    // alliance-range bit is checked below.
                    Frontend.DataExtensions.EPlayerAttackValidation eAttack = Frontend.DataExtensions.PlayerExtensions.CanAttackTarget(Frontend.Data.DataManager.OwnPlayer, m_Base, out fTravelDurationSeconds);

                    // Macro idea: 
                    // * Is the attack allowed first? => ENEMY attack is on us OR we are outside the ALLIANCE REGION
                    // * Player Base: Is an ongoing attack PER EVENT 0 ? If yes => Currently under attack
                    // * Server should push events if a base is gone. Or at least the player should do a regional refresh at all times

                    // "Alliance range" warning => you cant attack outside your alliance. Only wilderness is out of this rule atm
                    if ((eAttack & Frontend.DataExtensions.EPlayerAttackValidation.OutOfAllianceRange) != 0)
                    {
                        swtStateInfo.CurrentIndex = 1;
                        m_lgStatus.SetText(Localization.Translate("OutOfAllianceAttackRange"), factory);
                    }
                    else if (m_bUnderAttack == true)
                    {
                        swtStateInfo.CurrentIndex = 1;
                        if (m_bIsAttackerNameSet == true)
                        {
                            m_lgStatus.SetText(Localization.TranslateFormat("UnderAttackByX", m_sCurrentAttackerName), factory);
                        }
                        else
                        {
                            m_lgStatus.SetText(Localization.Translate("UnderAttack"), factory);
                        }
                    }
                    else
                    {
                        swtStateInfo.CurrentIndex = 0;
                    }

                    // HP Boost
                    double fBoostCurrent = new SimulationShared.ResourceInfoCapped(m_Base.DefenseBoostStep, m_Base.DefenseBoostBase, m_Base.DefenseBoostDelta, 7.205759403792794E+16, m_Base.DefenseBoostMin).GetValue(Data.DataManager.GetCurrentServerStep());

                    SwitchProxy SwtBoostInfoAvailiable = factory.Create<SwitchProxy>(Name + "@swtHPBoost");
                    if (fBoostCurrent > 0)
                    {
                        SwitchProxy SwtBoostDeclining = factory.Create<SwitchProxy>(Name + "@swtDecliningBoost");
                        LabelProxy lblHPBoost = factory.Create<LabelProxy>(Name + ".grpHPBoost@lblHPBoost");

                        SwtBoostInfoAvailiable.CurrentIndex = 0;
                        lblHPBoost.Text = Localization.TranslateFormat("PlusXHPBoost", Frontend.UI.Util.Numbers.Format(fBoostCurrent));
                        // The declining label appears only while the boost is above its minimum.
                        // Example: a current boost of 25 with minimum 10 shows "10%". A current
                        // boost of 10 with minimum 10 hides it.
                        if (m_Base.DefenseBoostMin < fBoostCurrent)
                        {
                            LabelProxy lblDecliningBoost = factory.Create<LabelProxy>(Name + ".swtDecliningBoost@lblDecliningBoost");
                            SwtBoostDeclining.CurrentIndex = 0;
                            lblDecliningBoost.Text = string.Format("{0}%", Frontend.UI.Util.Numbers.Format(m_Base.DefenseBoostMin));
                        }
                        else
                        {
                            SwtBoostDeclining.CurrentIndex = 1;
                        }
                    }
                    else
                    {
                        SwtBoostInfoAvailiable.CurrentIndex = 1;
                    }

                    // Buttons
                    btnGoHere.Enabled = !bViewerHasOutgoingAttack;
                    btnSupport.Enabled = !bViewerHasOutgoingAttack;
                    // Support can be requested for alliance-owned bases and for bases with no
                    // owning player, but not for a base owned by a player without an alliance.
                    if (m_Base.OwnerAllianceId > 0 || m_Base.OwnerPlayerId <= 0)     // Enemy or standard NPC
                    {
                        btnRequestSupport.Enabled = !bViewerHasOutgoingAttack;
                    }
                    else
                    {
                        btnRequestSupport.Enabled = false;                          // We cant request support for our own non-capped base
                    }

                    // Mesh
                    MeshProxy mshBaseInformationAsset = factory.Create<MeshProxy>(Name + "@mshOutpostInformationAsset");
                    if (eEntityType.HasValue)
                    {
                        // The mesh is chosen by object type and base level with EAssetType.None.
                        // The faction colour is applied separately from eAssetType.
                        GameStaticData.MDMeshInfo mdMesh = GameStaticData.MDMain.Instance.Region.Objects.GetByKey(eEntityType.Value).GetUIMesh(m_Base.Level, GameStaticData.EAssetType.None);
                        if (mdMesh != null && !string.IsNullOrWhiteSpace(mdMesh.FileName))
                        {
                            m_lgMesh.ShowLoadingState(false, factory);
                            mshBaseInformationAsset.Path = mdMesh.FileName;
                            mshBaseInformationAsset.EffectSetPath = mdMesh.EffectSet;

                            if(eAssetType.HasValue)
                            {
                                mshBaseInformationAsset.FactionColor = Frontend.UI.Util.NUIColors.ConvertAssetTypeToColor(eAssetType.Value);
                            }

                            // Only meshes with a skeleton get a skeleton path and the idle
                            // animation.
                            if (!string.IsNullOrEmpty(mdMesh.SkeletonFileName))
                            {
                                mshBaseInformationAsset.SkeletonPath = mdMesh.SkeletonFileName;
                                mshBaseInformationAsset.Animation = "idle_v00";
                            }
                        }
                    }
                }
            });

            // Runs after this update has been queued, so during FTUE the unlock state decides the
            // button enabled flags.
            TryCheckUIUnlocks();
        }
        /// <summary>
        /// Rebuilds the loot list in two passes. The children are set first so each "icnlbl{key}"
        /// entry exists, then labels and icons are addressed through that path. Amounts are floored
        /// when formatted, and null loot data leaves the list empty.
        /// </summary>
        private void UpdateLootDisplay()
        {
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                // ADD ALL LOOT ELEMENTS
                ListBoxProxy lstResources = _factory.Create<ListBoxProxy>(Name + "@lstResources");
                List<ListBoxChild> lstChildren = new List<ListBoxChild>();
                if (m_dCurrentLootData != null)
                {
                    foreach (KeyValuePair<GameStaticData.EResourceType, long> _lootInfo in m_dCurrentLootData)
                    {
                        ListBoxChild lbc = new ListBoxChild("IconLabelLightShadow", string.Format("icnlbl{0}", _lootInfo.Key));
                        lstChildren.Add(lbc);
                    }
                }
                lstResources.Children = lstChildren;

                // UPDATE ALL LOOT ELEMENTS
                if (m_dCurrentLootData != null)
                {
                    foreach (KeyValuePair<GameStaticData.EResourceType, long> _lootInfo in m_dCurrentLootData)
                    {
                        LabelProxy lblAmount = _factory.Create<LabelProxy>(string.Format("{0}.lstResources.icnlbl{1}@lblText", Name, _lootInfo.Key));
                        lblAmount.Text = Frontend.UI.Util.Numbers.Format(_lootInfo.Value, Frontend.UI.Util.Numbers.ERoundingMode.Floor);
                        BitmapProxy icnResource = _factory.Create<BitmapProxy>(string.Format("{0}.lstResources.icnlbl{1}@imgIcon", Name, _lootInfo.Key));
                        icnResource.Texture = GameStaticData.MDResourceType.GetIcon(_lootInfo.Key);
                    }
                }
            });
        }

        /// <summary>
        /// Receives the owner's player state for a player-owned fort. Replies are ignored while
        /// closed, and a null player leaves the labels as they were. The title, alliance label and
        /// description depend on alliance ownership, player ownership or neither, and the Fort mesh
        /// is recoloured by ownership.
        /// </summary>
        void OnGetPlayersState(GameState.IPlayer _playerData)
        {
            if (IsOpen == false)
            {
                return;
            }
            m_Player = _playerData;
            if (_playerData != null)
            {
                GameStaticData.EAssetType? eAssetType = null;

                NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    LabelProxy lblOwnerButton = factory.Create<LabelProxy>(Name + "@lblOwnerButton");
                    LabelProxy lblAllianceButton = factory.Create<LabelProxy>(Name + "@lblAllianceButton");
                    // Alliance-owned fort. The viewer's own alliance gets Alliance1. Any other
                    // alliance starts as Alliance2 and is narrowed to NAP, Enemy or Allied by the
                    // viewer's alliance relations. Alliance2 stays when the viewer has no alliance
                    // or the relation is none of those.
                    if (m_Base.OwnerAllianceId > 0)
                    {
                        m_lgWindowTitle.SetText(Localization.TranslateFormat("XsFort", _playerData.AllianceName), factory);

                        lblAllianceButton.Text = _playerData.AllianceName ?? "";
                        m_lgAllianceButton.ShowLoadingState(false, factory);
                        if (m_Base.OwnerAllianceId == Data.DataManager.OwnPlayer.AllianceId)
                        {
                            m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionConqByAllianceMember"), factory);
                            eAssetType = GameStaticData.EAssetType.Alliance1;
                        }
                        else
                        {
                            eAssetType = GameStaticData.EAssetType.Alliance2;

                            GameState.IAlliance alliance = Frontend.DataExtensions.PlayerExtensions.GetAlliance(Data.DataManager.OwnPlayer);
                            if (alliance != null)
                            {
                                switch (Frontend.DataExtensions.AllianceExtensions.GetAllianceRelation(alliance, m_Base.OwnerAllianceId))
                                {
                                    case Frontend.DataExtensions.EAllianceRelation.NAP:
                                        eAssetType = GameStaticData.EAssetType.NAP;
                                        break;
                                    case Frontend.DataExtensions.EAllianceRelation.Enemy:
                                        eAssetType = GameStaticData.EAssetType.EnemyAlliance;
                                        break;
                                    case Frontend.DataExtensions.EAllianceRelation.Allied:
                                        eAssetType = GameStaticData.EAssetType.AlliedAlliance;
                                        break;
                                }
                            }

                            m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionConqByEnemy"), factory);
                        }
                    }
                    else if (m_Base.OwnerPlayerId > 0)
                    {
                        // This should never be shown, as the frontend cannot attack bases without an owning alliance.
                        // Still we handle this for future gameplay changes
                        if (_playerData.AllianceId > 0)
                        {
                            m_lgWindowTitle.SetText(Localization.TranslateFormat("XsFort", _playerData.AllianceName), factory);
                        }
                        else
                        {
                            m_lgWindowTitle.SetText(Localization.TranslateFormat("XsFort", _playerData.Name), factory);
                        }
                        lblAllianceButton.Text = _playerData.Name ?? "";
                        m_lgAllianceButton.ShowLoadingState(false, factory);
                        // Matched by player id, because no owning alliance is set in this branch.
                        if (m_Base.OwnerPlayerId == Data.DataManager.OwnPlayer.PlayerId)
                        {
                            m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionConqByAllianceMember"), factory);
                            eAssetType = GameStaticData.EAssetType.Player1;
                        }
                        else
                        {
                            m_lgDescription.SetText(Localization.Translate("OutpostWindowDescriptionConqByEnemy"), factory);
                            eAssetType = GameStaticData.EAssetType.Player2;
                        }
                    }
                    else
                    {
                        // NPC Owned
                        m_lgWindowTitle.SetText(Localization.TranslateFormat("XsFort", _playerData.Name), factory);           // Standard
                        eAssetType = GameStaticData.EAssetType.NPC;
                    }
                    // The owner button always shows the player name, with an empty string when it
                    // is null.
                    lblOwnerButton.Text = _playerData.Name ?? "";
                    m_lgOwnerButton.ShowLoadingState(false, factory);

                    // Update eAssetType and thus the Fort Icon to their appropriate colors.
                    MeshProxy mshBaseInformationAsset = factory.Create<MeshProxy>(Name + "@mshOutpostInformationAsset");
                    if (eAssetType.HasValue)
                    {
                        // Only forts request owner state, so the Fort mesh is used regardless of
                        // m_eEntityType. Every branch above sets eAssetType, so the colour is
                        // always applied.
                        GameStaticData.MDMeshInfo mdMesh = GameStaticData.MDMain.Instance.Region.Objects.GetByKey(GameStaticData.ERegionObjectType.Fort).GetUIMesh(m_Base.Level, GameStaticData.EAssetType.None);
                        if (mdMesh != null && !string.IsNullOrWhiteSpace(mdMesh.FileName))
                        {
                            m_lgMesh.ShowLoadingState(false, factory);
                            mshBaseInformationAsset.Path = mdMesh.FileName;
                            mshBaseInformationAsset.EffectSetPath = mdMesh.EffectSet;
                            if (eAssetType.HasValue)
                            {
                                mshBaseInformationAsset.FactionColor = Frontend.UI.Util.NUIColors.ConvertAssetTypeToColor(eAssetType.Value);
                            }
                            if (!string.IsNullOrEmpty(mdMesh.SkeletonFileName))
                            {
                                mshBaseInformationAsset.SkeletonPath = mdMesh.SkeletonFileName;
                                mshBaseInformationAsset.Animation = "idle_v00";
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Follows the same steps as the btnBack click. The callback runs after the window has
        /// closed and is cleared, so it fires at most once.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            ReleaseEntityAndRequests();
            Close(false);
            if (m_BackBtnCallback != null)
            {
                m_BackBtnCallback();
                m_BackBtnCallback = null;
            }
        }

        /// <summary>
        /// Both handlers are built first and used only by the GoHere and Share branches, which
        /// check again that the base exists before acting. The other branches act on the window's
        /// current state.
        /// </summary>
        void OnButtonClicked(EventProperties _eventProperties)
        {
            GameState.GameStateAccess.GetNPCBasesResult goHereHandler = delegate(GameState.INPCBase _baseData)
            {
                if (_baseData != null && _baseData.Id > 0)
                {
                    // Exists
                    Application app = Application.Instance;
                    // Outside the region view it switches there with the stored grid position.
                    // Inside the region view it only refocuses. The combat report window is closed
                    // too if it is open.
                    if (app.CurrentViewType != Frontend.View.EViewType.Region)
                    {
                        Application.Instance.SwitchToView(Frontend.View.EViewType.Region, new Frontend.View.RegionViewParameter(m_GridPosition), null, null);
                    }
                    else
                    {
                        UI.View.FocusGridPosition(m_GridPosition);
                    }
                    Close();
                    if (app.MainUI.CombatReportWindow.IsOpen == true)
                    {
                        app.MainUI.CombatReportWindow.Close();
                    }
                }
                else
                {
                    // Does no longer exist!
                    m_bBaseNoLongerExists = true;
                    NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
                            ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
                            btnGoHere.Enabled = false;
                            btnShareWindow.Enabled = false;
                        });

                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("GoHereFailedBecauseTargetDestroyed"), "CodeRed");
                }
            };

            GameState.GameStateAccess.GetNPCBasesResult shareHandler = delegate(GameState.INPCBase _baseData)
            {
                if (_baseData != null && _baseData.Id > 0)
                {
                    // Exists
                    MessengerFrontend.MessengerWindow messenger = Application.Instance.Messenger;
                    // Only a positive channel id sends the link message. The window closes right
                    // after the command is issued, without waiting for the reply. An
                    // InvalidArguments reply shows an error text.
                    messenger.OpenChannelSelection(delegate(long _channelId)
                        {
                            if (_channelId > 0)
                            {
                                Data.DataManager.GameStateCommand(delegate(System.AsyncCallback _callback)
                                    {
                                        Data.DataManager.GameStateChannel.BeginCreateLinkMessageNpcBase(_channelId, m_Base.Id, _callback, null);
                                    }, delegate(System.IAsyncResult _result)
                                    {
                                        SimulationShared.ESimulationErrorCode result = (SimulationShared.ESimulationErrorCode)Data.DataManager.GameStateChannel.EndCreateLinkMessageNpcBase(_result);
                                        if (result == SimulationShared.ESimulationErrorCode.InvalidArguments)
                                        {
                                            Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorNPCInvalid"), "CodeRed");
                                        }
                                    });

                                Close();
                            }
                        });
                }
                else
                {
                    // Does no longer exist!
                    m_bBaseNoLongerExists = true;
                    NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            ButtonProxy btnShareWindow = factory.Create<ButtonProxy>(Name + "@btnShareWindow");
                            ButtonProxy btnGoHere = factory.Create<ButtonProxy>(Name + "@btnGoHere");
                            btnShareWindow.Enabled = false;
                            btnGoHere.Enabled = false;
                        });

                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("ShareWindowFailedBecauseTargetDestroyed"), "CodeRed");
                }
            };

            // VALIDATION
            if (_eventProperties.SourceName == "btnClose")
            {
                Close();
            }
            else if (_eventProperties.SourceName == "btnBack")
            {
                // Deregisters, releases the entity and requests, closes, then runs the back
                // callback once and clears it.
                Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                ReleaseEntityAndRequests();
                Close(false);
                if (m_BackBtnCallback != null)
                {
                    m_BackBtnCallback();
                    m_BackBtnCallback = null;
                }
            }
            else if (_eventProperties.SourceName == "btnOwner")
            {
                // Only bases with an owning player open that player's base information. The window
                // closes without running the parameterless Close, so m_Base is not cleared.
                if (m_Base != null && m_Base.OwnerPlayerId > 0)
                {
                    Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                    ReleaseEntityAndRequests();
                    Close(false);
                    Application.Instance.RegionView.UI.OpenBaseInformationFromPlayer(m_Base.OwnerPlayerId, null);
                }
            }
            else if (_eventProperties.SourceName == "btnAlliance")
            {
                // Closes without releasing the entity or requests. The alliance window's callback
                // reopens this window through Open(long) for the same base, which gives it no back
                // callback. m_Base.Id is still readable there because Close(false) does not clear
                // m_Base.
                if (m_Base != null && m_Base.OwnerAllianceId > 0)
                {
                    Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
                    Close(false);
                    Application.Instance.MainUI.OpenAllianceInformationWindow(m_Base.OwnerAllianceId, (bIsPlayerInAlliance) =>
                    {
                        if (m_BackBtnCallback == null)
                        {
                            Open(m_Base.Id);
                        }
                        else
                        {
                            Open(m_Base.Id);
                        }
                    });
                }
            }
            else if (_eventProperties.SourceName == "btnGoHere")
            {
                // Validate base still exists
                GameState.GameStateAccess.GetNPCBasesState(m_Base.Id, false, goHereHandler);
            }
            else if (_eventProperties.SourceName == "btnShareWindow")
            {
                // Validate base still exists
                GameState.GameStateAccess.GetNPCBasesState(m_Base.Id, false, shareHandler);
            }
            else if (_eventProperties.SourceName == "btnHPBoostInfo")
            {
                // We can assume the infos are set here, otherwise user input does not evaluate this event
                // Server side this object is already advanced, as the defense boosts are added asssuming attacks are on time
                double boost = new SimulationShared.ResourceInfoCapped(m_Base.DefenseBoostStep, m_Base.DefenseBoostBase, m_Base.DefenseBoostDelta, 7.205759403792794E+16, m_Base.DefenseBoostMin).GetValue(Data.DataManager.GetCurrentServerStep());
                Application.Instance.MainUI.OpenHPBoostToolTip((int)Math.Round(boost), (int)Math.Round(m_Base.DefenseBoostMin), true);
            }
            else if (_eventProperties.SourceName == "btnUnlockTooltip")
            {
                var buttonData = (ButtonEventData)_eventProperties.Data;

                // The offset from the main window's centre to the click point positions the
                // tooltip near the pressed button.
                var dx = buttonData.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
                var dy = buttonData.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;

                Application.Instance.MainUI.ShowConsumableItemTooltip(m_Base.IdMDItemLoot, dx, dy);
            }
        }

        /// <summary>
        /// During FTUE, a disabled button that is still locked shows the not-unlocked message and
        /// stops. Otherwise GoHere and Share explain that the base is gone, but only after an
        /// existence check has failed.
        /// </summary>
        void OnDisabledButtonClicked(EventProperties _eventProperties)
        {
            if (Frontend.DataExtensions.PlayerExtensions.HasFTUECompleted(Data.DataManager.OwnPlayer) == false)
            {
                GameStaticData.EUIUnlockableComponents eButtonType = GameStaticData.EUIUnlockableComponents.None;
                if (m_dUnlockableButtons.TryGetValue(_eventProperties.SourceName, out eButtonType))
                {
                    if (Frontend.DataExtensions.PlayerExtensions.HasFTUEComponentUnlocked(Data.DataManager.OwnPlayer, eButtonType) == false)
                    {
                        Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
                        return;
                    }
                }
            }

            if (_eventProperties.SourceName == "btnGoHere" && m_bBaseNoLongerExists)
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("GoHereFailedBecauseTargetDestroyed"), "CodeRed");
            }
            else if (_eventProperties.SourceName == "btnShareWindow" && m_bBaseNoLongerExists)
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("ShareWindowFailedBecauseTargetDestroyed"), "CodeRed");
            }
        }

        void OnInputDeviceUp(EventProperties _eventProperties)
        {
            // Only input on controls inside the consumable reward widget's path opens the item
            // tooltip.
            if (_eventProperties.SourcePath.Contains(".consumableRewardItem."))
            {
                // Determine approximate center position
                var dx = m_RectConsumableRewardItem.Center.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
                var dy = m_RectConsumableRewardItem.TopLeft.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;

                Application.Instance.MainUI.ShowConsumableItemTooltip(m_Base.IdMDItemLoot, dx, dy);
            }
        }

        void OnSizeChanged(EventProperties _eventProperties)
        {
            // Only resize events from the inventory item widget update the rectangle. Its local
            // bounds are mapped to screen space with the node-to-screen matrix.
            if (_eventProperties.SourceName == "InventoryDisplayItem")
            {
                WindowSizeEventData sizeEventData = (WindowSizeEventData)_eventProperties.Data;

                m_RectConsumableRewardItem = Matrix3x2.TransformRect(sizeEventData.NodeToScreenMatrix, sizeEventData.BoundingRectLocal);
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
