/*
 * Loads the base being viewed, whether a player base or an NPC base, and keeps its scene and UI
 * current. OnBaseDataLoaded refreshes the cached base reference, fills in the info windows, and
 * starts up to three server commands (owner state, target info, support info), each held in a
 * field. When the support-info callback arrives, CheckViewLoadingFinished waits until every stored
 * command is null or completed. It then rebuilds or updates the visual objects, runs the
 * mode-specific activation and subscribes OnBaseChanged to the base. OnNextFrame and
 * OnUIUpdateTick then keep the shadows, clouds, buildings, progress bars, fuel-rod button and
 * support units current while the base is shown.
 */
using System;
using System.Drawing;
using System.Linq;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Sound;
using Frontend.UI;
using Frontend.View.Base;
using Frontend.View.Base.ViewModes;
using Frontend.View.Base.VisEntities;
using GameStateServer;
using GameStaticData;
using SyraLin.Input;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Scene;
using SyraLin.Sound;
using Messenger.Shared;
using SimulationShared;
using SimulationShared.Combat;
using SimulationShared.Support;
using ETargetType = SimulationShared.Combat.CombatSetup.ETargetType;

namespace Frontend.View
{
    public partial class BaseView : ViewEx<ViewMode<Base.ViewModes.EModeType, BaseView>, Base.ViewModes.EModeType, BaseView> ,
        IAchievementDataProviderCurrentViewMode ,IAchievementDataProviderBaseCurrentSelection ,
        IAchievementDataProviderCombatPointsState ,IAchievementDataProviderBaseResearchState ,
        IAchievementDataProviderBaseFuelRodCount ,IAchievementDataProviderBaseFuelRodUseCount ,
        IAchievementDataProviderPlayerHasResources ,IAchievementDataProviderPlayerHasItem
    {
        #region methods

        /// <summary>
        /// Each server command is cancelled and replaced before it is sent again, so at most one
        /// request of each kind is in flight. CheckViewLoadingFinished reads the same three fields
        /// to decide whether loading is done.
        /// </summary>
        void OnBaseDataLoaded ()
        {
            // When the Version flag is set, loading goes through LoadBaseDataCached and none of
            // the steps below run.
            if (Version.UseOldVersion)
            {
                LoadBaseDataCached();
                return;
            }

            // Reset first so a boost warning from the previously viewed base cannot carry over. It
            // is set again only for a non-friendly target whose boost is above zero, and
            // CheckViewLoadingFinished consumes it once the objects exist.
            m_iShowUIDefBoostWarningValueOnBaseCreated = 0;
            double fBoostInfo = 0;

            if ( CurrentBaseType == ETargetType.PlayerBase )
            {
                GameState.IBase base_new;
                base_new = Data.DataManager.World.GetBases( m_iCurrentBaseId );
                // The reference is swapped only when the world returns a different, non-null
                // instance, so a null lookup keeps the previous m_Base. The old instance's
                // OnChange handler is detached here, and the new one is subscribed only when
                // loading finishes.
                if ( base_new != null && ( object ) base_new != ( object ) m_Base )
                {
                    if ( m_Base != null )
                    {
                        m_Base.OnChange -= OnBaseChanged;
                    }
                    m_Base = base_new;
                }
                if(m_Base != null)
                {
                    // Viewing any base other than the own main base counts as scouting its owner,
                    // so it is recorded as a recent interaction.
                    if ( Data.DataManager.OwnPlayer.MainBase != m_Base.Id )
                    {
                        Application.Instance.Messenger.AddRecentInteraction ( m_Base.PlayerId, EInteractionType.HasScoutedPlayer );

                        // The owner is searched for in the world's player list. If the owner is
                        // absent, the else branch asks the server for the owner's state instead of
                        // filling the windows.
                        GameState.IPlayer _owner_player = Data.DataManager.World.AllPlayers.FirstOrDefault(_player => _player.PlayerId == m_Base.PlayerId);
                        if( _owner_player != null ) {
                            bool is_friendly = Data.DataManager.OwnPlayer.IsTargetConsideredFriendly(_owner_player.AllianceId);
                            // The boost is evaluated at the current server step. For a
                            // non-friendly owner, a value of 12.6 yields a stored warning of 13,
                            // while 12.5 yields 12, because Math.Round rounds midpoints to even by
                            // default.
                            fBoostInfo = m_Base.GetDefenseBoostInfo().GetValue( Data.DataManager.GetCurrentServerStep() );
                            UI.OpenCombatInfoWindow(m_Base.Id, _owner_player.Name, m_Base.PlayerHqLevel, fBoostInfo, m_Base.DefenseBoostMin, CurrentBaseType, m_Base.IsProtected, m_Base.ProtectionEndStep, is_friendly );
                            // The main UI gets the same defender data, with the boost evaluated
                            // again through a second GetDefenseBoostInfo call rather than taken
                            // from fBoostInfo.
                            Application.Instance.MainUI.UpdateDefender(_owner_player.Name, _owner_player.AllianceName, (short)m_Base.PlayerHqLevel, m_Base.GetDefenseBoostInfo().GetValue( Data.DataManager.GetCurrentServerStep() ), m_Base.DefenseBoostMin, m_Base.IsProtected, m_Base.ProtectionEndStep);

                            if (fBoostInfo > 0 && !is_friendly) {
                                m_iShowUIDefBoostWarningValueOnBaseCreated = (int)Math.Round(fBoostInfo);
                            }
                        }
                        else {
                            //base is either still in "other alliance" or is already in "own alliance"

                            /* temp request player allianceid if its an invalid base */
                            if(m_CommandGetPlayersState != null) {
                                m_CommandGetPlayersState.Cancel();
                                m_CommandGetPlayersState = null;
                            }

                            // The callback clears the field first, so a later
                            // CheckViewLoadingFinished no longer sees this request as pending.
                            m_CommandGetPlayersState = GameState.GameStateAccess.GetPlayersState( m_Base.PlayerId, false, ( result ) =>
                                {
                                    m_CommandGetPlayersState = null;

                                    // If the server has no data for the owner, the cached base is
                                    // stale and the view leaves for the region map.
                                    // (GetPlayersState hands null when the server has no data.)
                                    if ( result == null )
                                    {
                                        //allow switching from invalid cache entry
                                        Application.Instance.SwitchToView ( EViewType.Region, null, null, null );
                                    }
                                    else
                                    {
                                        // A non-OK result only logs and returns, and the view
                                        // stays as it is.
                                        if ( result.CommandResult != (int)GameStateServer.ECommandResult.CommandResult_Ok )
                                        {
                                            LogManager.Log ( "QueryRegiontarget cancelled, retrying..." );
                                            return;
                                        }

                                        // The owner now belongs to the own alliance, so the cached
                                        // base is treated as outdated. The view leaves for the
                                        // region map and hands the base id to
                                        // FlocController.SetupForInvalidBase.
                                        if ( result.AllianceId == Data.DataManager.OwnPlayer.AllianceId )
                                        {
                                            // by the time we are here our alliance state finally has catched up but the building might already be alliance2, refresh then
                                            Application.Instance.SwitchToView ( EViewType.Region, null, null, null );
                                            Frontend.View.Base.FlocController.SetupForInvalidBase ( Data.DataManager.World, m_iCurrentBaseId );
                                            return;
                                        }
                                    }
                                } );
                        }
                    }

                    // Aspects, requirements and the main window are refreshed before the terrain
                    // fields below are rebuilt from m_Base.
                    ComputeAspects(/* _bCheckBaseTerrainLevel = */ false);
                    m_iCurrentBasePosition = m_Base.Position;
                    // Terrain, terrain level and SupportHelper all come from this base's raw data,
                    // seed and level. OnGetSupportInfoBaseDataLoaded rebuilds the same three from
                    // the same source.
                    m_BaseTerrain = new BaseTerrain( m_Base.TerrainRawData );
                    m_BaseTerrainLevel = m_Base.TerrainLevel;
                    m_aSupportUnits = m_Base.AllSupportUnits.Select(s => new SupportUnit(s)).ToList();
                    m_SupportHelper = new SupportHelper( m_Base.Seed, m_BaseTerrain, m_BaseTerrainLevel );
                    // The dictionary is keyed by base id, so each viewed base keeps its own last
                    // incoming launch step for CheckSuperWeaponImpactIncoming.
                    m_SuperWeaponLastIncomingLaunchedStep[ m_Base.Id ] = m_Base.SuperWeaponLastIncomingLaunchedStep;
                }
            }
            else if ( CurrentBaseType == ETargetType.NPCBase )
            {
                GameState.INPCBase npc_base_new;
                npc_base_new = Data.DataManager.World.GetNPCBases ( m_iCurrentBaseId );
                // Unlike the player branch, a null lookup also replaces m_NpcBase, so the cached
                // NPC base is cleared when the world no longer has it.
                if ( (object) npc_base_new != (object) m_NpcBase )
                {
                    if ( m_NpcBase != null )
                    {
                        m_NpcBase.OnChange -= OnBaseChanged;
                    }
                    m_NpcBase = npc_base_new;
                }
                m_bNPCUpToDate = true;
                if ( m_NpcBase != null )
                {
                    string display_name = null;

                    // The own fort name is used only when the owner id is positive and matches the
                    // own player id. Any other NPC base uses its translated display name.
                    if ( m_NpcBase.OwnerPlayerId > 0 && m_NpcBase.OwnerPlayerId == Data.DataManager.OwnPlayer.PlayerId )
                        display_name = Localization.TranslateFormat ( "XsFort", Data.DataManager.OwnPlayer.Name );
                    else
                        display_name = m_NpcBase.GetTranslatedDisplayName();

                    // The NPC boost is built from the base's own step, base value, delta and
                    // minimum with a fixed cap, and then evaluated at the current server step.
                    fBoostInfo = new ResourceInfoCapped( m_NpcBase.DefenseBoostStep, m_NpcBase.DefenseBoostBase, 
                        m_NpcBase.DefenseBoostDelta, 72057594037927936.0, m_NpcBase.DefenseBoostMin ).GetValue( Data.DataManager.GetCurrentServerStep() );

                    bool bFriendly;
                    // A base owned by the own player is always friendly. Otherwise friendliness
                    // follows the owner's alliance.
                    if ( m_NpcBase.OwnerPlayerId == Data.DataManager.OwnPlayer.PlayerId )
                        bFriendly = true;
                    else
                        bFriendly = Data.DataManager.OwnPlayer.IsTargetConsideredFriendly(m_NpcBase.OwnerAllianceId);

                    // NPC bases are shown without protection (false and step 0) and with no
                    // alliance name in the main UI.
                    UI.OpenCombatInfoWindow(m_NpcBase.Id, display_name, m_NpcBase.Level, fBoostInfo, m_NpcBase.DefenseBoostMin, CurrentBaseType, false, 0, bFriendly );
                    Application.Instance.MainUI.UpdateDefender(display_name, "", (short) m_NpcBase.Level, fBoostInfo, m_NpcBase.DefenseBoostMin, false, 0);

                    if (fBoostInfo > 0 && !bFriendly) {
                        m_iShowUIDefBoostWarningValueOnBaseCreated = (int)Math.Round(fBoostInfo);
                    }

                    // NPC terrain is always built at level 1, the same value
                    // OnGetSupportInfoBaseDataLoaded uses.
                    m_BaseTerrainLevel = 1;
                    m_BaseTerrain = new BaseTerrain( m_NpcBase.TerrainRawData );
                    m_aSupportUnits = m_NpcBase.AllIncomingSupportUnits.Select( s => new SupportUnit( s )).ToList();
                    m_SupportHelper = new SupportHelper( m_NpcBase.Seed, m_BaseTerrain, 1 );
                    m_SuperWeaponLastIncomingLaunchedStep[ m_NpcBase.Id ] = m_NpcBase.SuperWeaponLastIncomingLaunchedStep;
                }
            }


            // The following steps apply only when the viewed base is not the own base.
            if ( !IsOwnPlayerBase )
            {
                if ( Mode != EBaseViewMode.VisitBase )
                {
                    // The NPC base is preferred unless the current type is PlayerBase. The type
                    // check keeps an NPC base cached from an earlier visit from being shown while
                    // a player base is viewed. If the NPC case does not apply, m_Base is used.
                    if ( m_NpcBase != null
                        && CurrentBaseType != ETargetType.PlayerBase)
                        UI.LootOverviewWindow.Open( m_NpcBase, true );
                    
                    else if ( m_Base != null )
                        UI.LootOverviewWindow.Open ( m_Base, true );
                }

                if ( m_CommandGetTargetInfo != null )
                {
                    m_CommandGetTargetInfo.Cancel ();
                    m_CommandGetTargetInfo = null;
                }

                // In the callback, a non-zero result is ignored. A player base whose owner id
                // comes back as 0 is gone, so its objects are cleared, all windows close and the
                // view returns to the region map.
                m_CommandGetTargetInfo = Data.DataManager.OwnPlayer.GetTargetInfo( m_iCurrentBaseId, CurrentBaseType, ( targetinfo_result =>
                {
                    m_CommandGetTargetInfo = null;

                    if ( targetinfo_result.CommandResult != 0 )
                    {
                       return;
                    }
                    // A player base without an owner is gone from the region.
                    else if ( CurrentBaseType == ETargetType.PlayerBase && targetinfo_result.OwnerPlayerId == 0 )
                    {
                        ClearBaseObjects();
                        UI.CloseAll ();
                        Application.Instance.SwitchToView ( EViewType.Region );
                        return;
                    }
                } ) );

                // These bars and icons belong to the own base only; OnUIUpdateTick reopens them
                // only when IsOwnPlayerBase holds.
                UI.CloseUnitLevelUpProgressBar ( ELevelUpResearchType.Defense );
                UI.CloseUnitLevelUpProgressBar ( ELevelUpResearchType.Offense );
                UI.CloseAllBuildingCollectResourceIcons();
                UI.CloseAllBuildingCollectResourceFloatingTextWindows();
            }
            else
            {
                UI.LootOverviewWindow.Close();
            }

            // Cleared so that no support result from the previous base is used before the new one
            // arrives.
            m_CurrentSupportResult = null;

            // For a player base the request goes through m_Base. Otherwise a cached NPC base is
            // used, and both requests report to the same callback.
            if (m_Base != null && CurrentBaseType == ETargetType.PlayerBase)
            {
                if (m_CommandGetSupportInfo != null)
                {
                    m_CommandGetSupportInfo.Cancel();
                    m_CommandGetSupportInfo = null;
                }
                m_CommandGetSupportInfo =
                    m_Base.GetSupportInfo (m_Base.Id, (byte)CurrentBaseType, OnGetSupportInfoBaseDataLoaded );
            }
            else if (m_NpcBase != null)
            {
                if (m_CommandGetSupportInfo != null)
                {
                    m_CommandGetSupportInfo.Cancel();
                    m_CommandGetSupportInfo = null;
                }

                m_CommandGetSupportInfo =
                    m_NpcBase.GetSupportInfo (m_NpcBase.Id, (byte)CurrentBaseType, OnGetSupportInfoBaseDataLoaded );
            }


            // Building indicators are shown at once, before the pending commands finish.
            ShowBuildingIndicators();
        }

        /// <summary>
        /// The result is stored even when it failed. Terrain and SupportHelper are rebuilt from the
        /// current base in the same way as in OnBaseDataLoaded. A failed result sends the view to
        /// the region map, yet the loading check still runs afterwards.
        /// </summary>
        void OnGetSupportInfoBaseDataLoaded ( SupportInfoResult _supportResult )
        {
            m_CurrentSupportResult = _supportResult;

            if ( CurrentBaseType == ETargetType.PlayerBase)
            {
                m_BaseTerrain = new BaseTerrain( m_Base.TerrainRawData );
                m_BaseTerrainLevel = m_Base.TerrainLevel;
                m_SupportHelper = new SupportHelper( m_Base.Seed, m_BaseTerrain, m_BaseTerrainLevel );
            }
            else
            {
                m_BaseTerrainLevel = 1;
                m_BaseTerrain = new BaseTerrain( m_NpcBase.TerrainRawData );
                m_SupportHelper = new SupportHelper( m_NpcBase.Seed, m_BaseTerrain, 1 );
            }

            if ( _supportResult.CommandResult != (int)ECommandResult.CommandResult_Ok)
            {
                Application.Instance.SwitchToView ( EViewType.Region, null, null, null );
            }

            // Within this file, this callback is what triggers the final loading check; the other
            // two callbacks only clear their own fields.
            CheckViewLoadingFinished();
        }

        /// <summary>
        /// Nothing happens until every stored command is either null or completed, so an earlier
        /// call that finds one still pending does nothing.
        /// </summary>
        void CheckViewLoadingFinished()
        {
            if ( ( m_CommandGetSupportInfo == null || m_CommandGetSupportInfo.IsCompleted ) &&
                ( m_CommandGetPlayersState == null || m_CommandGetPlayersState.IsCompleted ) &&
                ( m_CommandGetTargetInfo == null || m_CommandGetTargetInfo.IsCompleted ) )
            {

                // These defaults stay in place for base types other than PlayerBase and NPCBase,
                // since only those two cases overwrite them.
                EAssetType new_asset_type = EAssetType.Alliance2;
                uint new_base_pos = int.MaxValue;

                switch ( CurrentBaseType )
                {
                    case ETargetType.PlayerBase:

                        // UI meshes are loaded only for the own base.
                        if ( IsOwnPlayerBase )
                            LoadUIMeshs();

                        new_asset_type = Data.DataManager.OwnPlayer.GetFactionAssetType( m_Base.PlayerId, m_iPlayerAllianceId );
                        new_base_pos = m_Base.Position;
                        break;

                    case ETargetType.NPCBase:
                        new_asset_type = Data.DataManager.OwnPlayer.GetFactionAssetType( m_NpcBase.OwnerPlayerId, m_NpcBase.OwnerAllianceId );

						// On every finished load of an NPC base with Type 4, EnemyFortScouted is
						// reported when the faction asset type is neither Player1 nor Alliance1.
						if(m_NpcBase.Type == 4 && ( new_asset_type != EAssetType.Player1 && new_asset_type != EAssetType.Alliance1 ))
							AchievementController.Instance.EnemyFortScouted();

                        new_base_pos = m_NpcBase.Position;
                        break;
                    default:
                        break;
                }

                // If no rebuild is already flagged, a change of faction asset type or of base
                // position forces the existing objects to be cleared and rebuilt. For example, a
                // base at the same position that turns from Alliance2 to Alliance1 is rebuilt with
                // the new assets.
                if ( !m_bBaseChanged)
                {
                    if(AssetType != new_asset_type || m_CurrentBasePosition != new_base_pos)
                    {
                        ClearBaseObjects();
                        m_bBaseChanged = true;
                    }
                }

                // The stored values are updated only after the comparison, so the next load
                // compares against this one.
                AssetType = new_asset_type;
                m_CurrentBasePosition = new_base_pos;

                // Objects are recreated only after a detected or flagged change, and the flag is
                // then reset.
                if ( m_bBaseChanged)
                {
                    CreateBaseObjects();
                    m_bBaseChanged = false;
                }

                if ( m_bBaseChanged)
                {
                    CreateSupportUnits();
                }
                else
                {
                    UpdateSupportUnits();
                }

                // Clearing all three fields means the next load starts with nothing pending.
                m_CommandGetPlayersState = null;
                m_CommandGetSupportInfo = null;
                m_CommandGetTargetInfo = null;

                // OwnBase runs its own finish step, while Scout and VisitBase choose by base type.
                // Any other mode gets no activation step.
                switch ( Mode )
                {
                    case EBaseViewMode.OwnBase:
                        ActivateOwnBaseFinished();
                        break;

                    case EBaseViewMode.Scout:
                    case EBaseViewMode.VisitBase:
                        switch ( CurrentBaseType )
                        {
                            case ETargetType.PlayerBase:
                                ActivatePlayerBaseFinished();
                                break;
                            case ETargetType.NPCBase:
                                ActivateNPCFinished();
                                break;
                        }
                        break;

                    default:
                        break;
                }
                switch ( CurrentBaseType )
                {
                    // Removing the handler before adding it leaves exactly one subscription, even
                    // when loading finishes more than once for the same base.
                    case ETargetType.PlayerBase:
                        if ( m_Base != null )
                        {
                            m_Base.OnChange -= OnBaseChanged;
                            m_Base.OnChange += OnBaseChanged;
                        }
                        break;

                    case ETargetType.NPCBase:
                        if ( m_NpcBase != null )
                        {
                            m_NpcBase.OnChange -= OnBaseChanged;
                            m_NpcBase.OnChange += OnBaseChanged;
                        }
                        break;

                    default:
                        break;
                }

                OnCurrentAchievementChanged ();

                // The warning plays once and is then zeroed, so later loading checks do not repeat
                // it.
                if(m_iShowUIDefBoostWarningValueOnBaseCreated > 0) {
                    UI.PlayDefBoostEntityWarning(m_iShowUIDefBoostWarningValueOnBaseCreated);
                    m_iShowUIDefBoostWarningValueOnBaseCreated = 0;
                }

                // m_ViewLoaded is raised last, after objects, activation and event subscriptions
                // are all in place.
                if ( m_ViewLoaded != null )
                    m_ViewLoaded ();
            }
        }

        /// <summary>
        /// This handles support info requested after loading, such as after a defense research
        /// upgrade. The result is stored whatever its outcome, but support units update only on
        /// success. m_SupportInfoChanged is notified either way.
        /// </summary>
        void OnGetSupportInfoBaseDataChanged ( SupportInfoResult _supportResult )
        {
            m_CurrentSupportResult = _supportResult;

            if ( _supportResult.CommandResult == (int)ECommandResult.CommandResult_Ok )
            {
                UpdateSupportUnits();
            }

            if ( m_SupportInfoChanged != null )
                m_SupportInfoChanged ( _supportResult );
        }

        public override void OnNextFrame ( float _deltaTime )
        {
            base.OnNextFrame ( _deltaTime );

            // The camera driver is updated first so that the corner rays below use this frame's
            // camera.
            Camera.UpdateDriver();

            Vector3 left_top_point, right_top_point, left_bottom_point, right_bottom_point;

            // The four viewport corners are projected onto the ground plane at height 0.
            left_top_point = GetWorldPositionFromRay(GetScreenToWorldRay( 0, 0 ), 0f);
            right_top_point = GetWorldPositionFromRay(GetScreenToWorldRay( Application.Instance.ViewportWidth, 0 ), 0f);
            left_bottom_point = GetWorldPositionFromRay(GetScreenToWorldRay( 0, Application.Instance.ViewportHeight ), 0f);
            right_bottom_point = GetWorldPositionFromRay(GetScreenToWorldRay( Application.Instance.ViewportWidth, Application.Instance.ViewportHeight ), 0f);

            // Each shadow bound is the extreme of two corner coordinates, limited by one
            // GroundSize component.
            float new_ortho_near_z = Math.Min( m_VisEnvironment.GroundSize.X, Math.Max( left_top_point.Z, right_top_point.Z ));
            float new_ortho_far_z = Math.Max( m_VisEnvironment.GroundSize.Y, Math.Min( left_top_point.X, left_bottom_point.X ));
            float new_ortho_right_x = Math.Min( m_VisEnvironment.GroundSize.Z, Math.Max( right_top_point.X, right_bottom_point.X ));
            float new_ortho_left_x = Math.Max( m_VisEnvironment.GroundSize.W, Math.Min( left_bottom_point.Z, right_bottom_point.Z ));

            m_ShadowCam.SetRange( new_ortho_near_z, new_ortho_far_z, new_ortho_right_x, new_ortho_left_x );
            // The shadow parameters are pushed to the scene every frame because the visible area
            // moves with the camera.
            Scene.SetSceneData( CRCs.Scene.ShadowParameter, m_ShadowCam.GetShadowParameter() );

            UI.OnNextFrame( _deltaTime );

            m_FlocController.OnNextFrame( _deltaTime );

            CheckSuperWeaponImpactIncoming();

            // Every placed building advances its own per-frame state.
            foreach ( VisBuilding entity_ in m_PlacedBuildings )
            {
                entity_.OnNextFrame( _deltaTime );
            }

            // Both cloud offsets follow the scene timer, with x moving 1.44 times as fast as y.
            UpdateCloudPosition( 1.44f * Scene.Timer.Time, Scene.Timer.Time );
        }

        /// <summary>
        /// Time is slowed by a factor of 3, and the offset wraps at a tile of 10 grid cells per
        /// axis, with the scale being the tile's reciprocal. For example, at time 90 with a grid
        /// resolution of (1, 1), x is 43.2 and y is 30. That gives offsets of -3.2 and 0, because
        /// C# % keeps the dividend's sign, and a scale of 0.1.
        /// </summary>
        internal void UpdateCloudPosition( float x, float y )
        {
            x /= 3.0f;
            y /= 3.0f;

            SyraLin.Math.Vector2 cloud_screen_size = new SyraLin.Math.Vector2(10, 10) * GridResolution.XZ;
            Scene.SetSceneData( CRCs.Scene.CloudScaleAndOffset, new SyraLin.Math.Vector4(
                -x % cloud_screen_size.X, -y % cloud_screen_size.Y, 1.0f / cloud_screen_size.X, 1.0f / cloud_screen_size.Y ) );
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
            UI.OnUIUpdateTick();

            // Research progress bars and fuel-rod state are shown only on the own base.
            if(IsOwnPlayerBase)
            {
                CheckUnitUpgradeProgressBars(ELevelUpResearchType.Offense);
                CheckUnitUpgradeProgressBars(ELevelUpResearchType.Defense);

                CheckFuelRodBurnProgressBar();
                CheckFuelRodUseAvailableButton();
            }

            foreach ( VisBuilding entity_ in m_PlacedBuildings )
            {
                entity_.OnUIUpdateTick();
            }

            Application.Instance.ClientPremiumCurrencyShop.OnBaseViewUIUpdateTick();

            // A value of 0 means no support change is scheduled. Once the server step reaches the
            // stored step, the field is cleared before updating, so the update fires only once.
            if ( m_iNextSupportChangeStep > 0 && Data.DataManager.GetCurrentServerStep() >= m_iNextSupportChangeStep)
            {
                m_iNextSupportChangeStep = 0;
                UpdateSupportUnits();
            }
        }

        /// <summary>
        /// The use button shows only when the plant holds no resource, at least one use is
        /// available and BuildStartStep is -1. The ready sound plays when the use count rises
        /// compared with the last check; for example, going from 1 to 2 plays it, while going from
        /// 2 to 1 stays silent and stores 1.
        /// </summary>
        public void CheckFuelRodUseAvailableButton ()
        {
            if (NuclearPowerPlant != null)
            {
                int r;
                int amountUses = (int)m_Base.GetCurrentFuelRodUseCount(out r);
                int amountSocketsUsed = m_Base.GetAmountFuelRodSlots ();
                bool burnOrBuild = NuclearPowerPlant.BuildingObject.BuildStartStep != -1;
                bool amountAvailable = NuclearPowerPlant.BuildingObject.ResourceAmount>0.0f;
                UI.SetFuelRodUseAvailableButtonVisible (NuclearPowerPlant, !amountAvailable&&amountUses > 0 && !burnOrBuild, amountSocketsUsed );
                if (m_iCurrentFuelRodUseCount < amountUses)
                {
                    Application.Instance.PlaySoundOnce ( AudioEvents.ui_nuclear_power_ready );
                }
                m_iCurrentFuelRodUseCount = amountUses;
            }
        }

        public void OnOwnUniqueBuildingSparklingNewExecuted ( GameState.IBuilding _iBuilding, bool _bIsNewBuilding )
        {
            // The level-up window opens only once for each building id and level, showing the step
            // from the previous level to the new one.
            if ( !UI.BuildingLevelUpWindowHasOpenedFor ( _iBuilding.MDBuildingId, _iBuilding.UpgradeLevel ) )
            {
                UI.OpenBuildingLevelUpWindow ( _iBuilding.MDBuildingId, _iBuilding.UpgradeLevel - 1, _iBuilding.UpgradeLevel, _bIsNewBuilding, false );
            }

            // When both research windows are open, only the defense window is refreshed.
            if ( UI.ResearchUpgradeWindowDefense.IsOpen || UI.ResearchUpgradeWindowOffense.IsOpen )
            {
                (( UI.ResearchUpgradeWindowDefense.IsOpen )
                    ? UI.ResearchUpgradeWindowDefense as Frontend.UI.Windows.Base.ResearchUpgradeWindow
                    : UI.ResearchUpgradeWindowOffense as Frontend.UI.Windows.Base.ResearchUpgradeWindow)
                        .UpdateLevelSpecificTabContent();
            }

            // A defense research upgrade can change support data, so it is fetched again and
            // routed to OnGetSupportInfoBaseDataChanged.
            if ( _iBuilding.IsDefenseResearch () && m_Base != null)
            {
                m_Base.GetSupportInfo ( m_Base.Id, (byte) CurrentBaseType, OnGetSupportInfoBaseDataChanged );
            }
        }

        /// <summary>
        /// The bar for the given research type is shown while research time remains and is closed
        /// otherwise.
        /// </summary>
        public void CheckUnitUpgradeProgressBars ( ELevelUpResearchType _eUnitLevelUpResearchType )
        {
            GameState.IPlayer own_player = Data.DataManager.OwnPlayer;
            if ( own_player.GetCurrentResearchRemainingTimeSeconds ( _eUnitLevelUpResearchType ) > 0 )
            {
                UI.ShowUnitLevelUpProgressBar ( _eUnitLevelUpResearchType );
            }
            else
            {
                UI.CloseUnitLevelUpProgressBar ( _eUnitLevelUpResearchType );
            }
        }

        public void CheckFuelRodBurnProgressBar ()
        {
            GameState.IBase base_;

            // The viewed base is used when it is the own main base. Otherwise the main base is
            // fetched from the own player.
            if ( GameBase != null && GameBase.Id == Data.DataManager.OwnPlayer.MainBase )
            {
                base_ = GameBase;
            }
            else
            {
                base_ = Data.DataManager.OwnPlayer.GetBase ( Data.DataManager.OwnPlayer.MainBase );
            }

            // While a fuel-rod slot is burning, each placed nuclear power plant gets a burn
            // progress bar; otherwise the bar is closed.
            if ( base_.FuelRodActiveSlotStartStep > 0 )
            {
                foreach ( VisObject entity_ in m_PlacedBuildings )
                {
                    if ( entity_ is VisBuilding )
                    {
                        VisBuilding vis_building_ = entity_ as VisBuilding;
                        if ( vis_building_.BuildingObject != null && vis_building_.BuildingObject.IsNuclearPowerPlant () )
                        {
                            UI.ShowFuelRodBurnProgressBar ( vis_building_ );
                        }
                    }
                }
            }
            else
            {
                UI.CloseFuelRodBurnProgressBar ();
            }
        }

        public void CheckUpgradesAvailable ()
        {
            // Upgrade checks run only on the own base.
            if ( IsOwnPlayerBase )
            {
                UI.CheckResearchUpgradeAvailable ();
                CheckBuildingUpgradesAvailable ();
            }
        }

        public void ComputeAspects(bool _bCheckBaseTerrainLevel = true)
        {
            // GameBase aspects are recomputed before RequirementMapper reads them, and the main
            // window is refreshed last.
            GameBase.ComputeAspects ();

            RequirementMapper.Update(GameBase);

            Application.Instance.MainUI.UpdateMainWindow ();
        }

        public void CheckBuildingUpgradesAvailable ()
        {
            foreach ( VisBuilding fortress_building in PlacedBuildings )
            {
                fortress_building.CheckBuildingUpgradesAvailable ();
            }
        }

        /// <summary>
        /// Terrain is created first, at the stored terrain level. Player bases place one building
        /// for each game building. NPC bases place one for each living stationary defense unit, and
        /// destroyed structures become ruins.
        /// </summary>
        public void CreateBaseObjects()
        {
            CreateBaseTerrain( m_BaseTerrainLevel );

            if ( CurrentBaseType == ETargetType.PlayerBase || CurrentBaseType == ETargetType.NPCBase ||
                        CurrentBaseType == ETargetType.OwnFort )
            {
                if ( m_Base != null && CurrentBaseType == ETargetType.PlayerBase )
                {
                    foreach ( GameState.IBuilding building in m_Base.AllBuildings )
                    {
                        SyraLin.Math.IntVector2 position = new SyraLin.Math.IntVector2 (building.Coord);
                        

                        var mdBuilding = MDMain.Instance.Buildings.GetById(building.MDBuildingId);

                        VisBuilding createdBuilding;
                        // The master data decides the type: nuclear power plant, defense spawner,
                        // mud field, or a generic building. Defense and offense research buildings
                        // are remembered for later lookups.
                        if (mdBuilding.IsNuclearPowerPlant())
                        {
                            m_NuclearPowerPlant = new VisBuildingNuclearPowerPlant(this, position, building);
                            createdBuilding = m_NuclearPowerPlant;
                        }
                        else if (mdBuilding.IsDefSpawner())
                        {
                            var spawner = new VisSpawner(this, position, building);
                            m_aPlacedSpawners.Add(spawner);
                            createdBuilding = spawner;
                        }
                        else if (mdBuilding.IsNeutTerrainMud())
                        {
                            createdBuilding = new VisBuildingMudField(this, position, building);
                        }
                        else
                        {
                            createdBuilding = new VisBuilding(this, position, building);
                            if( mdBuilding.IsDefenseResearch() ) {
                                m_DefenseResearchBuilding = createdBuilding;
                            } else if( mdBuilding.IsOffenseResearch() ) {
                                m_OffenseResearchBuilding = createdBuilding;
                            }
                        }

                        m_PlacedBuildings.Add(createdBuilding);
                    }

                    // Resources re-check their building only after all buildings of the base have
                    // been placed.
                    foreach ( VisResource resource_ in m_dPlacedRessources.Values )
                    {
                        resource_.CheckBuilding();
                    }
                }
                else if ( m_NpcBase != null )
                {
                    foreach ( GameState.INPCUnit unit in m_NpcBase.AllStationaryDefenseUnits )
                    {
                        SyraLin.Math.IntVector2 position = new SyraLin.Math.IntVector2 ( unit.Position );

                        // A unit at zero health is never placed as a building. If it is a
                        // structure, it leaves a ruin instead: width 1 gives a 1x1 ruin and any
                        // larger width a 2x2 ruin.
                        if(NpcBase.GetUnitHealthRatio(unit) == 0) {
                            if(unit.GetMDUnit().UnitCategory == EUnitCategory.Structure) {
                                EBuildingShape shape_type = EBuildingShape.Square_1x1;
                                if(unit.GetMDUnit().ShapeWidth > 1) shape_type = EBuildingShape.Square_2x2;
                                VisRuin ruin = new VisRuin(this, shape_type, position);
                                AddRuin(ruin);
                            }
                            continue;
                        }

                        // The master building is found by its unit id. If there is no match, the
                        // unit is placed as a generic VisBuilding.
                        MDBuilding mdBuilding = MDMain.Instance.Buildings.FirstOrDefault(b => (int)b.Unit == unit.MDUnitId);
                        VisBuilding createdBuilding;
                        if (mdBuilding != null && mdBuilding.IsDefSpawner())
                        {
                            var spawner = new VisSpawner(this, position, unit);
                            m_aPlacedSpawners.Add(spawner);
                            createdBuilding = spawner;
                        }
                        else if (mdBuilding != null && mdBuilding.IsNeutTerrainMud())
                        {
                            createdBuilding = new VisBuildingMudField(this, position, unit);
                        }
                        else
                        {
                            createdBuilding = new VisBuilding(this, position, unit);
                        }
                        m_PlacedBuildings.Add(createdBuilding);

                        // The resource is keyed by the building's grid position, and
                        // Dictionary.Add throws if two such units share one position.
                        if ( unit.MDUnitId == 6 ) // HARDCODED!!! Mineshaft
                        {
                            VisResource resource = new VisResource ( this, position, EEntityType.RessourceSpeedup );
                            m_dPlacedRessources.Add ( createdBuilding.PositionGrid, resource );
                        }
                    }
                }

                // The asset set index is computed only for buildings with more than one asset set,
                // and only after every building is in the list.
                foreach ( VisBuilding building in m_PlacedBuildings )
                {
                    if ( building.AssetSetCount > 1 )
                        building.CalculateAssetSetIndex ();
                }
            }
		}
        #endregion
	}
}
