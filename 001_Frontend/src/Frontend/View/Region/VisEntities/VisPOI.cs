/*
 * Shows a point of interest on the region map as a mesh with a name label and a level label, both
 * following the cell's grid node. The constructor sets the id and display name, then applies
 * ownership and the packed state before any labels exist. InitVisuals then builds the labels from
 * that state. Later calls to UpdateOwner and UpdateState refresh the mesh, label colour and level
 * text in place, and a change in own-alliance membership plays a sound. Highlighting and UI
 * actions act on whichever labels currently exist.
 */
using GameStaticData;
using SyraLin.Draw.UI;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Sound;
using SimulationShared;
using System;
using Frontend.Data;
using Magma.NUI;

namespace Frontend.View.Region.VisEntities
{
	public class VisPOI : VisEntity
	{
		/// <summary>
		/// Name label text colour; GetMesh overwrites it on every call, so it always matches the
		/// last owner lookup.
		/// </summary>
		uint			m_OwnerColor	= 0xCCCCFFFF;

        TextNode		m_NameLabel;
		TextNode		m_LevelLabel;

        int				m_Level;
        string          m_DisplayName;

        /// <summary>
        /// Membership result from the last check; UpdateOwner compares against it so a sound plays
        /// only when membership flips.
        /// </summary>
        bool			m_bBelongedToOwnAlliance;

        long            m_OwnerAllianceId;

        public VisPOI(
			RegionView					_view,
			Cell						_cell,
			long						_id,
			long						_ownerAllianceId,
			uint						_data,
			bool						_bIsSectorCreation,
			Int64 _changeStep
            )
            : base(
				EEntityType.POI,
				_view,
				_cell
			)
        {
			Id						= _id;
			OwnerAllianceId			= _ownerAllianceId;

            // Falls back to the numeric id as the name when the static data has no entry for this
            // id.
            MDPointOfInterest poi = MDMain.Instance.PointsOfInterestsStatic.GetById((int)Id);
            m_DisplayName		    = poi != null ? poi.Name : Id.ToString();

            // Names over 15 characters are cut to 14 plus an ellipsis, so a 20-character name
            // becomes 15 characters; the entity whose Id equals the Washington entry keeps its
            // full name.
            if (m_DisplayName.Length > 15 && Id != MDMain.Instance.Washington.Id)
            {
                m_DisplayName			= m_DisplayName.Substring(0, 14) + '…';
            }

            // Labels do not exist yet at this point, so only the mesh, colour and membership flag
            // are affected; InitVisuals applies the colour to the label later.
            UpdateOwner();
            UpdateState(_data);

            CreatePickingBox(_view.GridResolution);
    
            InitVisuals();
        }
        
		public override void InitVisuals()
        {
			// Records membership without playing a sound, so rebuilding the visuals never counts
			// as a conquest or loss.
			m_bBelongedToOwnAlliance = GetBelongsToOwnAlliance();
			MDMeshInfo mesh = GetMesh();
            if (mesh != null)
            {
				SetMesh(mesh);
            }    

            float scale = NuiManager.Instance.PointScaleFactor * 10;
            // Text height is fixed at ten times the point scale factor, so the name keeps a
            // constant size instead of scaling.
            m_NameLabel = new TextNode(View.Scene, View.UISystemNames, new PositionOnlyNodeLink(GridNode), true);
            m_NameLabel.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(0.0f, 5.5f, 1.0f)));
			m_NameLabel.Font				= View.LabelFont;
			m_NameLabel.MaxTextHeight		= scale;
			m_NameLabel.MinTextHeight		= scale;
			m_NameLabel.OutlineWidth		= View.LabelFontOutLine;
			m_NameLabel.TextColor			= m_OwnerColor;
			m_NameLabel.OutlineColor		= 0xFF000000;
            m_NameLabel.Text                = m_DisplayName;
            m_NameLabel.SubSortOrder		= Cell.PositionGrid.Y;

