/*
 * Keeps the base view's scene lighting, fog and sky, selection feedback and placed entities in
 * step with the base data it shows. ResetSceneData reads per-ground-type scene parameters and the
 * music setting into properties, and SetSceneData pushes those properties to the renderer, so
 * Reset must run before Set. Selection changes swap highlights and pick a sound by entity
 * category. OnBaseChanged rebuilds support units and the list of placed visual buildings from
 * either the player base or the NPC base, depending on CurrentBaseType. It can leave early by
 * switching views, and otherwise ends by raising BaseChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.UI;
using GameState;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Scene;
using Magma.NUI;
using Magma.NUI.Proxy;
using SimulationShared.Combat;
using SyraLin.Sound;
using Newtonsoft.Json;
using Frontend.View.Base;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.View.Base.VisEntities;
using Frontend.View.Base.ViewModes;
using Frontend.Sound;
using Frontend.View.Combat;
using Frontend.DataExtensions;
using Frontend.Data;
using GameStaticData;

namespace Frontend.View
{
    public partial class BaseView : ViewEx<ViewMode<EModeType, BaseView>, EModeType, BaseView>,
                            IAchievementDataProviderCurrentViewMode,
                            IAchievementDataProviderBaseCurrentSelection,
                            IAchievementDataProviderCombatPointsState,
                            IAchievementDataProviderBaseResearchState,
                            IAchievementDataProviderBaseFuelRodCount,
                            IAchievementDataProviderBaseFuelRodUseCount,
                            IAchievementDataProviderPlayerHasResources,
                            IAchievementDataProviderPlayerHasItem
    {
        #region Members

        /// <summary>
        /// Gives effects an order value above the base cell order: 500 plus whatever
        /// GetSortOrderBase returns for the cell, plus the enum's integer value. If
        /// GetSortOrderBase returned 20 and the enum value were 3, the result would be 523.
        /// </summary>
        public int GetSortOrderBaseEffect(int _x, int _y, EBaseEffectSortOrder _effectSortOrder)
        {
            return 500 + this.GetSortOrderBase(_x, _y) + (int)_effectSortOrder;
        }

        /// <summary>
        /// Backing delegates for the custom-accessor events below; add and remove only combine or
        /// remove handlers, and raising happens by invoking these fields.
        /// </summary>
        private Changed m_ViewLoaded;
        private SelectionChanged<VisEntity> m_SelectedEntityChanged;
        private Changed m_ModeChanged;
        private Changed<GameStateServer.SupportInfoResult> m_SupportInfoChanged;

        /// <summary>
        /// The ViewLoaded event will be raised as soon as all Views were setup.
        /// All Views should be available at this point.
        /// </summary>
        public override event Changed ViewLoaded
        {
            add { m_ViewLoaded += value; }
            remove { m_ViewLoaded -= value; }
        }

        /// <summary>
        /// The SelectedEntity changed event will fire when the SelectedEntity has changed
        /// </summary>
        public event SelectionChanged<VisEntity> SelectedEntityChanged
        {
            add { m_SelectedEntityChanged += value; }
            remove { m_SelectedEntityChanged -= value; }
        }

        /// <summary>
        /// The ModeChanged event will fire when the mode has changed
        /// </summary>
        public event Changed ModeChanged
        {
            add { m_ModeChanged += value; }
            remove { m_ModeChanged -= value; }
        }

        /// <summary>
        /// SupportInfo changed event
        /// </summary>
        public event Changed<GameStateServer.SupportInfoResult> SupportInfoChanged
        {
            add { m_SupportInfoChanged += value; }
            remove { m_SupportInfoChanged -= value; }
        }

        /// <summary>
        /// Colour properties hold values on a 0 to 255 scale; SetSceneData divides them by 255
        /// before passing them to the scene.
        /// </summary>
        public Vector3 AmbientLightColor {get;set;}
        public Vector3 DiffuseLightColor {get;set;}
        public Vector3 DiffuseLightDirection{ get; set; }
        public Vector3 FogColor { get;set;}



        /// <summary>
        /// Fog density end points; SetSceneData interpolates between Min and Max by the camera zoom
        /// factor.
        /// </summary>
        public Vector2 FogParameterMin{ get; set; }
        public Vector2 FogParameterMax{ get; set; }
        public float ShadowOpacity { get;set;}
        public Vector3 LightScale{ get; set; }

        /// <summary>
        /// X and Y are scale factors and Z and W are offsets; SetSkyPlaneScaleAndOffset maps them
        /// into the sky material's clip-space form.
        /// </summary>
        public Vector4 SkyPlaneScaleAndOffset { get;set; }

        public Vector2 CloudParameter { get;set; }

        public void ResetSceneData()
        {
            // Desert is the fallback ground when no environment has been created yet, so lighting
            // and music still resolve to a defined setting.
            EBaseGroundType groundType = EBaseGroundType.NatureDesert;

            if( m_VisEnvironment != null )
            {
                groundType = m_VisEnvironment.GroundType;
            }
            // Any ground type other than desert or wood sets the base music to None.
            if( Application.Instance.MusicHandler != null )
            {
                switch( groundType )
                {
                case EBaseGroundType.NatureDesert:
                    {
                        Application.Instance.MusicHandler.BaseSetting = BackgroundMusicHandler.ESetting.Desert;
                        break;
                    }
                case EBaseGroundType.NatureWood:
                    {
                        Application.Instance.MusicHandler.BaseSetting = BackgroundMusicHandler.ESetting.Wood;
                        break;
                    }
                default:
                    {
                        Application.Instance.MusicHandler.BaseSetting = BackgroundMusicHandler.ESetting.None;
                        break;
                    }
                }
            }
            // All lighting, fog, cloud and shadow values come from the static scene parameters
            // keyed by ground type, so switching ground type changes every one of them together.
            var scene = MDMain.Instance.Base.GroundSceneParameters.GetByKey( groundType ).SceneParameter;
            AmbientLightColor = new Vector3( scene.AmbientLightColorX, scene.AmbientLightColorY, scene.AmbientLightColorZ );
            DiffuseLightColor = new Vector3( scene.DiffuseLightColorX, scene.DiffuseLightColorY, scene.DiffuseLightColorZ );
            DiffuseLightDirection = new Vector3( scene.DiffuseLightDirectionX, scene.DiffuseLightDirectionY, scene.DiffuseLightDirectionZ );
            FogColor = new Vector3( scene.FogColorX, scene.FogColorY, scene.FogColorZ );

            CloudParameter = new Vector2( scene.CloudParameterMax, scene.CloudParameterMin );
            FogParameterMin = new Vector2( scene.FogParameter1Min, scene.FogParameter2Min );
            FogParameterMax = new Vector2( scene.FogParameter1Max, scene.FogParameter2Max );
            ShadowOpacity = scene.ShadowOpacity;
            LightScale = scene.LightScale.ToVector3();

            // Scales the sky plane so its 1024 px reference texture covers twice the viewport
            // width. For a 1280 by 720 viewport, scaleDevice is 2560/1024 = 2.5, the texture
            // becomes 2560 square, and the Y scale is 2560/720, about 3.56. Offsets start at zero.
            var textureSize = new Vector2( 1024.0f, 1024.0f );
            var scaleDevice = ( Application.Instance.ViewportWidth * 2.0f ) / textureSize.X;
            textureSize *= scaleDevice;
            SkyPlaneScaleAndOffset = new Vector4( scaleDevice, textureSize.Y / Application.Instance.ViewportHeight,
                                                  0.0f,
                                                  0.0f );

        }

        /// <summary>
        /// Reads only the cached properties, so ResetSceneData (or explicit setters) must have
        /// filled them first. It is also the point where zoom-dependent fog is recomputed.
        /// </summary>
        public void SetSceneData()
        {
            // Dividing by 255 converts 0 to 255 colours to the 0 to 1 range. For example, (255,
            // 128, 0) becomes (1, about 0.502, 0).
            Scene.SetSceneData( CRCs.Scene.AmbientLightColor, AmbientLightColor / new Vector3( 255, 255, 255 ) );
            Scene.SetSceneData( CRCs.Scene.DiffuseLightColor, DiffuseLightColor / new Vector3( 255, 255, 255 ) );
            // Normalizing keeps the light direction a unit vector whatever length the stored
            // parameters have.
            Scene.SetSceneData( CRCs.Scene.DiffuseLightDirection, Vector3.Normalize( DiffuseLightDirection ) );
            Scene.SetSceneData( CRCs.Scene.FogColor, FogColor / new Vector3( 255, 255, 255 ) );
            Scene.SetSceneData( CRCs.Scene.CloudParameter, CloudParameter );
            // Fog follows the zoom factor. A zoom factor of 0 yields FogParameterMin, 1 yields
            // FogParameterMax, and 0.5 the midpoint.
            var fogdensity = Vector2.Lerp( FogParameterMin, FogParameterMax, Camera.ZoomFactor );
            SetFogParameter( fogdensity );
            SetSkyPlaneScaleAndOffset( this.SkyPlaneScaleAndOffset );

            // LightScale is applied only once an environment exists; without one, the value stays
            // cached in the property.
            if( m_VisEnvironment != null )
            {
                m_VisEnvironment.LightScale = LightScale;
            }
        }

        /// <summary>
        /// Multiplies the fog parameters by m_DeviceScaleRatio before they reach the scene, so
        /// callers pass unscaled values.
        /// </summary>
        public void SetFogParameter( Vector2 _parameter )
        {
            Scene.SetSceneData( CRCs.Scene.FogParameter, _parameter*m_DeviceScaleRatio );
        }

        /// <summary>
        /// Stores the unmapped value first so the property reflects the latest call even when no
        /// sky material exists yet.
        /// </summary>
        public void SetSkyPlaneScaleAndOffset( Vector4 _scaleAndOffset )
        {
            SkyPlaneScaleAndOffset = _scaleAndOffset;

            if( m_SkyMaterial != null )
            {
                // Doubles the scale and shifts the offsets by -1, moving a 0-based offset into the
                // -1 to 1 range. With the 1280 by 720 example and zero offsets, the material
                // receives (5, about 7.11, -1, -1).
                m_SkyMaterial.ScaleAndOffset = new Vector4( 2.0f*_scaleAndOffset.X, 2.0f*_scaleAndOffset.Y,
                                                            -1.0f + _scaleAndOffset.Z,
                                                            -1.0f + _scaleAndOffset.W );
            }
        }

        /// <summary>
        /// This method will handle the on selected entity changed event.
        /// It will move the highlight from the old selected entity to the new selected entity
        /// </summary>
        /// <param name="oldEntity">The entity which was previously selected</param>
        /// <param name="newEntity">The entity which was selected right now</param>
        private void OnSelectedEntityChanged(VisEntity oldEntity, VisEntity newEntity)
        {
            // The achievement state is refreshed first, since achievement providers on this view
            // report the current selection.
            AchievementController.Instance.UpdateCurrentAchievement(false);

            // Either side may be null when selecting from nothing or clearing the selection;
            // highlight changes are skipped for a null side.
            if(oldEntity != null)
            {
                oldEntity.HasHighlight = false;
            }
            if(newEntity != null)
            {
                newEntity.HasHighlight = true;
            }

            // In scout mode a new selection resets the preferred target category shown in the UI
            // to None.
            if( this.Mode == EBaseViewMode.Scout )
            {
                this.UI.CurrentShownPreferedTarget = GameStaticData.EUnitCategory.None;
            }

            PlayEntitySelectionSound( newEntity );
        }

        private void PlayEntitySelectionSound( VisEntity _selectedEntity )
        {
            // When Version.UseOldVersion is set, the sound choice is handed to ClickedEntity and
            // none of the category checks below run, including for a null entity.
            if( Version.UseOldVersion )
            {
                ClickedEntity( _selectedEntity );
                return;
            }
            if( _selectedEntity == null )
            {
                return;
            }
            // Checks run in order and the first match wins. Environment-type entities come first
            // and always play the environment sound, whatever building data they carry.
            if(    _selectedEntity.Type == EEntityType.ThornHedge
                || _selectedEntity.Type == EEntityType.Rock
                || _selectedEntity.Type == EEntityType.Mud
                || _selectedEntity.Type == EEntityType.Boulder
                || _selectedEntity.Type == EEntityType.EnvironmentObject )
            {
                Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_environment );
                return;
            }
            // Building data is looked up only for entities whose type is Building; every other
            // type continues with a null MDBuilding.
            var MDBuilding = ( _selectedEntity.Type == EEntityType.Building ? ( ( _selectedEntity as VisBuilding ).MDBuilding ) : null );
            if( 
                    _selectedEntity.Type == EEntityType.SpawnHatch
                ||  ( _selectedEntity.Type == EEntityType.Building && MDBuilding != null && MDBuilding.BuildingType == EBuildingType.Military ) )
            {
                Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_military );
                return;
            }
            // For buildings with data, shape is tested before function, so a storage or production
            // building larger than 1x1 plays the large-building sound and never the economy one.
            if( MDBuilding != null )
            {
                if( MDBuilding.Shape != EBuildingShape.Square_1x1 )
                {
                    Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_large_buildings );
                    return;
                }
                if( MDBuilding.IsResourceGlobalStorageBuilding() || MDBuilding.IsResourceProductionBuilding() )
                {
                    Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_economy );
                    return;
                }
                if( MDBuilding.IsNeutTerrainMud() )
                {
                    Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_environment );
                    return;
                }
                Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_other );
                return;
            }
            else
            {
                // Reached when there is no building data; a Building-typed entity in this case
                // defaults to the large-building sound.
                switch( _selectedEntity.Type )
                {
                case EEntityType.Building:
                    Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_large_buildings );
                    break;
                case EEntityType.SpawnHatch:
                    Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_military );
                    break;
                default:
                    Application.Instance.PlaySoundOnce( AudioEvents.ui_building_select_other );
                    break;
                }
            }
        }

        private void OnBaseChanged(ChangeReason reason)
        {
            // The player base and the NPC base are read from different objects (m_Base and
            // m_NpcBase) and use different collections, so each branch keeps its own copy of the
            // sync logic.
            if(CurrentBaseType == CombatSetup.ETargetType.PlayerBase)
            {
                var newSupportUnits = this.m_Base.AllSupportUnits.Select(_unit => new SupportUnit(_unit)).ToList();
                // Detects change by comparing counts and set differences in both directions, so
                // reordering alone is not a change. Old [A, B] against new [B, A] gives equal
                // counts and two empty Except results. Except compares with SupportUnit's
                // equality.
                var isChanged = m_aSupportUnits.Count != newSupportUnits.Count ||
                                m_aSupportUnits.Except(newSupportUnits).Any() ||
                                newSupportUnits.Except(m_aSupportUnits).Any();
                if (isChanged)
                {
                    m_aSupportUnits = newSupportUnits;
                }
                // The comparison has to run before m_iFuelRodActiveSlot is overwritten, or the
                // start and finish sounds at the end could never fire.
                var isNuclearPowerPlantStatusChanged = ( m_Base.FuelRodActiveSlot != m_iFuelRodActiveSlot );
                m_iFuelRodActiveSlot = m_Base.FuelRodActiveSlot;



                // A true result ends processing here, skipping the building sync and the
                // BaseChanged event at the end.
                if( CheckIncomingAttacksPlayerBase() ) return;
                //Trigger SuperWeapon warning only once
                if(m_SuperWeaponLastIncomingLaunchedStep[m_Base.Id] != m_Base.SuperWeaponLastIncomingLaunchedStep)
                {
                    // Recording the launch step per base id before switching views means the
                    // warning, region switch and focus happen once per new launch step, not on
                    // every base update.
                    m_SuperWeaponLastIncomingLaunchedStep[m_Base.Id] = m_Base.SuperWeaponLastIncomingLaunchedStep;
                    Application.Instance.SwitchToView( EViewType.Region, null );
                    Application.Instance.RegionView.FocusGridPosition(m_Base.Position);
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SuperWeaponIncomingWarning"), "CodeRed");
                    return;
                }



                // When the base shown in scout or visit mode has moved, the view switches to the
                // region but keeps running, so the defender displays below still update.
                if( Mode == EBaseViewMode.Scout || Mode == EBaseViewMode.VisitBase )
                {
                    if( m_Base.Position != this.m_iCurrentBasePosition )
                    {
                        //No longer that base.
                        Application.Instance.SwitchToView( EViewType.Region, null );
                    }

                    if( m_Base != null )
                    {
                        // The main UI and the combat info window receive the same defence boost,
                        // protection and HQ values. The boost is evaluated at the current server
                        // step.
                        Application.Instance.MainUI.UpdateDefender( m_Base.GetDefenseBoostInfo().GetValue( DataManager.GetCurrentServerStep() ),
                                                                    m_Base.DefenseBoostMin,
                                                                    m_Base.IsProtected,
                                                                    m_Base.ProtectionEndStep,
                                                                    (short)m_Base.PlayerHqLevel );

                        // The delegate reads m_Base and the server step when NuiManager invokes it
                        // with its ProxyFactory, not when SendUpdate is called.
                        NuiManager.Instance.SendUpdate(
                            delegate(ProxyFactory factory)
                            {
                                this.UI.CombatInfoWindowUpdateDefender( factory, m_Base.GetDefenseBoostInfo().GetValue( DataManager.GetCurrentServerStep() ),
                                                                        m_Base.DefenseBoostMin,
                                                                        m_Base.IsProtected,
                                                                        m_Base.ProtectionEndStep );
                            });
                    }
                }

                ComputeAspects( true );



                // Several visual buildings can share one server building id, so each one is
                // rebound. The first match then stands for the building in the progress-bar and
                // creation steps.
                foreach(var building in m_Base.AllBuildings)
                {
                    var visBuildings = m_PlacedBuildings.Where(_b => _b.BuildingObject.Id == building.Id).ToList();

                    //update buildingobjects for all connected visbuildings
                    foreach(var visBuilding in visBuildings)
                    {
                        if( visBuilding.BuildingObject == building )
                        {
                            continue;
                        }
                        // The handler is removed from the previous building object before
                        // attaching to the new one, so changes to the old object no longer reach
                        // the visual building and the handler is not attached twice.
                        visBuilding.BuildingObject.OnChange -= visBuilding.OnBuildingChanged;

                        visBuilding.BuildingObject = building;
                        visBuilding.BuildingObject.OnChange += visBuilding.OnBuildingChanged;
                    }
                    var visBuildingRepresentative = visBuildings.FirstOrDefault();

                    // When no visual building exists for this id, a type-specific one is created.
                    // Nuclear plants, spawners and the defence and offence research buildings are
                    // also kept in their own fields or lists for direct access.
                    if(visBuildingRepresentative == null)
                    {
                        var position = new IntVector2( building.Coord );
                        var buildingType = MDMain.Instance.Buildings.GetById( building.MDBuildingId );

                        if( buildingType.IsNuclearPowerPlant() )
                        {
                            m_NuclearPowerPlant = new VisBuildingNuclearPowerPlant( this, position, building );
                            visBuildingRepresentative = m_NuclearPowerPlant;
                        }
                        else if( buildingType.IsNeutTerrainMud() )
                        {
                            visBuildingRepresentative = new VisBuildingMudField( this, position, building );
                        }
                        else if( buildingType.IsDefSpawner() )
                        {
                            var spawner = new VisSpawner( this, position, building );
                            this.m_aPlacedSpawners.Add( spawner );
                            visBuildingRepresentative = spawner;
                        }
                        else
                        {
                            visBuildingRepresentative = new VisBuilding( this, position, building );
                            if( buildingType.IsDefenseResearch() )
                            {
                                this.m_DefenseResearchBuilding = visBuildingRepresentative;
                            }
                            else if( buildingType.IsOffenseResearch() )
                            {
                                this.m_OffenseResearchBuilding = visBuildingRepresentative;
                            }
                        }

                        // Only newly created visual buildings play the construction-start effect;
                        // rebound ones do not.
                        visBuildingRepresentative.PlayeConstructionStartedEffect();
                        m_PlacedBuildings.Add(visBuildingRepresentative);
                    }

                    // The progress bar and upgrade check apply only to the player's own base in
                    // own-base mode, and only for buildings whose BuildStartStep is not -1.
                    if(Mode == EBaseViewMode.OwnBase && IsOwnPlayerBase && building.BuildStartStep != -1)
                    {
                        UI.ShowBuildingConstructionProgressBar(visBuildingRepresentative);
                        CheckUpgradesAvailable();
                    }
                }
                // Removes visual buildings whose server building no longer exists. The break is
                // required because removing from the list being enumerated invalidates the
                // foreach, so at most one stale building is removed per call.
                foreach(VisBuilding visBuilding in m_PlacedBuildings)
                {
                    var building = m_Base.AllBuildings.FirstOrDefault(_b => _b.Id == visBuilding.BuildingObject.Id);

                    if(building == null)
                    {
                        m_PlacedBuildings.Remove(visBuilding);

                        if( visBuilding.Type == EEntityType.SpawnHatch )
                        {
                            m_aPlacedSpawners.Remove( visBuilding as VisSpawner );
                        }

                        // The selection is cleared before Dispose so nothing keeps pointing at a
                        // disposed entity.
                        if(SelectedEntity != null && SelectedEntity == visBuilding)
                        {
                            SelectedEntity = null;
                        }
                        visBuilding.Dispose();
                        break;
                    }
                }
                // Runs after the building list is final so each resource checks against the
                // current buildings.
                foreach( VisResource visResource in m_dPlacedRessources.Values )
                {
                    visResource.CheckBuilding();
                }

                // Clearing m_CurrentSupportResult before the request marks the cached support info
                // as out of date until OnGetSupportInfoBaseDataChanged receives the new result.
                if(isChanged)
                {
                    m_CurrentSupportResult = null;
                    m_Base.GetSupportInfo(m_Base.Id, (byte)CurrentBaseType, this.OnGetSupportInfoBaseDataChanged );
                }
                if(isNuclearPowerPlantStatusChanged)
                {
                    // A negative active slot plays the finished sound, and any other new value
                    // plays the start sound.
                    if(m_iFuelRodActiveSlot < 0)
                    {
                        Application.Instance.PlaySoundOnce( AudioEvents.ui_nuclear_power_finished );
                    }
                    else
                    {
                        Application.Instance.PlaySoundOnce( AudioEvents.ui_nuclear_power_start );
                    }
                }
            }
            else
            {
                var newSupportUnits = this.m_NpcBase.AllIncomingSupportUnits.Select(_unit => new SupportUnit(_unit)).ToList();
                var isChanged = m_aSupportUnits.Count != newSupportUnits.Count ||
                                m_aSupportUnits.Except(newSupportUnits).Any() ||
                                newSupportUnits.Except(m_aSupportUnits).Any();
                if (isChanged)
                {
                    m_aSupportUnits = newSupportUnits;
                }

                // A positive incoming attack id moves straight to a spectating combat view for
                // this NPC base and skips everything else, including the BaseChanged event.
                if (m_NpcBase.IncomingAttackId > 0)
                {
                    Application.Instance.SwitchToView(EViewType.Combat,
                        new CombatViewParameter(ECombatMode.Spectate, m_NpcBase.Id, CombatSetup.ETargetType.NPCBase));
                    return;
                }
                //Trigger SuperWeapon warning only once
                if(m_SuperWeaponLastIncomingLaunchedStep[m_NpcBase.Id] != m_NpcBase.SuperWeaponLastIncomingLaunchedStep)
                {
                    m_SuperWeaponLastIncomingLaunchedStep[m_NpcBase.Id] = m_NpcBase.SuperWeaponLastIncomingLaunchedStep;
                    Application.Instance.SwitchToView( EViewType.Region, null );
                    Application.Instance.RegionView.FocusGridPosition(m_NpcBase.Position);
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SuperWeaponIncomingWarning"), "CodeRed");
                    return;
                }



                // NPC bases map stationary defence units, matched by UnitObject.Id, to visual
                // buildings. Rebinding follows the same unsubscribe-then-subscribe order as the
                // player branch.
                foreach(var unit in this.m_NpcBase.AllStationaryDefenseUnits)
                {
                    var visBuilding = m_PlacedBuildings.FirstOrDefault(pb => pb.UnitObject.Id == unit.Id);
                    if(visBuilding != null)
                    {
                        if(visBuilding.UnitObject != unit)
                        {
                            visBuilding.UnitObject.OnChange -= visBuilding.OnUnitChanged;

                            visBuilding.UnitObject = unit;
                            visBuilding.UnitObject.OnChange += visBuilding.OnUnitChanged;
                        }
                    }
                    else
                    {
                        var position = new IntVector2( unit.Position );
                        visBuilding = new VisBuilding(this, position, unit);
                        m_PlacedBuildings.Add(visBuilding);
                    }
                }

                // The same single-removal-per-call pattern as the player branch applies, for the
                // same enumerator reason.
                foreach(var visBuilding in m_PlacedBuildings)
                {
                    if(!this.m_NpcBase.AllStationaryDefenseUnits.Any(u => u.Id == visBuilding.UnitObject.Id))
                    {
                        m_PlacedBuildings.Remove(visBuilding);

                        if( visBuilding.Type == EEntityType.SpawnHatch )
                        {
                            m_aPlacedSpawners.Remove( visBuilding as VisSpawner );
                        }

                        visBuilding.Dispose();
                        break;
                    }
                }

                // Units with MDUnitId 6 get a speedup resource on their grid cell. The ContainsKey
                // checks on ruins and resources stop a second resource being added at that cell on
                // later calls.
                foreach(var visBuilding in m_PlacedBuildings)
                {
                    if( visBuilding.UnitObject.MDUnitId == 6 && !m_dPlacedRuins.ContainsKey(visBuilding.PositionGrid) && !m_dPlacedRessources.ContainsKey(visBuilding.PositionGrid) )
                    {
                        var resource = new VisResource( this, visBuilding.PositionGrid, EEntityType.RessourceSpeedup );
                        m_dPlacedRessources.Add(visBuilding.PositionGrid, resource);
                    }
                }

                if(isChanged)
                {
                    m_CurrentSupportResult = null;
                    m_NpcBase.GetSupportInfo(m_NpcBase.Id, (byte)CurrentBaseType, this.OnGetSupportInfoBaseDataChanged );
                }
            }

            // Raised only when no earlier branch returned, and only if at least one handler is
            // attached.
            if(BaseChanged != null)
            {
                BaseChanged();
            }
        }
        #endregion
    }
}
