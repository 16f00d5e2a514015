/*
 * Shows a move-base blocker on a region cell: its owner, its personal flag and whether it belongs
 * to the own player decide the decal colour, the region object type and the mesh asset. The
 * constructor sets state before the owner because UpdateSecondId reads the personal flag that
 * UpdateState sets. Setting the private AssetType reloads the mesh from the blocker's region
 * object data.
 */
namespace Frontend.View.Region.VisEntities
{
    using Frontend.Data;
    using Frontend.View.TerrainDecalSystem;
    using GameStaticData;   
    using SyraLin.Localization;
    using SyraLin.Math;
    using SyraLin.Network;

    public class VisBlocker : VisEntity
    {
        // data
        private EAssetType              m_AssetType;
        /// <summary>
        /// Taken from bit 0 of the state data, and only read when the owner is set.
        /// </summary>
        private bool                    m_PersonalBlocker;
        private long                    m_OwnerPlayerId;

        /// <summary>
        /// Ground decal that marks the blocker cell; DisposeVisuals releases it.
        /// </summary>
        private TerrainDecal            m_Decal;
        
        public VisBlocker(RegionView _view, Cell _cell, long _id, long _secondId, string _name, uint _data, Frontend.Data.RegionMapSector.ExtendedData _extendedData, bool _bIsSectorCreation, long _changeStep)
            : base(EEntityType.Blocker, _view, _cell)
        {            
            // Must run before UpdateSecondId, which picks PersonalMoveBlocker or OwnMoveBlocker
            // from the flag set here.
            this.UpdateState(_data);
            this.UpdateExtendedData(_extendedData);
            this.UpdateSecondId(_secondId);
            
            this.CreatePickingBox(_view.GridResolution);
            this.InitVisuals();            
        }

        public override void DisposeVisuals()
        {
            if (this.m_Decal != null)
            {
                this.m_Decal.Dispose();
                this.m_Decal = null;
            }

            base.DisposeVisuals();
        }
                
        protected override void UpdateStateInternal(uint _data)
        {
            // Only bit 0 is read: a data value of 3 sets the flag, and 2 clears it.
            this.m_PersonalBlocker = ((_data & 0x01) != 0);
        }

        public override void UpdateSecondId(long _id)
        {
            this.m_OwnerPlayerId = _id;
            this.UpdateOwner();
            
            // Own blockers get a red decal and the Player1 asset; blockers of any other player get
            // a blue decal and the Player2 asset.
            if (this.m_OwnerPlayerId == DataManager.OwnPlayer.PlayerId)
            {
                this.m_Decal = new TerrainDecal(this.View.DecalSystem, this.View, this.Node, MDMain.Instance.Region.Textures.MoveBaseMarker, TerrainDecalSortOrder.Ground, false);
                // Scales the corners (-1, -1, 1, 1) by the grid resolution on X and Z: with a 4 by
                // 4 grid the decal spans (-4, -4, 4, 4) around the node.
                this.m_Decal.Size = new Vector4(-1f, -1f, 1f, 1f) * new Vector4(this.View.GridResolution.X, this.View.GridResolution.Z, this.View.GridResolution.X, this.View.GridResolution.Z);                
                this.m_Decal.Color = new Vector4(1f, 0f, 0f, 1f);

                // The region object type is set before the asset type, because the AssetType
                // setter calls GetMesh, which needs MDRegionObject.
                this.SetRegionObjectType(this.m_PersonalBlocker ? ERegionObjectType.PersonalMoveBlocker : ERegionObjectType.OwnMoveBlocker);
                this.AssetType = EAssetType.Player1;
            }
            else
            {
                this.m_Decal = new TerrainDecal(this.View.DecalSystem, this.View, this.Node, MDMain.Instance.Region.Textures.MoveBaseMarker, TerrainDecalSortOrder.Ground, false);
                this.m_Decal.Size = new Vector4(-1f, -1f, 1f, 1f) * new Vector4(this.View.GridResolution.X, this.View.GridResolution.Z, this.View.GridResolution.X, this.View.GridResolution.Z);
                this.m_Decal.Color = new Vector4(0f, 0f, 1f, 1f);

                this.SetRegionObjectType(ERegionObjectType.OtherMoveBlocker);
                this.AssetType = EAssetType.Player2;
            }                       
        }        

        public MDMeshInfo GetMesh()
        {
            if(this.MDRegionObject != null)
            {
                // Only the level 0 asset is read; null is returned when there is no blocker
                // object, no asset or no mesh for the current asset type in the default state.
                MDAssetReference assetRef = this.MDRegionObject.GetAssetForLevel(0);

                if(assetRef != null)
                {
                    MDMeshInfo meshInfo;
                    if(assetRef.TryGetMeshByAssetType(this.m_AssetType, EMeshState.Default, out meshInfo))
                    {
                        return meshInfo;
                    }                    
                }
            }            
            return null;
        }

        public override string DisplayName
        {
            get
            {
                if (this.m_OwnerPlayerId == DataManager.OwnPlayer.PlayerId)
                {
                    return Localization.Translate("RegionMoveBaseBlockerOwn");
                }

                return Localization.Translate("RegionMoveBaseBlockerOther");
            }
        }

        private EAssetType AssetType
        {
            set
            {
                // Setting the same asset type again does nothing, so the mesh is only replaced on
                // a real change.
                if(this.m_AssetType == value)
                {
                    return;
                }

                this.m_AssetType = value;

                this.SetMesh(this.GetMesh());
            }
        }

        public MDRegionObjectBlocker MDRegionObject
        {            
            get
            {
                // Null when the base region object is not a blocker object.
                return base.MDRegionObject as MDRegionObjectBlocker;        
            }
        }

        public long OwnerPlayerId
        {            
            get
            {
                return this.m_OwnerPlayerId;
            }
        }
    }
}
