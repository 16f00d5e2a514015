/*
 * Describes region map data loaded through XmlSerializer: region objects with level-dependent
 * world and UI assets and specialised variants, sets of effect and texture paths, visibility
 * thresholds, placeholders, action trails and news-room background effects. The level lookups scan
 * arrays kept in ascending Level order and return the last entry not above the requested level;
 * GetUIMesh builds on the UI lookup. MDNewsRoom.Convert sorts its background effects by the
 * AspectRatio that each effect's own Convert computes, and GetBackgroundEffect depends on that
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GameStaticData
{
    /// <summary>
    /// MDRegion.Objects stores these in a collection over ERegionObjectType.
    /// </summary>
    [XmlType("RegionObject")]
    public class MDRegionObject : MDCollectionItem<ERegionObjectType>
    {
        [ExternalFileReference]
        public String SelectionEffect;
        public MDRegionVisibility Visibility;

        /// <summary>
        /// Both arrays are expected in ascending Level order; the lookups below stop at the first
        /// entry whose Level is above the requested one.
        /// </summary>
        public MDLevelAssetReference[] Assets;
        public MDLevelAssetReference[] AssetsUI;

        /// <summary>
        /// Returns the asset of the last entry whose Level is not above _level. Example with levels
        /// 1, 5, 10: _level 7 picks the level-5 asset, _level 12 picks level 10, and _level 0
        /// returns null because the first entry is already too high.
        /// </summary>
        public MDAssetReference GetAssetForLevel(int _level)
        {
            if (Assets == null)
                return null;

            MDAssetReference assetRef = null;
            for (int i = 0; i < Assets.Length; ++i)
            {
                // An array that is not sorted makes the scan stop early, so later entries that
                // would match are missed.
                if (Assets[i].Level > _level)
                    break;

                assetRef = Assets[i].Asset;
            }

            return assetRef;
        }

        /// <summary>
        /// Same scan as GetAssetForLevel, over AssetsUI; returns null when AssetsUI is null or no
        /// entry is at or below _level.
        /// </summary>
        public MDAssetReference GetUIAssetForLevel(int _level)
        {
            if (AssetsUI == null)
                return null;

            MDAssetReference assetRef = null;
            if (AssetsUI != null)
                for (int i = 0; i < AssetsUI.Length; ++i)
                {
                    if (AssetsUI[i].Level > _level)
                        break;

                    assetRef = AssetsUI[i].Asset;
                }

            return assetRef;
        }

        /// <summary>
        /// Returns null when no UI asset applies at _iLevel, or when that asset has no mesh of
        /// _assetType in the Default state.
        /// </summary>
        public MDMeshInfo GetUIMesh(int _iLevel, EAssetType _assetType)
        {
            MDAssetReference assetRef = GetUIAssetForLevel(_iLevel);
            MDMeshInfo meshInfo;

            if (assetRef != null)
                if (assetRef.TryGetMeshByAssetType(_assetType, EMeshState.Default, out meshInfo))
                    return meshInfo;

            return null;
        }
    }

    [XmlType("RegionBase")]
    public class MDRegionObjectBase : MDRegionObject
    {
        [ExternalFileReference]
        [DefaultValue("")]
        public string BackdropTexture;          // shown in tooltips

        [ExternalFileReference]
        [DefaultValue("")]
        public String ExplosionEffect;
    }

    [XmlType("RegionNuke")]
    public class MDRegionObjectNuke : MDRegionObject
    {
        [ExternalFileReference]
        public String ImpactHighlightEffect;
        [ExternalFileReference]
        public String CraterDecal;
    }

    [XmlType("RegionRuin")]
    public class MDRegionObjectRuin : MDRegionObject
    {
        [ExternalFileReference]
        [DefaultValue("")]
        public string BackdropTexture;          // shown in tooltips

        [ExternalFileReference]
        public String SpawnEffect;
    }

    [XmlType("RegionBlocker")]
    public class MDRegionObjectBlocker : MDRegionObject
    {
        [ExternalFileReference]
        [DefaultValue("")]
        public string BackdropTexture;          // shown in tooltips

        [ExternalFileReference]
        public String SpawnEffect;
    }

    public class MDRegionTextures
    {
        [ExternalFileReference]
        public String MoveBaseMarker;

        /// <summary>
        /// Used in SP scouting screen while doing updateFromWorldAtlas. Should not be here, same as MoveBaseMarker
        /// </summary>
        [ExternalFileReference]
        public String ScanTexture;
    }

    public class MDRegionEffects
    {
        [ExternalFileReference]
        public String OwnBaseMarker;

        [ExternalFileReference]
        public String UnderAttack;

        [ExternalFileReference]
        public String UnderAttackOwn;

        [ExternalFileReference]
        public String UnderAttackImpacts;

        [ExternalFileReference]
        public String AfterAttack;

        [ExternalFileReference]
        public String AfterAttackOwn;

        [ExternalFileReference]
        public String Damaged;

        [ExternalFileReference]
        public String DamagedOwn;

        [ExternalFileReference]
        public String BaseShield;

        [ExternalFileReference]
        public String BaseShieldEnemy;

        [ExternalFileReference]
        public String BaseShieldAlliance;

        [ExternalFileReference]
        public String MoveArrows;

        [ExternalFileReference]
        public String OnFingerMove;

        [ExternalFileReference]
        public String OnGridValid;

        [ExternalFileReference]
        public String OnGridInvalid;

        [ExternalFileReference]
        public String SpawnBaseEffect;

        [ExternalFileReference]
        public String SpawnEffect;

		[ExternalFileReference]
		public string FocusHighlight;
		
        [ExternalFileReference]
        public String GuidedAchievementHighlight;  // highlight shown for suggested base while doing guided achievements

        [ExternalFileReference]
        public String GuidedAchievementHighlightOwnBase;    // highlight shown for own base while doing guided achievements
    }

    public class MDRegionVisibility
    {
        [DefaultValue(0.0f)]
        public float UIBegin;           // icon invisible -> visible

        /// <summary>
        /// XmlSerializer leaves out a value equal to DefaultValue. The initializer must match it,
        /// so that a loaded object with no UIEnd element still gets 1.0 and not 0.
        /// </summary>
        [DefaultValue(1.0f)]
        public float UIEnd = 1.0f;      // icon fully visible

        public float Mesh;              // mesh invisible -> visible

        public EFTUEProgress FTUEProgress;
    }

    [XmlType("RegionDisplaySupportData")]
    public class MDRegionDisplaySupportData
    {
        [ExternalFileReference]
        [DefaultValue("")]
        public String TextureOwnPlayer;         // Atlas of the base of the OWN player

        [ExternalFileReference]
        [DefaultValue("")]
        public String TextureOtherPlayer;         // Atlas of the base of the OTHER player

        public float MinThreshold;
        public float MaxThreshold;
    }


    /// <summary>
    /// Image representing a resource patch or goodie crate, that replaces other objects like mines and barrels
    /// when the event that is referenced by ENewsroom is active!
    /// </summary>
    public class MDRegionPlaceholderAsset
    {
        public MDAssetReference Asset;
        public byte Properbility;        // 0..10
    };

    [XmlType("RegionPlaceholder")]
    public class MDRegionPlaceholder : MDCollectionItem<ERegionPlaceholderType>
    {
        public MDRegionPlaceholderAsset[] Assets;
    }


    public class MDActions
    {
        public MDActionTrail SupportTrail;

        [ExternalFileReference]
        public String SupportDropEffect;

        [ExternalFileReference]
        public String SupportEffect;

        public MDAssetReference SupportVehicle;
        public MDAssetReference SupportCrate;

        public MDActionTrail RecentAttackTrail;
        public MDActionTrail AttackTrail;

        [ExternalFileReference]
        public String AttackEffect;

        public MDAssetReference AttackVehicle;

        public MDActionTrail MoveBaseTrail;

        [ExternalFileReference]
        public String MoveBaseEffect;

        public MDAssetReference MoveBaseAsset;
        public MDAssetReference MoveBaseVehicle;


        public float TrailMinHeightSmallDistance;
        public float TrailMinHeight;
        public float TrailMaxHeight;
    }

    [XmlType("ActionTrail")]
    public class MDActionTrail
    {
        [ExternalFileReference]
        public String Effect;

        [ExternalFileReference]
        public String Texture;

        [ExternalFileReference]
        public String NormalTexture;

        public float Speed;
    }

    [XmlType("NewsRoomBackgroundEffect")]
    public class MDNewsRoomBackgroundEffect : IXmlConvertable
    {
        /// <summary>
        /// Integer width and height from XML; Convert turns them into the float AspectRatio.
        /// </summary>
        public int AspectRatioWidth;
        public int AspectRatioHeight;
        public int BillboardWidth;
        public int BillboardHeight;

        [ExternalFileReference]
        public String Effect;

        [XmlIgnore]
        public float AspectRatio;   // can't serialize floats

        /// <summary>
        /// Both operands are cast to float before dividing, so 16 and 9 give about 1.778 where
        /// integer division would give 1. Because this is float division, a zero height yields
        /// infinity or NaN instead of throwing.
        /// </summary>
        public void Convert()
        {
            AspectRatio = (float)AspectRatioWidth / (float)AspectRatioHeight;
        }
    }

    [XmlType("NewsRoom")]
    public class MDNewsRoom : MDCollectionItem<ENewsroom>, IXmlConvertable
    {
        internal static void VersionChangeReset()
        {
        }

        public List<MDNewsRoomBackgroundEffect> BackgroundEffects;

        [ExternalFileReference]
        public String MapMarkerEffect;

		/// <summary>
		/// Returns the entry with the largest AspectRatio not above _aspectRatio, given the
		/// ascending order set by Convert. Example with ratios 1.33, 1.78, 2.17: input 1.9 gives
		/// 1.78 and input 2.5 gives 2.17. When the input is below every entry, the starting value
		/// is returned, which is the last and widest entry. The list must be non-null and hold at
		/// least one entry, since its last element is read first.
		/// </summary>
		public MDNewsRoomBackgroundEffect GetBackgroundEffect(float _aspectRatio)
        {
			MDNewsRoomBackgroundEffect effect = BackgroundEffects[BackgroundEffects.Count - 1];
			foreach(MDNewsRoomBackgroundEffect fx in BackgroundEffects)
			{
				// Each match overwrites effect, so the last qualifying entry in list order wins.
				if (_aspectRatio >= fx.AspectRatio)
				{
					effect = fx;
					continue;
				}
			}
			return effect;
        }

		public void Convert()
		{
			// The sort key is AspectRatio, which holds real values only after each effect's own
			// Convert has run. Sorting before that compares default zeros.
			BackgroundEffects.Sort((a, b) => a.AspectRatio.CompareTo(b.AspectRatio));
		}
    }
}
