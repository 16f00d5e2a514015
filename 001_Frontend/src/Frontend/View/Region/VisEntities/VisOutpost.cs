/*
 * Shows an NPC outpost as a fort whose owner id is -1 and whose asset type stays NPC; InitVisuals
 * reapplies the Outpost region object type and mesh after the fort visuals are built.
 */
using System;
using SyraLin.Scene;
using SyraLin.Draw.UI;
using SyraLin.Math;
using Frontend.View.Region.Effects;
using SyraLin.Draw.Action;

namespace Frontend.View.Region.VisEntities
{
    public class VisOutpost : VisFort
    {
        public VisOutpost(RegionView _view, Cell _cell, long _id, uint _data, Boolean _bIsSectorCreation, long _changeStep)
            : base(_view, _cell, _id, (-1), _data, _bIsSectorCreation, _changeStep)
        {
            Type = EEntityType.Outpost;
            m_AssetType = GameStaticData.EAssetType.NPC;
        }

        public override void InitVisuals()
        {
            base.InitVisuals();
            SetRegionObjectType(GameStaticData.ERegionObjectType.Outpost);
            SetMesh(GetMesh());
        }
        
		public override string DisplayName
		{
			get { return SyraLin.Localization.Localization.Translate("Outpost"); }
		}        

        /// <summary>
        /// Also runs from the fort constructor before this body; it skips base.UpdateOwner and the
        /// mesh reload.
        /// </summary>
        public override void UpdateOwner()
        {
            m_AssetType = GameStaticData.EAssetType.NPC;
        }
    }
}
