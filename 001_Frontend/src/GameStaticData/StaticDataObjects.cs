using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using SyraLin.Math;

namespace GameStaticData
{
    public class MDBaseEffects
    {
        [ExternalFileReference]
        public string CollectGrindingResource;

        [ExternalFileReference]
        public string CollectProgressionResource;

        [ExternalFileReference]
        public string CollectXPResource;

        [ExternalFileReference]
        public string CollectSpeedupResources;

        [ExternalFileReference]
        public string Lightning;

        [ExternalFileReference]
        public string LightningImpact;

        [ExternalFileReference]
        public string LightningIcon;

        [ExternalFileReference]
        public string SupportChangeEffect;

        [ExternalFileReference]
        public string ExpansionExplosion;

        [ExternalFileReference]
        public string ScrapInfantry;

        [ExternalFileReference]
        public string ScrapVehicle;
    }

    public class MDBaseIcons
    {
        [ExternalFileReference]
        public string CollectCoolantResource;

        [ExternalFileReference]
        public string CollectGrindingResourceSheet;

        [ExternalFileReference]
        public string CollectProgressionResourceSheet;

        [ExternalFileReference]
        public string CollectXPResourceSheet;

        [ExternalFileReference]
        public string CollectSpeedupResourcesSheet;

        [ExternalFileReference]
        public string CollectPremiumCurrencySheet;

        [ExternalFileReference]
        public string CollectTacticalWeaponSheet;

        [ExternalFileReference]
        public string CollectCommandPointSheet;

        [ExternalFileReference]
        public string RangeDecal;

        [ExternalFileReference]
        public string ExpansionNewFieldDecal;

        [ExternalFileReference]
        public string BuildingIndicatorPower;

        [ExternalFileReference]
        public string BuildingIndicatorSteel;

        [ExternalFileReference]
        public string BuildingIndicatorDone;
    }

    [XmlType("TerrainObject")]
    public class MDTerrainObject
    {
        public MDAssetReference Mesh;

        [ExternalFileReference]
        public string Effect;

        [ExternalFileReference]
        public string Decal;
    }

    [XmlType("AspectData")]
    public class MDAspectInformation : MDCollectionItem<EAspectType>
    {
        public string IconTexture;

        [Localize]
        public string DisplayTitle;

        [Localize]
        public string DisplayDescription;
    }

    [XmlType("BuildingLevelData")]
    public class MDBuildingLevelData : MDIntCollectionItem
    {
        /// <summary>
        /// Time that a building will take to be build with unlimited helpers.
        /// 
        /// Attention: time per speedup helper is fixed! 
        /// </summary>    
        [DefaultValue(-1)]
        public int BuildTimeSeconds = -1;

        /// <summary>
        ///  Time that a building will take to be upgraded to the next level
        /// with unlimited helpers.
        /// 
        /// Attention: time per speedup helper is fixed! 
        /// </summary>    
        [DefaultValue(-1)]
        public int UpgradeTimeSeconds = -1;

        /// <summary>
        /// Zero means no collect time is configured.
        /// </summary>
        [DefaultValue(0)]
        public int CollectTimeSeconds;

        /// <summary>
        /// Required buildings for this level
        /// </summary>
        public MDCollection<EAspectType, MDBuildingRequirement> BuildingRequirements =
            new MDCollection<EAspectType, MDBuildingRequirement>();

        /// <summary>
        /// Costs paid to build this level. They are returned directly by
        /// GetCompleteBuildResourceRequirements.
        /// </summary>
        public MDCollection<EResourceType, MDResourceAmount> BuildResourceRequirements =
            new MDCollection<EResourceType, MDResourceAmount>();

        /// <summary>
        /// Costs paid to upgrade from this level. The instant variant copies them before adding
        /// premium.
        /// </summary>
        public MDCollection<EResourceType, MDResourceAmount> UpgradeResourceRequirements =
            new MDCollection<EResourceType, MDResourceAmount>();

        /// <summary>
        /// Aspects Lines for this level. Building does not have certain aspects
        /// immediately. Therefore a level under construction has no aspects yet.
        /// </summary>
        public MDCollection<EAspectType, MDAspect> Aspects =
            new MDCollection<EAspectType, MDAspect>();
    }

    [XmlType("Building")]
    public class MDBuilding : MDIntCollectionItem, IXmlConvertable
    {
        public EBuildingType BuildingType;

        public bool IsUserBuildable;

        public EBuildingShape Shape;

        /// <summary>
        /// True, if building has to be unlocked by a certain ... unlock procedure.
        /// </summary>
        [DefaultValue(false)]
        public bool NeedsUnlock;

        [DefaultValue(false)]
        public bool IsAutoLevelUp;

        [DefaultValue(false)]
        public bool IsAutoBuild;

        [DefaultValue(false)]
        public bool IsInitialAutoBuild;

        /// <summary>
        /// If set, field is unit and no building. Unit is buildable by Quarters only.
        /// </summary>
        [DefaultValue(EUnitType.None)]
        public EUnitType Unit;

        /// <summary>
        /// If set, building represents crafting building that provides crafting aspects to
        /// quarters in defined slot (or any other building when introduced).
        /// </summary>
        [DefaultValue(EAspectType.None)]
        public EAspectType SlotAspect;

        /// <summary>
        /// reference to building level information
        /// </summary>
        public MDBuildingLevelInformationSetReference LevelInformationSet;

        /// <summary>
        /// Looked up by level id. Missing ids fall back to the last entry only through
        /// GetLevelInformationById.
        /// </summary>
        public MDCollection<MDBuildingLevelData> LevelInformation =
            new MDCollection<MDBuildingLevelData>();

        /// <summary>
        /// Aspects for this building, which apply always, disregard of the level.
        /// </summary>
        public MDCollection<EAspectType, MDAspect> Aspects =
            new MDCollection<EAspectType, MDAspect>();

        /// <summary>
        /// Required buildings that are always required, disregard of the level
        /// </summary>
        public MDCollection<EAspectType, MDBuildingRequirement> BuildingRequirements =
            new MDCollection<EAspectType, MDBuildingRequirement>();
        
        public MDBuildingVisuals Visuals = new MDBuildingVisuals();

