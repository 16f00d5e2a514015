/*
 * Describes one unit type in the static game data as read by XmlSerializer, and answers per-level
 * questions about it at runtime. Serialized fields hold design values such as movement, costs,
 * shape, level data and steamroll damage tables. XmlIgnore fields hold integer or per-level forms
 * that stay at their defaults until other code assigns them. Mesh lookups go from MDUnit into
 * MDUnitVisuals, which picks the entry for a level from an ordered per-set array, and then into
 * the asset reference, with fallbacks. Hitpoint and steamroll lookups read combat constants from
 * the MDMain singleton, so it must be loaded first.
 */
using GameStaticData.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    [XmlType("Unit")]
    public class MDUnit : MDCollectionItem<EUnitType>, IXmlConvertable
    {
        internal static void VersionChangeReset()
        {
        }

        [DefaultValue(0)]
        public int ArmyPoints;
        public ECombatSide Side;
        public EPlacementLayer PlacementLayer;
        public EUnitCategory UnitCategory;
        [DefaultValue(false)]
        public Boolean NeedsUnlock;
        [DefaultValue(EUnitCategory.None)]
        public EUnitCategory TargetUnitCategory;
        [DefaultValue(0)]
        public Double MovementSpeed;
        [DefaultValue(0)]
        public Double MovementAcceleration;
        [DefaultValue(0)]
        public Double MovementDeceleration;
        /// <summary>
        /// True only for defense-side units with a positive MovementSpeed; a Defense unit with
        /// speed 0 gives false.
        /// </summary>
        [XmlIgnore]
        public Boolean IsMobileDefense { get { return Side == ECombatSide.Defense && CanMove; } }
        [XmlIgnore]
        public Boolean CanMove { get { return MovementSpeed > 0; } }
        [DefaultValue(EUnitFlag.None)]
        public EUnitFlag Flags;
        /// <summary>
        /// A unit has hitpoints unless the NoHitpoints bit is set in Flags; other flag bits do not
        /// affect this.
        /// </summary>
        [XmlIgnore]
        public Boolean HasHitpoints { get { return !Flags.HasFlag(EUnitFlag.NoHitpoints); } }
        [XmlIgnore]
        public Boolean IsHeadquarters { get { return Id == EUnitType.BLDHeadquarters; } }
        [XmlIgnore]
        public Boolean IsDefenseSpawner { get { return Id == EUnitType.DEFSpawner; } }
        /// <summary>
        /// Exactly three building types count: the headquarters and the two research buildings.
        /// Every other Id gives false.
        /// </summary>
        [XmlIgnore]
        public Boolean IsNPCUniqueBuilding
        {
            get
            {
                switch (Id)
                {
                    case EUnitType.BLDHeadquarters:
                    case EUnitType.BLDOffResearch:
                    case EUnitType.BLDDefResearch:
                        return true;

                    default:
                        return false;
                }
            }
        }
        /// <summary>
        /// The initializer must match DefaultValue(true). XmlSerializer skips writing a true value,
        /// and it leaves the initializer in place when the element is absent, so a unit is
        /// buildable unless the data says false.
        /// </summary>
        [DefaultValue(true)]
        public Boolean IsUserBuildable = true;
        /// <summary>
        /// Every unit can be upgraded except the defense spawner and the mud terrain type.
        /// </summary>
        [XmlIgnore]
        public Boolean IsUpgradable
        {
            get
            {
                switch (Id)
                {
                    case EUnitType.DEFSpawner:
                    case EUnitType.NeutTerrainMud:
                        return false;

                    default:
                        return true;
                }
            }
        }

        [DefaultValue(0)]
        public int CommandPointCost;
        [DefaultValue(0)]
        public int SupportPointCost;

        [XmlIgnore]
        public EUnitType Type { get { return Id; } }
        /// <summary>
        /// The initializer equals the DefaultValue so that units without this element keep the same
        /// value after a write-and-read round trip.
        /// </summary>
        [DefaultValue(999999.99)]
        public Double NPCPlacementOrder = 999999.99;
        public MDUnitBlockingDefinitionReference PlacementBlocker;
        [DefaultValue(1.0)]
        public Double ShapeWidth = 1.0;
        [DefaultValue(1.0)]
        public Double ShapeHeight = 1.0;
        public MDUnitWeapon Weapon;
        public MDCollection<MDUnitLevelData> LevelInformation = new MDCollection<MDUnitLevelData>();
        public MDUnitLevelInformationSetReference LevelInformationSet;
        public MDCollection<EAspectType, MDBuildingRequirement> BuildingRequirements = new MDCollection<EAspectType, MDBuildingRequirement>();
        /// <summary>
        /// Levels are 1-based: level n reads HitpointsByLevel[n - 1]. Any level below 1 or above
        /// MaxUnitLevel falls back to the last level; for example, with MaxUnitLevel 10, both 0 and
        /// 11 read index 9. HitpointsByLevel must hold at least MaxUnitLevel entries beforehand, or
        /// the index throws.
        /// </summary>
        public long GetHitpoints(int _iLevel)
        {
            if (_iLevel < 1 || _iLevel > MDMain.Instance.Combat.MaxUnitLevel)
                return HitpointsByLevel[(int)(MDMain.Instance.Combat.MaxUnitLevel - 1)];
            
            return HitpointsByLevel[_iLevel - 1];
        }
        public MDResourceAmount DestructionReward;
        [DefaultValue(false)]
        public Boolean CountsForDestructionVictory;

        /// <summary>
        /// These are integer forms of serialized values. XmlIgnore keeps them out of the data file,
        /// so they stay at zero or null until assigned.
        /// </summary>
        [XmlIgnore]
        public Int64 IntMovementSpeed;
        [XmlIgnore]
        public Int64 IntMovementAcceleration;
        [XmlIgnore]
        public Int64 IntMovementDeceleration;
        [XmlIgnore]
        public Int64[] HitpointsByLevel;
        [XmlIgnore]
        public Int32 IntShapeWidth;
        [XmlIgnore]
        public Int32 IntShapeHeight;
        [XmlIgnore]
        public UInt64 ShapeKey;

        [XmlIgnore]
        public MDResourceAmount[] LootRewardByLevel;
        [DefaultValue(1.0)]
        public Double SteamrollerSpeed = 1.0;
        [XmlIgnore]
        public Int32 IntSteamrollerSpeed;
        public MDCollection<EUnitCategory, MDUnitCategoryDamage> SteamrollCategoryDamage = new MDCollection<EUnitCategory, MDUnitCategoryDamage>();
        public MDCollection<EUnitType, MDUnitTypeDamage> SteamrollDamage = new MDCollection<EUnitType, MDUnitTypeDamage>();
        public MDCollection<EUnitCategory, MDUnitCategoryDamage> SteamrollerCategoryDamage = new MDCollection<EUnitCategory, MDUnitCategoryDamage>();
        public MDCollection<EUnitType, MDUnitTypeDamage> SteamrollerDamage = new MDCollection<EUnitType, MDUnitTypeDamage>();
        public MDUnitCounterAttackValues CounterAttack = new MDUnitCounterAttackValues();
        public MDUnitVisuals Visuals = new MDUnitVisuals();
        /// <summary>
        /// Looks up this unit's tables using the other unit. An entry for its exact Type wins;
        /// otherwise an entry for its UnitCategory is used; otherwise the result is 0. The level's
        /// amount is multiplied by HpResolution; for example, amount 5 with HpResolution 1000 gives
        /// 5000.
        /// </summary>
        public Int64 GetSteamrollDamage(int _iLevel, MDUnit _steamrollee)
        {
            var damageByType = SteamrollDamage.GetByKey(_steamrollee.Type);
            if (damageByType != null)
                return damageByType.GetDamageAmount(_iLevel) * MDMain.Instance.Combat.HpResolution;


            var damageByCategory = SteamrollCategoryDamage.GetByKey(_steamrollee.UnitCategory);
            if (damageByCategory != null)
                return damageByCategory.GetDamageAmount(_iLevel) * MDMain.Instance.Combat.HpResolution;

            return 0;
        }
        /// <summary>
        /// Uses the same lookup order as GetSteamrollDamage, but against the Steamroller tables and
        /// keyed by the given _steamroller unit.
        /// </summary>
        public Int64 GetSteamrollerDamage(int _iLevel, MDUnit _steamroller)
        {
            var damageByType = SteamrollerDamage.GetByKey(_steamroller.Type);
            if (damageByType != null)
                return damageByType.GetDamageAmount(_iLevel) * MDMain.Instance.Combat.HpResolution;


            var damageByCategory = SteamrollerCategoryDamage.GetByKey(_steamroller.UnitCategory);
            if (damageByCategory != null)
                return damageByCategory.GetDamageAmount(_iLevel) * MDMain.Instance.Combat.HpResolution;

            return 0;
        }
        /// <summary>
        /// Takes the UI asset for the level and set, then tries three meshes in turn: the requested
        /// type and state, then the requested type in the Default state, then the None type in the
        /// Default state. Returns null if no asset exists for the level or none of the three is
        /// found.
        /// </summary>
        public MDMeshInfo GetMeshUI(int _level, EAssetType _type, EMeshState _meshState, int _setIndex)
        {
            MDAssetReference assetReference = Visuals.GetUIAssetForLevel(_level, _setIndex);
            if (assetReference != null)
            {
                MDMeshInfo meshInfo;
                if (assetReference.TryGetMeshByAssetType(_type, _meshState, out meshInfo))
                {
                    return meshInfo;
                }
                if (assetReference.TryGetMeshByAssetType(_type, EMeshState.Default, out meshInfo))
                {
                    return meshInfo;
                }
                if (assetReference.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default, out meshInfo))
                {
                    return meshInfo;
                }
            }
            return null;
        }
        /// <summary>
        /// Same three-step mesh fallback as GetMeshUI, but on the combat asset rather than the UI
        /// asset.
        /// </summary>
        public MDMeshInfo GetMesh(int _level, EAssetType _type, EMeshState _meshState, int _setIndex)
        {
            MDAssetReferenceCombat assetReference = Visuals.GetAssetForLevel(_level, _setIndex);
            if (assetReference != null)
            {
                MDMeshInfo meshInfo;
                if (assetReference.TryGetMeshByAssetType(_type, _meshState, out meshInfo))
                {
                    return meshInfo;
                }
                if (assetReference.TryGetMeshByAssetType(_type, EMeshState.Default, out meshInfo))
                {
                    return meshInfo;
                }
                if (assetReference.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default, out meshInfo))
                {
                    return meshInfo;
                }
            }
            return null;
        }
        public MDAssetShadowDecals GetShadowDecals(int _level, int _setIndex)
        {
            return Visuals.GetShadowDecalsForLevel(_level, _setIndex);
        }

    }

    [XmlType("UnitCategoryDanger")]
    public class MDUnitCounterAttackDanger : MDCollectionItem<EUnitCategory>
    {
        public Double Danger;
    }

    public class MDUnitCounterAttackValues
    {
        [DefaultValue(0)]
        public Double Attraction;
        [DefaultValue(0)]
        public Double Repulsion;
        [DefaultValue(0)]
        public Double TacticalWeaponAttraction;
        
        [DefaultValue(1)]
        public Double LaneFitnessReductionFactor = 1;
        /// <summary>
        /// DefaultValue(null) means the collection is written only when set; when the element is
        /// absent it stays null, so readers must check for null.
        /// </summary>
        [DefaultValue(null)]
        public MDCollection<EUnitCategory, MDUnitCounterAttackDanger> DangerValues;
    }

    public class MDUnitVisuals
    {
        public int UIOrder;

        [Localize]
        public string DisplayName;
        [DefaultValue("")]
        [Localize]
        public string DescriptionShort;
        [Localize]
        public string Description;
        public string Icon;
        public string IconDisabled;
        public string IconCombat;
        public string IconCombatDisabled;
        public string IconResearch;

        public MDUnitEffects Effects = new MDUnitEffects();

        [DefaultValue(false)]
        public Boolean UseDieAnimation;
        [DefaultValue(0)]
        public Single AttackEffectDelay;
        /// <summary>
        /// Not serialized, so it stays 0 until assigned, independent of the AttackEffectDelay read
        /// from XML.
        /// </summary>
        [XmlIgnore]
        public Int32 AttackEffectDelaySteps;

        /// <summary>
        /// Each list entry is one set, written as a Set element that holds an array of per-level
        /// entries. The mesh and decal lookups pick a set by index and then an entry by level.
        /// </summary>
        [XmlArrayItem("Set")]
        public List<MDLevelAssetReferenceCombat[]> AssetSets;

        [DefaultValue(EUnitFormationType.None)]
        public EUnitFormationType Formation;
        [DefaultValue(false)]
        public Boolean AimingHackNeeded;

        public String MovementSound;

        /// <summary>
        /// Returns null when AssetSets is absent or has no entry at _index, so the level lookups
        /// return null instead of throwing.
        /// </summary>
        internal MDLevelAssetReferenceCombat[] GetAssetSet(int _index)
        {
            if (AssetSets != null && AssetSets.Count>_index)
                return AssetSets[_index];
            return null;
        }
        /// <summary>
        /// Walks the set in array order and keeps the last entry whose Level is at most _level,
        /// stopping at the first higher one, so the array is expected in ascending level order. For
        /// example, entries for levels 1, 5 and 10 give the level-5 asset for level 7, and null for
        /// level 0.
        /// </summary>
        internal MDAssetReferenceCombat GetAssetForLevel(int _level, int _setIndex)
        {
            var levelAssets = GetAssetSet(_setIndex);
            MDAssetReferenceCombat assetReference=null;
            if (levelAssets != null)
            {
                for (int i = 0; i < levelAssets.Length; i++)
                {
                    if (levelAssets[i].Level > _level)
                        break;
                    assetReference = levelAssets[i].Asset;
                }
            }
            return assetReference;
        }
        /// <summary>
        /// Same level walk as GetAssetForLevel, but returns the AssetUI of the chosen entry.
        /// </summary>
        internal MDAssetReference GetUIAssetForLevel(int _level, int _setIndex)
        {
            var levelAssets = GetAssetSet(_setIndex);
            MDAssetReference assetReference = null;
            if (levelAssets != null)
            {
                for (int i = 0; i < levelAssets.Length; i++)
                {
                    if (levelAssets[i].Level > _level)
                        break;
                    assetReference = levelAssets[i].AssetUI;
                }
            }
            return assetReference;
        }
        /// <summary>
        /// Same level walk, but reads ShadowDecals from each visited entry's Asset, so every such
        /// entry needs a non-null Asset.
        /// </summary>
        internal MDAssetShadowDecals GetShadowDecalsForLevel(int _level, int _setIndex)
        {
            var levelAssets = GetAssetSet(_setIndex);
            MDAssetShadowDecals decals = null;
            if (levelAssets != null)
            {
                for (int i = 0; i < levelAssets.Length; i++)
                {
                    if (levelAssets[i].Level > _level)
                        break;
                    decals = levelAssets[i].Asset.ShadowDecals;
                }
            }
            return decals;
        }

        /// <summary>
        /// Looks up the formation for this unit's Formation value in the MDMain singleton. It
        /// multiplies each stored offset by the vector (width, 0, height) and returns a new list in
        /// the formation's order. A formation entry must exist for Formation, since its Offsets are
        /// read directly.
        /// </summary>
        public List<SyraLin.Math.Vector3> GetFormationOffsets(float _shapeWidth, float _shapeHeight)
        {
            var formation = MDMain.Instance.UnitFormations.GetByKey(Formation);
            var offsets = new List<SyraLin.Math.Vector3>();
            var scale = new SyraLin.Math.Vector3(_shapeWidth, 0f, _shapeHeight);
            foreach (var offset in formation.Offsets)
            {
                offsets.Add(offset.ToVector3() * scale);
            }
            return offsets;
        }
    }


    public class MDUnitEffects
    {
        /// <summary>
        /// The empty-string initializers match the DefaultValue, so absent effects read back as
        /// empty strings, not null.
        /// </summary>
        [DefaultValue("")]
        [ExternalFileReference]
        public String DieEffect="";
        [DefaultValue("")]
        [ExternalFileReference]
        public String DamagedEffect="";
        [DefaultValue("")]
        [ExternalFileReference]
        public String RotorEffect="";
        [DefaultValue("")]
        [ExternalFileReference]
        public String BuffedEffect="";
    }

    [XmlType("UnitLevelInformation")]
    public class MDUnitLevelInformation : MDIntCollectionItem
    {
        [DefaultValue(0)]
        public Int32 ResearchTimeSeconds;
        public MDCollection<EResourceType, MDResourceAmount> BuildResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
    }

    [XmlType("UnitLevelInformationSet")]
    public class MDUnitLevelInformationSet : MDIntCollectionItem
    {
        public MDCollection<MDUnitLevelInformation> LevelInformation = new MDCollection<MDUnitLevelInformation>();
    }

    /// <summary>
    /// A reference to a MDUnitLevelInformationSet item which scales each Unit Level Information value by the given factors.
    /// </summary>
    public class MDUnitLevelInformationSetReference : MDReference<MDUnitLevelInformationSet>
    {
        [DefaultValue(1.0)]
        public Double ResearchTimeSecondsFactor = 1.0;
        public MDCollection<EResourceType, MDResourceAmount> BuildResourceRequirementsFactor = new MDCollection<EResourceType, MDResourceAmount>();
        public MDCollection<EResourceType, MDResourceAmount> ResearchResourceRequirementsFactor = new MDCollection<EResourceType, MDResourceAmount>();
    }
}