            m_LevelLabel = new TextNode(View.Scene, View.UISystemLevels, new PositionOnlyNodeLink(GridNode), true);
            m_LevelLabel.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(1.0f, 0.0f, -2.0f)));
            // Set directly because the Level setter skipped the label while it was still null.
            m_LevelLabel.Text				= Level.ToString();
			m_LevelLabel.Font				= View.LabelFont;
			m_LevelLabel.MaxTextHeight		= s_fFontSize;
			m_LevelLabel.MinTextHeight		= s_fFontSize;
			m_LevelLabel.OutlineWidth		= View.LabelFontOutLine;
			m_LevelLabel.TextColor			= 0xFFFFFFFF;
			m_LevelLabel.OutlineColor		= 0xFF000000;
            m_LevelLabel.Backplate          = "DATA:" + MDRegionObject.BackdropTexture;
            m_LevelLabel.BackplateSize      = new Vector2(s_fFontSize * 2, s_fFontSize);
            m_LevelLabel.SubSortOrder		= 0; // Sub information always on top

            base.InitVisuals();
		}

		/// <summary>
		/// Nulls each label after removing it, so the null checks elsewhere treat the entity as
		/// having no visuals until InitVisuals runs again.
		/// </summary>
		public override void DisposeVisuals()
        {
			if(m_NameLabel != null)
            {
				m_NameLabel.RemoveFromScene();
				m_NameLabel = null;
			}
			if(m_LevelLabel != null)
            {
				m_LevelLabel.RemoveFromScene();
				m_LevelLabel = null;
			}

			base.DisposeVisuals();
		}

		public override void UpdateOwner()
		{
			base.UpdateOwner();
			
			// GetMesh also recomputes m_OwnerColor, so it must run before the label colour is
			// updated below.
			MDMeshInfo mesh = GetMesh();
            if (mesh != null)
            {
				SetMesh(mesh);
            }

			if(m_NameLabel != null)
            {
				m_NameLabel.TextColor = m_OwnerColor;
			}

			bool bBelongedToOwnAlliance = GetBelongsToOwnAlliance();
			if(m_bBelongedToOwnAlliance != bBelongedToOwnAlliance)
            {
				if(bBelongedToOwnAlliance)
                {
					Application.Instance.PlaySoundOnce(Frontend.Sound.AudioEvents.ui_poi_conquered, PositionWorld);
				}
                else
                {
					Application.Instance.PlaySoundOnce(Frontend.Sound.AudioEvents.ui_poi_lost, PositionWorld);
				}
			}
			m_bBelongedToOwnAlliance = bBelongedToOwnAlliance;
		}

        public override void OnNextFrame(float _deltaTime)
        {       
            base.OnNextFrame(_deltaTime);
        }

		protected override void UpdateStateInternal(UInt32 _data)
        {
			// Bits 0–4 hold the level (0–31) and bits 5–7 hold the type; for example, 0x47 gives
			// level 7 and type 2.
			int level				= (int)_data & 0x1F;
			GameStaticData.EPointOfInterestType type = (EPointOfInterestType)(((byte)(((_data >> 5) & 7))));

			Level = level;
			
            POIType = type;
		}

		private bool GetBelongsToOwnAlliance()
        {
			// Decorational points never count as owned, whoever owns the cell.
			return (POIType != EPointOfInterestType.Decorational) && (Cell.OwnerType == TerritoryCalculator.EOwnerType.Alliance) && (DataManager.OwnPlayer.AllianceId == Cell.OwnerId);
		}

		public MDMeshInfo GetMesh()
        {
			// NPC is the default for player-owned cells and decorational points; other owners get
			// their asset type from the view.
			EAssetType assetType = EAssetType.NPC;

            if ((POIType != EPointOfInterestType.Decorational) && (Cell.OwnerType != TerritoryCalculator.EOwnerType.Player))
            {
                assetType = View.GetAssetTypeByCellOwner(Cell.OwnerType, Cell.OwnerId);
            }

            // Colour is taken before the switch, so Achievement points keep their owner colour
            // even though their mesh lookup uses None.
            m_OwnerColor = GameStaticData.MDMain.Instance.Colors.GetTextColorByAssetType(assetType);

			ERegionObjectType type = GameStaticData.ERegionObjectType.POIDecorational;

			switch(POIType)
			{
				case EPointOfInterestType.Decorational:
				{
					assetType = EAssetType.None;
					type = GameStaticData.ERegionObjectType.POIDecorational;
					break;
				}
				case EPointOfInterestType.Achievement:
				{
					assetType = EAssetType.None;
					type = GameStaticData.ERegionObjectType.POIAchievement;
					break;
				}
				case EPointOfInterestType.EndGame:
				{
					type = GameStaticData.ERegionObjectType.POIEndgame;
					break;
				}
				case EPointOfInterestType.Nuke:
				{
					type = GameStaticData.ERegionObjectType.POINuke;
					break;
				}
               case EPointOfInterestType.ProparandaTower:
                {
                    // Propaganda towers and reinforcements use the decorational region object, but
                    // unlike Decorational they keep the owner asset type for the mesh lookup.
                    type = GameStaticData.ERegionObjectType.POIDecorational;
                    break;
                }
               case EPointOfInterestType.Reinforcements:
                {
                    type = GameStaticData.ERegionObjectType.POIDecorational;
                    break;
                }
			}

            SetRegionObjectType(type);

            if (MDRegionObject != null)
            {
                // Only the level-0 asset is used, whatever the POI level. If no mesh exists for
                // the owner asset type, the None mesh is used instead; null means no mesh change.
                MDAssetReference assetReference = MDRegionObject.GetAssetForLevel(0);
                if (assetReference != null)
                {
                    MDMeshInfo mesh;
                    if (assetReference.TryGetMeshByAssetType(assetType, EMeshState.Default, out mesh))
                    {
                        return mesh;
                    }
                    else if (assetReference.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default, out mesh))
                    {
                        return mesh;
                    }
                }
            }

            return null;
        }

		public override void UpdateSecondId(long _id)
		{
            OwnerAllianceId = _id;
		}

		#region HIGHLIGHT
		protected override void HighlightChanged(bool value)
		{
			base.HighlightChanged(value);

            // While highlighted, the name label is taken off the scene. On unhighlight it is
            // reparented with a DefaultNodeLink rather than the position-only link used when it
            // was created.
            if (value)
            {
				if(m_NameLabel != null)
                {
					m_NameLabel.RemoveFromScene();
				}
			}
            else
            {
				if(m_NameLabel != null)
                {
					m_NameLabel.ReparentNode(new DefaultNodeLink(GridNode));
				}
			}
		}
		#endregion

		#region ACTION
		protected override void RemoveUIAction(SyraLin.Draw.Action.SkipAll action)
		{
			if(m_LevelLabel != null)
			{
				m_LevelLabel.RemoveAction(action);
			}
			if(m_NameLabel != null)
			{
				m_NameLabel.RemoveAction(action);
			}
		}
		protected override void AddUIAction(SyraLin.Draw.Action.SkipAll action)
		{
			if(m_LevelLabel != null)
			{
				m_LevelLabel.AddAction(action);
			}
			if(m_NameLabel != null)
			{
				m_NameLabel.AddAction(action);
			}
		}
		#endregion

		#region PROPERTIES

		public long Id
		{
			get;
			private set;
		}
        public EPointOfInterestType POIType
        {
            get;
            private set;
        }
		long OwnerAllianceId { set { m_OwnerAllianceId = value; } }

		public int Level
		{ 
			get
			{
				return m_Level;
			}
			// Writes the label only when the value changes, avoiding text updates on repeated
			// identical state.
			protected set
			{
				if (m_Level != value)
				{
					m_Level = value;
					if (m_LevelLabel != null)
					{
						m_LevelLabel.Text = m_Level.ToString ();
					}
				}
			}
		}

        public override string DisplayName
        {
            get { return m_DisplayName; }
        }

        public MDRegionObjectBase MDRegionObject
        {
            get
            {
                // Null when the base object is not an MDRegionObjectBase, which GetMesh checks
                // before looking up assets.
                return base.MDRegionObject as MDRegionObjectBase;
            }
        }
		#endregion
	}
}