        /// <summary>
        /// A building counts as headquarters when its level-independent aspects contain a
        /// Headquarters entry; level aspects are not consulted here.
        /// </summary>
        public bool IsHeadquarters()
        {
            return (Aspects.GetByKey(EAspectType.Headquarters) != null);
        }

        public bool IsNuclearPowerPlant()
        {
            return (Aspects.GetByKey(EAspectType.NuclearPowerPlant) != null);
        }

        public bool IsOffenseResearch()
        {
            return (Aspects.GetByKey(EAspectType.OffenseResearch) != null);
        }

        public bool IsDefenseResearch()
        {
            return (Aspects.GetByKey(EAspectType.DefenseResearch) != null);
        }

        /// <summary>
        /// Every building is movable by the user; the result does not depend on any data.
        /// </summary>
        public bool IsUserMovable()
        {
            return true;
        }

        /// <summary>
        /// The checks run in a fixed order, so a building carrying more than one of these aspects
        /// reports the first match: defense research wins over headquarters, then nuclear power
        /// plant, then offense research.
        /// </summary>
        public EAspectType GetUniqueAspect()
        {
            if (IsDefenseResearch())
            {
                return EAspectType.DefenseResearch;
            }
            if (IsHeadquarters())
            {
                return EAspectType.Headquarters;
            }
            if (IsNuclearPowerPlant())
            {
                return EAspectType.NuclearPowerPlant;
            }
            if (IsOffenseResearch())
            {
                return EAspectType.OffenseResearch;
            }

            return EAspectType.None;
        }

        /**
         * A unique building type must no be instantiated by the players more than once.
         */

        public bool IsUnique()
        {
            return GetUniqueAspect() != EAspectType.None;
        }

        #region resource production methods

        /// <summary>
        /// The result reflects only level 1 and the building-wide aspects.
        /// </summary>
        public bool IsResourceProductionBuilding()
        {
            return GetResourceProductionType() != EResourceType.None;
        }

        public bool IsDefWall()
        {
            return (Aspects.GetByKey(EAspectType.DefWall) != null);
        }

        public bool IsDefObstacleVsInf()
        {
            return (Aspects.GetByKey(EAspectType.DefObstacleVsInf) != null);
        }

        public bool IsDefObstacleVsVeh()
        {
            return (Aspects.GetByKey(EAspectType.DefObstacleVsVeh) != null);
        }

        /// <summary>
        /// True when either the infantry or the vehicle obstacle aspect is present.
        /// </summary>
        public bool IsDefObstacle()
        {
            return IsDefObstacleVsInf() || IsDefObstacleVsVeh();
        }

        public bool IsDefSpawner()
        {
            return (Aspects.GetByKey(EAspectType.DEFSpawner) != null);
        }

        public bool IsNeutTerrainMud()
        {
            return (Aspects.GetByKey(EAspectType.NeutTerrainMud) != null);
        }

        /// <summary>
        /// Scans one aspect collection and overwrites the ref arguments on every match, so if
        /// several production or storage aspects are present, only the last one seen survives. A
        /// null collection leaves all three arguments unchanged. Production aspects set both the
        /// resource type and the production aspect; storage-hours aspects set only the storage
        /// aspect and do not change the type.
        /// </summary>
        private void GetResourceProduction(MDCollection<EAspectType, MDAspect> _aspects, 
            ref EResourceType _eResourceType, 
            ref MDAspect _productionAspect,
            ref MDAspect _storageAspect)
        {
            if (_aspects != null)
            {
                foreach (MDAspect aspect in _aspects)
                {
                    switch (aspect.Id)
                    {
                        case EAspectType.ProgressProductionPerHourBuilding:
                        {
                            _eResourceType = EResourceType.ProgressResource;
                            _productionAspect = aspect;
                            break;
                        }
                        case EAspectType.SpeedupProductionPerHourBuilding:
                        {
                            _eResourceType = EResourceType.SpeedupResource;
                            _productionAspect = aspect;
                            break;
                        }
                        case EAspectType.GrindProductionPerHourBuilding:
                        {
                            _eResourceType = EResourceType.GrindResource;
                            _productionAspect = aspect;
                            break;
                        }
                        case EAspectType.ProgressStorageHoursBuilding:
                            _storageAspect = aspect;
                            break;
                        case EAspectType.SpeedupStorageHoursBuilding:
                            _storageAspect = aspect;
                            break;
                        case EAspectType.GrindStorageHoursBuilding:
                            _storageAspect = aspect;
                            break;
                    }
                }                
            }
        }

        /// <summary>
        /// Only level 1 is inspected to decide the type, together with the level-independent
        /// aspects. A building whose production aspects appear only at higher levels reports None
        /// here.
        /// </summary>
        public EResourceType GetResourceProductionType()
        {
            double _fProductionPerHour, _fStorageHours;
            return GetResourceProduction(1, out _fProductionPerHour, out _fStorageHours);
        }

        /// <summary>
        /// Only progress-resource producers need a resource field; speedup and grind producers can
        /// be placed anywhere.
        /// </summary>
        public bool PlacementNeedsResourceField()
        {
            return GetResourceProductionType() == EResourceType.ProgressResource;
        }

        /// <summary>
        /// The level's aspects are scanned first and the building's own aspects second, so a
        /// production or storage aspect on the building overrides one on the level. For example, a
        /// level with a production value of 20 and a building-wide value of 50 yields 50. An
        /// unknown level skips the first scan but still reads the building-wide aspects. Missing
        /// aspects give 0 for the rate and the hours.
        /// </summary>
        public EResourceType GetResourceProduction(int _iLevel, 
            out double _fProductionPerHour, 
            out double _fStorageHours)
        {
            MDAspect _productionAspect = null;
            MDAspect _storageAspect = null;
            EResourceType _eResourceType = EResourceType.None;

            // GetById returns null for a level that is not in the collection. Unlike
            // GetLevelInformationById, this does not fall back to the last level.
            MDBuildingLevelData _dataLevelInformation = LevelInformation.GetById(_iLevel);
            if (_dataLevelInformation != null)
            {
                GetResourceProduction(_dataLevelInformation.Aspects, 
                    ref _eResourceType,
                    ref _productionAspect,
                    ref _storageAspect);
            }
            // Must run after the level scan so that building-wide values take precedence.
            GetResourceProduction(Aspects, ref _eResourceType, ref _productionAspect, ref _storageAspect);
 
            if (_productionAspect == null)
            {
                _fProductionPerHour = 0.0f;
            }
            else
            {
                _fProductionPerHour = _productionAspect.Value;
            }
            if (_storageAspect == null)
            {
                _fStorageHours = 0.0f;
            }
            else
            {
                _fStorageHours = _storageAspect.Value;
            }

            return _eResourceType;
        }

