using System;
using System.Xml.Serialization;

namespace GameStaticData
{
    /// <summary>
    /// Shader inputs for the two scrolling water layers and the coast blend; the values go to the
    /// material as they stand.
    /// </summary>
    public class RegionWaterParameter
    {
        [ExternalFileReference]
        public String WaterTexture;
        [ExternalFileReference]
        public String WaterColorTexture;

        // water shader properties
        public float Layer1MoveX;
        public float Layer1MoveY;
        public float Layer1Repeat;
        public float Layer2MoveX;
        public float Layer2MoveY;
        public float Layer2Repeat;
        public float CoastRangeScale;
        public float Coast;
        public float CoastScale;
        public float CoastMax;
        public float Min;
        public float Scale;
    };


    [XmlType("Region")]
    public class MDRegion
    {
        public SceneParameter SceneParameter;
        public CameraSettings CameraSettings;

        public float CameraMovementSmoothingHeightMin;
        public float CameraMovementSmoothingHeightMax;
        public float CameraMovementSmoothingRadiusMin;
        public float CameraMovementSmoothingRadiusMax;

        public RegionWaterParameter Water;

        [ExternalFileReference]
        public String AtlasTexture;

        [ExternalFileReference]
        public String CloudTexture;

        [ExternalFileReference]
        public String BorderTexture;

        [ExternalFileReference]
        public String BorderHistoryTexture;

        [ExternalFileReference]
        public String FOWMaskTexture;

        /// <summary>
        /// Pixels of the fog-of-war texture are multiplied by FOWScale to get world units, then
        /// shifted by FOWOffset to line up with the terrain.
        /// </summary>
        public float FOWScale;      // value to scale the pixel of the fow texture to a world unit
        public float FOWOffset;     // value to translate the fow texture to fit on the terrain

        [ExternalFileReference]
        public String RoadsTexture;     // this is only required for deployment for bases that are currently under construction

        public double AutoCameraMaxStartSpeed;

        /// <summary>
        /// Keyed by ERegionObjectType, so each region object type has at most one definition per
        /// region.
        /// </summary>
        public MDCollection<ERegionObjectType, MDRegionObject> Objects = new MDCollection<ERegionObjectType, MDRegionObject>();
        /// <summary>
        /// Holds six entries; each pairs own-player and other-player textures with a
        /// MinThreshold..MaxThreshold band.
        /// </summary>
        public MDRegionDisplaySupportData[] DisplaySupportData = new MDRegionDisplaySupportData[6];

        public MDRegionEffects Effects;
        public MDRegionTextures Textures;
        public MDAssetReferenceSimple FlocJet;

        public MDActions Actions;

        /// <summary>
        /// Keyed by ERegionPlaceholderType; each entry lists weighted alternative assets for that
        /// placeholder.
        /// </summary>
        public MDCollection<ERegionPlaceholderType, MDRegionPlaceholder> Placeholders = new MDCollection<ERegionPlaceholderType, MDRegionPlaceholder>();

        public int ItemCampTimerMinutesBeforeDespawn;

        public float OwnerTintZoomStart;        // World Atlas new tinting of owned regions
        public float OwnerTintFactor;            // World Atlas new tinting of owned regions

        public float GroundTextureRepeat;
    }
}