        #endregion

        #region resource storage methods
        /// <summary>
        /// Collects one entry per storage aspect type. A type seen a second time adds its Value
        /// into the entry already stored, so the result holds the sum of level and building-wide
        /// capacity. For example, level ProgressStorage 1000 plus building ProgressStorage 500
        /// gives 1500 under ProgressStorage. Aspect types other than the four storage types are
        /// ignored.
        /// </summary>
        private void GetResourceGlobalStorage(MDCollection<EAspectType, MDAspect> _aspects,
            Dictionary<EAspectType, MDAspect> _storageAspects)
        {
            if (_aspects != null)
            {
                foreach (MDAspect aspect in _aspects)
                {
                    switch (aspect.Id)
                    {
                        case EAspectType.ProgressStorage:
                        case EAspectType.SpeedupStorage:
                        case EAspectType.GrindStorage:
                        case EAspectType.CoolantStorage:
                            // Check, if aspect is already in dictionary
                            if (!_storageAspects.ContainsKey(aspect.Id))
                            {
                                _storageAspects.Add(aspect.Id, aspect);
                            }
                            else
                            {
                                MDAspect _sum = new MDAspect();
                                _sum.Id = aspect.Id;
                                _sum.Value = _storageAspects[aspect.Id].Value + aspect.Value;
                                _storageAspects[aspect.Id] = _sum;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Relies on GetResourceGlobalStorage returning null, never an empty list, when no storage
        /// aspect exists at level 1.
        /// </summary>
        public bool IsResourceGlobalStorageBuilding()
        {
            return GetResourceGlobalStorageType() != null;
        }

        public List<EResourceType> GetResourceGlobalStorageType()
        {
            List<double> _amounts;
            return GetResourceGlobalStorage(1, out _amounts);
        }

        /// <summary>
        /// Returns a list of resource types a certain building level stores and the global 
        /// storage capacity
        /// </summary>
        /// <param name="_iLevel"> Building level </param>
        /// <param name="_lAmounts"> 
        /// On return contains a list of storage capacities per resource type the required building 
        /// level adds 
        /// </param>
        public List<EResourceType> GetResourceGlobalStorage(int _iLevel, out List<double> _lAmounts)
        {
            // Both the level and the building-wide aspects are merged into this single dictionary,
            // so each storage type appears once in the result.
            Dictionary<EAspectType, MDAspect> _storageAspects = 
                new Dictionary<EAspectType, MDAspect>();
            // Both outputs stay null when nothing is stored; callers must check for null rather
            // than for an empty list.
            List<EResourceType> _lResourceTypes = null;
            _lAmounts = null;

            MDBuildingLevelData _dataLevelInformation = LevelInformation.GetById(_iLevel);
            if (_dataLevelInformation != null)
            {
                GetResourceGlobalStorage(_dataLevelInformation.Aspects, _storageAspects);
            }
            GetResourceGlobalStorage(Aspects, _storageAspects);

            if (_storageAspects.Count > 0)
            {
                _lResourceTypes = new List<EResourceType>();
                _lAmounts = new List<double>();
                // The two lists are filled in lockstep, so _lAmounts[i] is the capacity for
                // _lResourceTypes[i]. Their order follows dictionary enumeration and is not fixed
                // by resource type.
                foreach (MDAspect _storageAspect in _storageAspects.Values)
                {
                    switch (_storageAspect.Id)
                    {
                        case EAspectType.ProgressStorage:
                            _lAmounts.Add(_storageAspect.Value);
                            _lResourceTypes.Add(EResourceType.ProgressResource);
                            break;
                        case EAspectType.SpeedupStorage:
                            _lAmounts.Add(_storageAspect.Value);
                            _lResourceTypes.Add(EResourceType.SpeedupResource);
                            break;
                        case EAspectType.GrindStorage:
                            _lAmounts.Add(_storageAspect.Value);
                            _lResourceTypes.Add(EResourceType.GrindResource);
                            break;
                        case EAspectType.CoolantStorage:
                            _lAmounts.Add(_storageAspect.Value);
                            _lResourceTypes.Add(EResourceType.Coolant);
                            break;
                    }
                }
            }
            return _lResourceTypes;
        }
        #endregion

        /// <summary>
        /// Returns the cumulative build costs with all speedup resources necessary.
        /// <param name="_iLevel">Building level to build.</param>
        /// <param name="_iCompleteBuildTimeSeconds">The time with unlimited helpers.</param>
        /// </summary>
        public MDCollection<EResourceType, MDResourceAmount> GetCompleteBuildResourceRequirements(
            int _iLevel, out int _iCompleteBuildTimeSeconds)
        {
            // Unknown levels fall back to the last defined level, so asking beyond the maximum
            // returns the top level's time and costs.
            MDBuildingLevelData _dataLevel = GetLevelInformationById(_iLevel);
            // The build time is returned as stored, including the -1 default when the XML gives no
            // time.
            _iCompleteBuildTimeSeconds = _dataLevel.BuildTimeSeconds;
            // Returns the live collection from the level data, not a copy.
            return _dataLevel.BuildResourceRequirements;
        }

        /// <summary>
        /// Returns the cumulative build costs with all speedup resources necessary.
        /// <param name="_iLevel">Building level to build.</param>
        /// </summary>
        public MDCollection<EResourceType, MDResourceAmount> 
            GetCompleteBuildResourceRequirements(int _iLevel)
        {
            MDBuildingLevelData _dataLevel = GetLevelInformationById(_iLevel);
            return _dataLevel.BuildResourceRequirements;
        }

        /// <summary>
        /// Returns the building level information from the list of informations. If the required
        /// level is not in the list, the last known level inofrmation is returned!
        /// </summary>
        /// <param name="_iLevel">Target building level, which informations to return.</param>
        public MDBuildingLevelData GetLevelInformationById(int _iLevel)
        {
            MDBuildingLevelData _dataLevel = LevelInformation.GetById(_iLevel);
            if (_dataLevel == null)
            {
                _dataLevel = LevelInformation.GetLast();
            }

            return _dataLevel;
        }

        /// <summary>
        /// Returns the cumulative upgrade costs with all speedup resources necessary.
        /// <param name="_iLevel">Building level to build.</param>
        /// <param name="_bInstant">Return instant costs (all speedup resources).</param>
        /// </summary>
        public MDCollection<EResourceType, MDResourceAmount> GetUpgradeResourceRequirements(
            int _iLevel, bool _bInstant)
        {
            MDBuildingLevelData _dataLevel = LevelInformation.GetById(_iLevel);
            if (_dataLevel == null)
            {
                _dataLevel = LevelInformation.GetLast();
            }

            // The non-instant path returns the stored collection itself. The instant path builds a
            // new one so that the premium added below never changes the static level data.
            if (!_bInstant)
            {
                return _dataLevel.UpgradeResourceRequirements;
            }
            else
            {
                MDCollection<EResourceType, MDResourceAmount> _collection =
                    new MDCollection<EResourceType, MDResourceAmount>();
                // Each amount is copied into a fresh MDResourceAmount, so editing the result
                // leaves the originals untouched.
                foreach (MDResourceAmount _resource in _dataLevel.UpgradeResourceRequirements)
                {
                    MDResourceAmount _instant = new MDResourceAmount();
                    _instant.Id = _resource.Id;
                    _instant.Amount = _resource.Amount;
                    _collection.Add(_instant);
                }
                // The instant result always contains a SpeedupResource entry and a Premium entry,
                // each starting at 0 when the level does not list them.
                MDResourceAmount _speedup = _collection.GetByKey(EResourceType.SpeedupResource);
                if (_speedup == null)
                {
                    _speedup = new MDResourceAmount();
                    _speedup.Id = EResourceType.SpeedupResource;
                    _speedup.Amount = 0.0f;
                    _collection.Add(_speedup);
                }
                MDResourceAmount _premium = _collection.GetByKey(EResourceType.Premium);
                if (_premium == null)
                {
                    _premium = new MDResourceAmount();
                    _premium.Id = EResourceType.Premium;
                    _premium.Amount = 0.0f;
                    _collection.Add(_premium);
                }

                // The premium that replaces waiting time is added on top of any premium the level
                // already requires. For example, an existing premium of 5 plus an exchange value
                // of 12 gives 17. The upgrade time may be the -1 default when none is configured.
                _premium.Amount += 
                    MDTimeExchange.GetConstructionPremiumExchange(_dataLevel.UpgradeTimeSeconds);  
                return _collection;
            }
        }

        /// <summary>
        /// Returns the PickingBoxSet that is fitting for the given level and the asset of the
        /// asset set with the given index. If the respective asset doesn't have a PickingBox set 
        /// with the given index, a set containing a default box is returned. If the asset is null 
        /// or the aset of assets is missing, the returned set is empty.
        /// </summary>
        /// <param name="_level">The building's level to check.</param>
        /// <param name="_setIndex">The Index of the asset set that should be taken into consideration.</param>
        /// <returns>The picking box set.</returns>
        public List<MDPickingBox> GetPickingBoxSet(int _level, int _setIndex)
        {
            // The picking boxes come from the world asset, not the UI asset.
            MDAssetReference _asset = Visuals.GetAssetForLevel(_level, _setIndex);
            if (_asset != null)
            {
                return _asset.PickingBoxSet;
            }
            // A new empty list is created on every call when no asset matches, so callers can
            // iterate the result without a null check.
            return new List<MDPickingBox>(); // empty list
        }

        /// <summary>
        /// Same lookup order as GetMesh, but it reads each level entry's AssetUI instead of its
        /// Asset.
        /// </summary>
        public MDMeshInfo GetMeshUI(int _level, EAssetType _type, EMeshState _meshState,
            int _setIndex)
        {
            // Units take their meshes from the unit data in MDMain, not from this building's
            // visuals. An unknown unit type yields null.
            if (Unit != EUnitType.None)
            {
                MDUnit unitData = MDMain.Instance.Units.GetByKey(Unit);
                if (unitData != null)
                {
                    return unitData.GetMeshUI(_level, _type, _meshState, _setIndex);
                }
                return null;
            }
            else                
            {
            
                MDAssetReference _asset = Visuals.GetUIAssetForLevel(_level, _setIndex);
                if (_asset != null)
                {
                    MDMeshInfo _assetMesh;
                    // Try to find a mesh with matching AssetType and state.
                    if (_asset.TryGetMeshByAssetType(_type, _meshState, out _assetMesh))
                    {
                        return _assetMesh;
                    }
                    // Try default state with matching AssetType.
                    if (_asset.TryGetMeshByAssetType(_type, EMeshState.Default, out _assetMesh))
                    {
                        return _assetMesh;
                    }
                    // Fallback: Try default state with no AssetType.
                    if (_asset.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default,
                        out _assetMesh))
                    {
                        return _assetMesh;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Tries to return a mesh that is assigned to the AssetSet with the given index and is 
        /// assigned to a level no lower than the given one while still being the highest possible 
        /// one. Within that Asset, a mesh is searched that matches the given Type and State. If 
        /// that's not possible, an item with the exact same AssetType but the Default State will 
        /// be returned. If there is no such mesh either, the first one with AssetType None and the
        /// Default State will be returned.
        /// If any of these steps fails, null is returned.
        /// </summary>
        /// <param name="_level">The building's level to check.</param>
        /// <param name="_type">The requested AssetType.</param>
        /// <param name="_meshState">The requested MeshState.</param>
        /// <param name="_setIndex">Index of the asset set that should be used.</param>
        /// <returns>The requested mesh in the fitting state.</returns>
        public MDMeshInfo GetMesh(int _level, EAssetType _type, EMeshState _meshState, 
            int _setIndex)
        {
            // When Unit is set, the field represents a unit, so the mesh is delegated entirely to
            // the unit's data.
            if (Unit != EUnitType.None)
            {
                MDUnit unitData = MDMain.Instance.Units.GetByKey(Unit);
                if (unitData != null)
                {
                    return unitData.GetMesh(_level, _type, _meshState, _setIndex);
                }
                return null;
            }
            else
            {
                
                // Three lookups run from most to least specific: the exact type and state, then
                // the type in its default state, then the untyped default. The first hit wins.
                MDAssetReference _asset = Visuals.GetAssetForLevel(_level, _setIndex);
                if (_asset != null)
                {
                    MDMeshInfo _assetMesh;
                    // Try to find a mesh with matching AssetType and state.
                    if (_asset.TryGetMeshByAssetType(_type, _meshState, out _assetMesh))
                    {
                        return _assetMesh;
                    }
                    // Try default state with matching AssetType.
                    if (_asset.TryGetMeshByAssetType(_type, EMeshState.Default, out _assetMesh))
                    {
                        return _assetMesh;
                    }
                    // Fallback: Try default state with no AssetType.
                    if (_asset.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default,
                        out _assetMesh))
                    {
                        return _assetMesh;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the shadows and decals for the given level using the number of the asset set
        /// as well as for the given level. If there are no shadow decals defined in the respective
        /// set, null is returned.
        /// </summary>
        /// <param name="_level">The building's level.</param>
        /// <param name="_setIndex">The asset set's index.</param>
        /// <returns>The fitting shadow decal object or null.</returns>
        public MDAssetShadowDecals GetShadowDecals(int _level, int _setIndex)
        {
            // Units again delegate to their own data. Buildings read the decals of the asset
            // chosen by level.
            if (Unit != EUnitType.None)
            {
                MDUnit unitData = MDMain.Instance.Units.GetByKey(Unit);
                if (unitData != null)
                {
                    return unitData.GetShadowDecals(_level, _setIndex);
                }
                return null;
            }
            else
            {
                
                return Visuals.GetShadowDecalsForLevel(_level, _setIndex);
            }
        }
        
    }

    /// <summary>
    /// Every reference made while a LoadContext is active registers itself on construction, so that
    /// the ReferenceId can be resolved into Reference once loading finishes. References constructed
    /// outside a load are not registered.
    /// </summary>
    public class MDReference<T> : IReference where T : MDIntCollectionItem
    {
        public MDReference()
        {
            if (LoadContext.Current != null)
            {
                LoadContext.Current.AddReference(this);
            }
        }

        /// <summary>
        /// The referenced object's ID.
        /// DO NOT REMOVE: LoadContext needs public int field named ReferenceId!
        /// </summary>
        [DefaultValue(-1)]
        [XmlAttribute]
        public int ReferenceId = -1;

        /// <summary>
        /// Used for designer editing data.
        /// </summary>
        [XmlAttribute]
        public string ReferenceIdString;

        /// <summary>
        /// Resolved at load time and never written to XML.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public T Reference;
    }

    [XmlType("BuildingVisuals")]
    public class MDBuildingVisuals
    {
        [Localize]
        public string DisplayName;

        [Localize]
        [DefaultValue("")]        
        public string DescriptionShort;

        [Localize]
        public string Description;

        public string Icon;

        public string IconDisabled;

        /// <summary>
        /// Describes ordering of the building within the building list's
        /// user interface. 0 being the first.
        /// </summary>
        public int UIOrder;

        /// <summary>
        /// Each set is an array of level entries. The level lookups below assume that every array
        /// is sorted by ascending Level.
        /// </summary>
        [XmlArrayItem("Set")]
        public List<MDLevelAssetReference[]> AssetSets;

        /// <summary>
        /// Returns the asset set with the given set index. If there are no sets to return 
        /// (count == 0) or the index is not valid (smaller than the count),
        /// null is returned.
        /// </summary>
        /// <param name="_index">The index of the set that should be returned.</param>
        /// <returns>The set with the given index or null.</returns>
        internal MDLevelAssetReference[] GetAssetSet(int _index)
        {
            // Returns null for an index at or beyond Count, or when no sets were loaded.
            if (AssetSets != null && AssetSets.Count > _index)
            {
                return AssetSets[_index];
            }
            return null;
        }
        
        /// <summary>
        /// Tries to return a asset that is assigned to the AssetSet with the given index and is
        /// assigned to a level no lower than the given one while still being the highest possible
        /// one. If that's not possible, null is returned.
        /// </summary>
        /// <param name="_level">The building's level to check.</param>
        /// <param name="_setIndex">Index of the asset set that should be used.</param>
        /// <returns>The fitting asset or null.</returns>
        internal MDAssetReference GetAssetForLevel(int _level, int _setIndex)
        {
            // Walks the ascending entries and keeps the last one whose Level is not above the
            // requested level. For example, entries at levels 1, 5 and 10 give the level-5 asset
            // for level 7 and the level-10 asset for level 12. A level below the first entry
            // yields null.
            MDLevelAssetReference[] _assetSet = GetAssetSet(_setIndex);
            MDAssetReference _returnValue = null; // No asset possible, return null.
            if (_assetSet != null)
            {
                for (int _i = 0; _i < _assetSet.Length; _i++)
                {
                    if (_assetSet[_i].Level > _level)
                    {
                        break; // Found fitting item or None at all, stop searching.
                    }
                    _returnValue = _assetSet[_i].Asset;
                }
            }
            return _returnValue;
        }

        /// <summary>
        /// Returns the list of shadow decals for the given level and asset set's index. 
        /// If there is no entry for the shadow decal list of the given level or index, null is 
        /// returned.
        /// </summary>
        /// <param name="_level">The building's level to check.</param>
        /// <param name="_setIndex">The asset set's index that should be taken into consideration.
        /// </param>
        /// <returns>The fitting shadow decal list or null.</returns>
        internal MDAssetShadowDecals GetShadowDecalsForLevel(int _level, 
            int _setIndex)
        {
            MDLevelAssetReference[] _setAssets = GetAssetSet(_setIndex);
            MDAssetShadowDecals _returnValue = null;
            if (_setAssets != null)
            {
                for (int _i = 0; _i < _setAssets.Length; _i++)
                {
                    if (_setAssets[_i].Level > _level)
                    {
                        break;
                    }
                    // The decals come from the last matching entry, even when that entry's
                    // ShadowDecals is null and an earlier entry had some.
                    _returnValue = _setAssets[_i].Asset.ShadowDecals;
                }
            }
            return _returnValue;
        }

        internal MDAssetReference GetUIAssetForLevel(int _level, int _setIndex)
        {
            MDLevelAssetReference[] _assetSet = GetAssetSet(_setIndex);
            MDAssetReference _returnValue = null; // No asset possible, return null;
            if (_assetSet != null)
            {
                for (int _i = 0; _i < _assetSet.Length; _i++)
                {
                    if (_assetSet[_i].Level > _level)
                    {
                        break; // Found fitting item or None at all, stop searching.
                    }
                    // The result is the AssetUI of the selected entry, which may be null even when
                    // a world asset exists.
                    _returnValue = _assetSet[_i].AssetUI;
                }
            }
            return _returnValue;
        }
    }

    [XmlType("BuildingLevelInformation")]
    public class MDBuildingLevelInfromation : MDIntCollectionItem
    {
        /// <summary>
        /// Time that a building will take to be build with unlimited helpers.
        /// 
        /// Attention: time per speedup helper is fixed! 
        /// </summary>    
        [DefaultValue(0)]
        public int BuildTimeSeconds;

        /// <summary>
        ///  Time that a building will take to be upgraded to the next level
        /// with unlimited helpers.
        /// 
        /// Attention: time per speedup helper is fixed! 
        /// </summary>    
        [DefaultValue(0)]
        public int UpgradeTimeSeconds;

        public MDCollection<EResourceType, MDResourceAmount> BuildResourceRequirements =
            new MDCollection<EResourceType, MDResourceAmount>();

        public MDCollection<EResourceType, MDResourceAmount> UpgradeResourceRequirements =
            new MDCollection<EResourceType, MDResourceAmount>();
    }

    [XmlType("BuildingLevelInformationSet")]
    public class MDBuildingLevelInformationSet : MDIntCollectionItem
    {
        public MDCollection<MDBuildingLevelInfromation> LevelInformation =
            new MDCollection<MDBuildingLevelInfromation>();
    }

    /// <summary>
    /// Scaling factors applied to a shared level information set. The two time factors default to
    /// 1.0, which leaves times unchanged.
    /// </summary>
    public class MDBuildingLevelInformationSetReference :
        MDReference<MDBuildingLevelInformationSet>
    {
        /// <summary>
        /// Time that a building will take to be build or upgraded with unlimited helpers.
        /// 
        /// Attention: time per speedup helper is fixed! 
        /// </summary>    
        [DefaultValue(1)]
        public double BuildTimeSecondsFactor = 1.0;

        [DefaultValue(1)]
        public double UpgradeTimeSecondsFactor = 1.0;

        /// <summary>
        /// Factor: How expensive is building the building.
        /// </summary>
        public MDCollection<EResourceType, MDResourceAmount> BuildResourceRequirementsFactor =
            new MDCollection<EResourceType, MDResourceAmount>();

        public MDCollection<EResourceType, MDResourceAmount> UpgradeResourceRequirementsFactor =
            new MDCollection<EResourceType, MDResourceAmount>();
    }

    [XmlType("BuildingRequirement")]
    public class MDBuildingRequirement : MDCollectionItem<EAspectType>
    {
        /// <summary>
        /// Both the level and the amount default to 1 and are written as XML attributes. A value
        /// equal to the default is omitted on write.
        /// </summary>
        [DefaultValue(1)]
        [XmlAttribute]
        public int Level = 1;

        [DefaultValue(1)]
        [XmlAttribute]
        public int Amount = 1;
    }

    /// <summary>
    /// Contains a float-field for each building state.
    /// The pixel shader stores a list of 256 RGB colors (32 bit values) in a 16 * 16 floating
    /// point texture. Every color has an ID (Color ID) between 0 and 255.
    ///
    /// A building can have up to 256 different building states. A building
    /// state has a color ID between 0 and 255. If the building state equals the color
    /// ID the color with that ID is used for the color overlay in the pixel shader.
    ///
    /// Additionally there are 4 colors for alliances and players with specified color IDs.
    /// </summary>
    [XmlType("Colors")]
    public class MDColors : IXmlConvertable
    {
        #region Colors for Unit Alliance Stuff

        /// <summary>
        /// Each colour is stored as a hex string in the XML, paired with an XmlIgnore uint. Only
        /// the strings are serialized; the uint counterparts are not read from the XML.
        /// </summary>
        public string OwnPlayerColorHex;

        [XmlIgnore]
        public uint OwnPlayerColor;

        public string OwnPlayerTextColorHex;

        [XmlIgnore]
        public uint OwnPlayerTextColor;

        public string OtherPlayerColorHex;

        [XmlIgnore]
        public uint OtherPlayerColor;

        public string OtherPlayerTextColorHex;

        [XmlIgnore]
        public uint OtherPlayerTextColor;

        public string OwnAllianceColorHex;

        [XmlIgnore]
        public uint OwnAllianceColor;

        public string OwnAllianceTextColorHex;

        [XmlIgnore]
        public uint OwnAllianceTextColor;

        public string OtherAllianceColorHex;

        [XmlIgnore]
        public uint OtherAllianceColor;

        public string OtherAllianceTextColorHex;

        [XmlIgnore]
        public uint OtherAllianceTextColor;

        public string AlliedAllianceColorHex;

        [XmlIgnore]
        public uint AlliedAllianceColor;

        public string AlliedAllianceTextColorHex;

        [XmlIgnore]
        public uint AlliedAllianceTextColor;

        public string NAPAllianceColorHex;

        [XmlIgnore]
        public uint NAPAllianceColor;

        public string NAPAllianceTextColorHex;

        [XmlIgnore]
        public uint NAPAllianceTextColor;

        public string EnemyAllianceColorHex;

        [XmlIgnore]
        public uint EnemyAllianceColor;

        public string EnemyAllianceTextColorHex;

        [XmlIgnore]
        public uint EnemyAllianceTextColor;

        public string NPCColorHex;

        [XmlIgnore]
        public uint NPCColor;

        public string NPCTextColorHex;

        [XmlIgnore]
        public uint NPCTextColor;

        public string OutsidePlayAreaColorHex;

        [XmlIgnore]
        public uint OutsidePlayAreaColor;

        public string NewbieAreaColorHex;

        [XmlIgnore]
        public uint NewbieAreaColor;

        /// <summary>
        /// Asset types not listed here return 0.
        /// </summary>
        public uint GetTextColorByAssetType(EAssetType _type)
        {
            switch (_type)
            {
                case EAssetType.Player1:
                    return OwnPlayerTextColor;
                case EAssetType.Player2:
                    return OtherPlayerTextColor;
                case EAssetType.Alliance1:
                    return OwnAllianceTextColor;
                case EAssetType.Alliance2:
                    return OtherAllianceTextColor;
                case EAssetType.AlliedAlliance:
                    return AlliedAllianceTextColor;
                case EAssetType.EnemyAlliance:
                    return EnemyAllianceTextColor;
                case EAssetType.NAP:
                    return NAPAllianceTextColor;
                case EAssetType.NPC:
                    return NPCTextColor;
            }
            return 0u;
        }

        /// <summary>
        /// Asset types not listed here, including None, return 0, which ConvertColor turns into
        /// opaque black.
        /// </summary>
        public uint GetColorByAssetType(EAssetType _type)
        {
            switch (_type)
            {
                case EAssetType.Player1:
                    return OwnPlayerColor;
                case EAssetType.Player2:
                    return OtherPlayerColor;
                case EAssetType.Alliance1:
                    return OwnAllianceColor;
                case EAssetType.Alliance2:
                    return OtherAllianceColor;
                case EAssetType.AlliedAlliance:
                    return AlliedAllianceColor;
                case EAssetType.EnemyAlliance:
                    return EnemyAllianceColor;
                case EAssetType.NAP:
                    return NAPAllianceColor;
                case EAssetType.NPC:
                    return NPCColor;
            }

            return 0u;
        }

        /// <summary>
        /// The low byte is red, the next is green and the third is blue; the top byte is ignored
        /// and alpha is always 1. For example, 0x00FF8000 gives r = 0, g = 128/255 and b = 1.
        /// </summary>
        public Vector4 ConvertColor(uint _color)
        {
            byte r = (byte)_color;
            byte g = (byte)((_color) >> 8);
            byte b = (byte)((_color) >> 16);
            return new Vector4(r, g, b, 255.0f) / 255.0f;
        }

        #endregion
    }

    /// <summary>
    /// For fields without an initializer, DefaultValue only decides whether the serializer omits
    /// the value on write. The field's actual starting value is 0 for numbers unless the XML
    /// supplies one.
    /// </summary>
    [XmlType("Combat")]
    public class MDCombat : IXmlConvertable
    {
        /// <summary>
        /// Maximum level for individual units.
        /// </summary>
        [DefaultValue(30)]
        public int MaxIndividualUnitLevel;

        /// <summary>
        /// Maximum level for individual units.
        /// </summary>
        [DefaultValue(41)]
        public int MaxUnitLevel;

        /// <summary>
        /// Maximum level tactical weapons can be upgraded to.
        /// </summary>
        [DefaultValue(30)]
        public int MaxTacticalWeaponLevel;

        /// <summary>
        /// Region based search is done in a square area around a guard with this side length.
        /// Value = 0 means that this field is ignored.
        /// </summary>
        [DefaultValue(0)]
        public int MaxAttackDistanceRegion;

        /// <summary>
        /// If a player attacks with units that are guarded by an outpost and if the 
        /// player's HQ is closer to the outpost than the earth playarea border plus that 
        /// value then the player base will be attacked instead of the left match.
        /// </summary>
        [DefaultValue(5)]
        public int PlayerAttackRangeNewbieArea;

        /// <summary>
        /// If a player attacks with boss units and if the 
        /// player's HQ is closer to the boss camp than 
        /// that value then the player base will be attacked instead of the left match.
        /// </summary>
        [DefaultValue(10)]
        public int PlayerAttackTerritoryCheckRange;

        /// <summary>
        /// Radius around camp in which players are tracked.
        /// </summary>
        [DefaultValue(25)]
        public int BossCampFollowPlayerCheckRange;

        /// <summary>
        /// Minimum time before camp starts to actively track another player, after it has left its
        /// place once. 10 minutes.
        /// </summary>
        [DefaultValue(600)]
        public int BossCampFollowPlayerCooldownSecondsMin;

        /// <summary>
        /// Maximum time before camp starts to actively track another player, after it has left its
        /// place once. 30 minutes.
        /// </summary>
        [DefaultValue(1800)]
        public int BossCampFollowPlayerCooldownSecondsMax;

        /// <summary>
        /// Minimum distance to player base a new boss camp is spawning
        /// </summary>
        [DefaultValue(15)]
        public int BossCampSpawnDistance;

        /// <summary>
        /// Minimum distance of boss camp t target territory
        /// </summary>
        [DefaultValue(3)]
        public int BossCampSpawnDistanceRelocate;

        /// <summary>
        /// Radius around spawn position that's searched for valid terrain.
        /// </summary>
        [DefaultValue(10)]
        public int BossCampSearchRadius;

        /// <summary>
        /// Radius around target territory that's searched for valid terrain.
        /// </summary>
        [DefaultValue(4)]
        public int BossCampSearchRadiusRelocate;

        /// <summary>
        /// Sets the number of samples per angled segment, set b.i. 30, 45 or 60.
        /// Larger value means better spread but also more computations.
        /// </summary>
        [DefaultValue(30)]
        public int BossCampSearchSamples;

        /// <summary>
        /// Sets the level delta in an area where boss camp terrotory is spawned and 
        /// relocated
        /// </summary>
        [DefaultValue(1.0)]
        public double BossCampTerrotoryLevelDelta;

        /// <summary>
        /// Attack job threads per seconds. Should be a dividable of 60, so set 10, 12, 15, 30.
        /// </summary>
        [DefaultValue(10)]
        public int StepsPerSecond;

        /// <summary>
        /// Number of resolution levels per unit that decides how at what levels 
        /// remaining HP should be remembered as remainig HP. Note, HP cannot be set zero and 
        /// every HPResolution's power currently is being copied as an overhead.
        /// </summary>
        [DefaultValue(16)]
        public int HpResolution;

        /// <summary>
        /// Factor used for automated balancing throughout levels. New HP = HP * 
        /// LevelIncreaseFactorHitpoints ^ (level - 1.0)
        /// </summary>
        [DefaultValue(1.1)]
        public double LevelIncreaseFactorHitpoints;

        /// <summary>
        /// Factor used for automated balancing throughout levels. 
        /// New damage/salvo = damage/salvo * LevelIncreaseFactorDamage ^ (level - 1.0)
        /// </summary>
        [DefaultValue(1.1)]
        public double LevelIncreaseFactorDamage;

        /// <summary>
        /// Standard duration in seconds to calculate a simulation from the AI. New own rounds
        /// will be simulated until a new units is produced, costing more again.
        /// </summary>
        [DefaultValue(120)]
        public int StandardDurationSeconds;

        /// <summary>
        /// Tolerated duration in seconds that a player's round can be shorter then the adjusted
        /// standard duration.
        /// </summary>
        [DefaultValue(20)]
        public int AttackerDurationToleranceSeconds;

        /// <summary>
        /// Tolerated duration in seconds that a player's round can be longer then the AI
        /// adjusted standard duration.
        /// </summary>
        [DefaultValue(5)]
        public int SimulationDurationToleranceSeconds;

        /// <summary>
        /// Maximum aim deviation in ° per second that a tower can have and still target/hit 
        /// a target.
        /// </summary>
        [DefaultValue(2.5)]
        public double AllowedAimDeviation;

        /// <summary>
        /// Not serialized; it holds a form of AllowedAimDeviation that is not read from the XML.
        /// </summary>
        [XmlIgnore]
        public long IntAllowedAimDeviation;

        /// <summary>
        /// Mobile towers like fighters and howitzers will look first up to 
        /// the next 3 enemies before deciding to look after all enemies from front.
        /// </summary>
        [DefaultValue(8)]
        public double MobileDefenseLookDownFields;

        /// <summary>
        /// Not serialized; an integer counterpart of MobileDefenseLookDownFields that is not read
        /// from the XML.
        /// </summary>
        [XmlIgnore]
        public int IntMobileDefenseLookDownFields;

        /// <summary>
        /// Time in seconds during the playout when units going into stage two.
        /// </summary>
        [DefaultValue(5)]
        public int PlayoutDurationStageTwo;

        /// <summary>
        /// Minimal spawn delay for units in seconds. Unit groups will not look like clusters if 
        /// not this delay is chosen bigger then ZeroDamageDuration. If it is chosen to be 1 second, 
        /// there will be more units generated then countable (over 9000), being resulting in 
        /// version conflicts.
        /// </summary>
        [DefaultValue(10)]
        public int MinSpawnDelay;

        /// <summary>
        /// Duration in seconds for evacuating base (after features like EMP seconds are gone)
        /// </summary>
        [DefaultValue(10)]
        public int EvacuationDuration;

        /// <summary>
        /// Maximum deviation in seconds where a unit can still be added to the playout despite
        /// no more time left.
        /// </summary>
        [DefaultValue(2)]
        public double MaxUnitPlayoutOffset;

        public MDAssetReference EvacuationTransporter;

        public int PlayoutDurationTacticalWeapon;

        public float CombatEndTimeout;

        /// <summary>
        /// Step length in seconds. For example, 10 steps per second gives 0.1. A StepsPerSecond of
        /// 0 yields positive infinity, because the division is done in double.
        /// </summary>
        [XmlIgnore]
        public double SecondsPerStep
        {
            get { return 1.0 / StepsPerSecond; }
        }

        [XmlIgnore]
        public int GridResolution
        {
            // Read through MDMain on every access, so MDMain.Instance and its Globals must be
            // loaded first.
            get { return MDMain.Instance.Globals.Math.ShiftMultiplier; }
        }

        /// <summary>
        /// Number of points awarded to a player when destroying a building with a common item.
        /// </summary>
        [DefaultValue(3)]
        public int ItemPointsCommon;

        /// <summary>
        /// Number of points awarded to a player when destroying a building with an epic item.
        /// </summary>
        [DefaultValue(1)]
        public int ItemPointsEpic;

        /// <summary>
        /// Keyed by building shape. Left null when the XML omits it, because it has no initializer.
        /// </summary>
        public MDCollection<EBuildingShape, MDCombatRuin> Ruins;

        public MDCombatEffects Effects;

        public MDCollection<EBuildingShape, MDCombatShapeEffects> EffectsShape;

        public MDCombatIcons Icons;
    }

    public class MDCombatEffects
    {
        /// <summary>
        /// Starting from an empty array means a missing ImpactExplosions element yields zero
        /// entries instead of null.
        /// </summary>
        public MDCombatEffects()
        {
            ImpactExplosions = new string[0];
        }

        [ExternalFileReference]
        public string PlayoutGround;

        [ExternalFileReference]
        public string PlayoutAir;

        [ExternalFileReference]
        public string Evacuation;

        [ExternalFileReference]
        public string Spawner;

        [ExternalFileReference]
        public string Dust;

        [ExternalFileReference]
        public string SteamrollLift;

        [ExternalFileReference]
        public string SteamrollDamage;

        [ExternalFileReference]
        public string Shockwave;

        [ExternalFileReference]
        public string RotorBanana;

        [ExternalFileReference]
        public string[] ImpactExplosions;
    }

    public class MDCombatShapeEffects : MDCollectionItem<EBuildingShape>
    {
        /// <summary>
        /// The empty arrays let callers iterate Explosions and ExplosionsLow without a null check
        /// when the XML omits them.
        /// </summary>
        public MDCombatShapeEffects()
        {
            Explosions = new string[0];
            ExplosionsLow = new string[0];
        }

        [ExternalFileReference]
        public string[] Explosions;

        [ExternalFileReference]
        public string[] ExplosionsLow;

        [ExternalFileReference]
        public string Heal;

        [ExternalFileReference]
        public string EmpEffect;
    }
}
