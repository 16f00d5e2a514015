/*
 * Represents a ruin on the region map: a destroyed player base, a fort, or one of several NPC camp
 * kinds, each with a level. A packed uint carries type, level and a personal flag;
 * UpdateStateInternal decodes it and picks the region object type and, for camps, the NPC asset
 * type. Owner data and the owner player id arrive separately through UpdateExtendedData and
 * UpdateSecondId, and each triggers UpdateOwner, which picks the asset type for bases and forts
 * and the name label color. Each asset type change reloads the mesh, and the level label is
 * created hidden and is shown only while the ruin is highlighted.
 */
using System;

using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View.Region.Effects;
using Frontend.View.Region.VisEntities;

using GameStaticData;
using Magma.NUI;
using SyraLin.Draw.Action;
using SyraLin.Draw.UI;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Scene;
using EOwnerType = SimulationShared.TerritoryCalculator.EOwnerType;


namespace Frontend.View.Region.VisEntities
{
  public class VisRuin : VisEntity
  {
    /// <summary>
    /// Set through the AssetType property, which reloads the mesh when the value changes.
    /// </summary>
    EAssetType m_AssetType;
    int m_Level;
    /// <summary>
    /// Selects the Personal region object types for camps that have one.
    /// </summary>
    bool m_PersonalRuin;

    TextNode m_NameLabel;
    TextNode m_LevelLabel;

    EOwnerType m_OwnerType;
    long m_OwnerId;
    /// <summary>
    /// Owner's player id taken from the second id; a fort whose id matches the own player uses the
    /// Player1 assets.
    /// </summary>
    long m_OwnerPlayerId;

    string m_Name;
    /// <summary>
    /// Name label color; starts white and is replaced by UpdateOwner for bases and forts.
    /// </summary>
    uint m_BaseLabelTextColor;

   
    public VisRuin(RegionView _view, Cell _cell, long _id, long _secondId, string _name, uint _data, Data.RegionMapSector.ExtendedData _extendedData, bool _bIsSectorCreation, long _changeStep)
      :
      base(EEntityType.Ruin, _view, _cell)
    {
      Id = _id;
      m_Name = _name;
      // Set before UpdateState, because a player base creates its name label there with this
      // color.
      m_BaseLabelTextColor = 0xFFFFFFFF;

      // Order matters: the state sets the ruin type that UpdateOwner checks, and each of the next
      // two calls runs UpdateOwner with the owner data received so far.
      UpdateState(_data);
      UpdateExtendedData(_extendedData);
      UpdateSecondId(_secondId);

      CreatePickingBox(_view.GridResolution);

      InitVisuals();

      // The spawn effect plays only for ruins that were not created while loading a whole sector
      // and changed less than two seconds' worth of server steps ago.
      if (_bIsSectorCreation == false)
      {
        long diff = DataManager.GetCurrentServerStep() - _changeStep;
        if (diff < DataManager.GetStepsForSeconds(2))
          View.AddViewEffect(new SpawnEffect(View, this, MDRegionObject.SpawnEffect));
      }
    }

    public override void DisposeVisuals()
    {
      // Both labels are removed and cleared; the name label is rebuilt by the next UpdateState of
      // a player base, the level label by InitVisuals.
      if (m_NameLabel != null)
      {
        m_NameLabel.RemoveFromScene();
        m_NameLabel = null;
      }

      if (m_LevelLabel != null)
      {
        m_LevelLabel.RemoveFromScene();
        m_LevelLabel = null;
      }

      base.DisposeVisuals();
    }

    public override void InitVisuals()
    {
      // The level label follows only the grid node's position, sits one unit off in X and Z, and
      // gets a backplate two font sizes wide and 1.2 high.
      m_LevelLabel = new TextNode(View.Scene, View.UISystemLevels, new PositionOnlyNodeLink(GridNode));
      m_LevelLabel.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(1, 0, -1)));
      m_LevelLabel.Text = m_Level.ToString();
      m_LevelLabel.Font = View.LabelFont;
      m_LevelLabel.MaxTextHeight = s_fFontSize;
      m_LevelLabel.MinTextHeight = s_fFontSize;
      m_LevelLabel.OutlineWidth = View.LabelFontOutLine;
      m_LevelLabel.TextColor = 0xFFFFFFFF;
      m_LevelLabel.OutlineColor = 0xFF000000;
      m_LevelLabel.SubSortOrder = 0;
      m_LevelLabel.Backplate = "DATA:" + MDRegionObject.BackdropTexture;
      m_LevelLabel.BackplateSize = new Vector2(s_fFontSize * 2, s_fFontSize * 1.2f);
      m_LevelLabel.RemoveFromScene(); // hide label as it is not highlighted yet

      base.InitVisuals();
    }

    protected override void UpdateStateInternal(uint _data)
    {
      // Bit layout: bits 0 to 3 ruin type, bits 4 to 10 level (0 to 127), bit 31 personal flag.
      // Example: 0x80000123 gives type 3, level 0x12 = 18 and a personal ruin.
      RuinType = (Data.RegionMapSector.ERuinType)(_data & 0x0F);
      Level = ((int)(_data >> 4) & 0x7F);
      m_PersonalRuin = ((_data >> 31) & 0x1) != 0; // True: Character can not see who destroyed the ruin, SimulationSide knows who did it
      // UpdateOwner is called later in this case

      switch (RuinType)
      {
        case Data.RegionMapSector.ERuinType.RuinPlayerBase:
          // Each case calls SetRegionObjectType before assigning AssetType, because the setter's
          // GetMesh reads the assets of that region object.
          SetRegionObjectType(ERegionObjectType.RuinPlayerBase);
          // create player name label
          if (m_NameLabel == null)
          {
            // label settings
            float nameLabelSize = NuiManager.Instance.PointScaleFactor * 7.75f;

            // The name label is only made while none exists; its sort order follows the grid row,
            // and UpdateOwner recolors it later.
            m_NameLabel = new TextNode(View.Scene, View.UISystemNames, new PositionOnlyNodeLink(GridNode));

            m_NameLabel.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(0, 5.0f, 0)));
            m_NameLabel.Font = View.LabelFont;
            m_NameLabel.MaxTextHeight = nameLabelSize;
            m_NameLabel.MinTextHeight = nameLabelSize;
            m_NameLabel.OutlineWidth = View.LabelFontOutLine;
            m_NameLabel.TextColor = m_BaseLabelTextColor;
            m_NameLabel.OutlineColor = 0xFF000000;
            m_NameLabel.Text = Localization.Translate("RuinPlayerBase");
            m_NameLabel.SubSortOrder = Cell.PositionGrid.Y;
          }
          break;

        case Data.RegionMapSector.ERuinType.RuinFort:
          SetRegionObjectType(ERegionObjectType.RuinFort);
          break;

        // NPCs
        case Data.RegionMapSector.ERuinType.RuinOutpost:
          SetRegionObjectType(ERegionObjectType.RuinOutpost);
          AssetType = EAssetType.NPC;
          break;

        case Data.RegionMapSector.ERuinType.RuinGrindCamp:
          SetRegionObjectType(m_PersonalRuin ? ERegionObjectType.RuinPersonalGrindCamp : ERegionObjectType.RuinGrindCamp);
          AssetType = EAssetType.NPC;
          break;

        case Data.RegionMapSector.ERuinType.RuinProgressCamp:
          SetRegionObjectType(m_PersonalRuin ? ERegionObjectType.RuinPersonalProgressCamp : ERegionObjectType.RuinProgressCamp);
          AssetType = EAssetType.NPC;
          break;

        case Data.RegionMapSector.ERuinType.RuinSpeedupCamp:
          SetRegionObjectType(m_PersonalRuin ? ERegionObjectType.RuinPersonalSpeedupCamp : ERegionObjectType.RuinSpeedupCamp);
          AssetType = EAssetType.NPC;
          break;

        case Data.RegionMapSector.ERuinType.RuinItemCamp:
          SetRegionObjectType(m_PersonalRuin ? ERegionObjectType.RuinPersonalItemCamp : ERegionObjectType.RuinItemCamp);
          AssetType = EAssetType.NPC;
          break;

        case Data.RegionMapSector.ERuinType.RuinBossCamp:
          SetRegionObjectType(m_PersonalRuin ? ERegionObjectType.RuinPersonalBossCamp : ERegionObjectType.RuinBossCamp);
          AssetType = EAssetType.NPC;
          break;

        default:
          // Any other value in the low four bits is rejected with an exception.
          throw new Exception("Wrong ruin type");
      }
    }

    public override void UpdateOwner()
    {
      base.UpdateOwner();

      // Only bases and forts depend on the owner; camp asset types are fixed by
      // UpdateStateInternal.
      if (RuinType == Data.RegionMapSector.ERuinType.RuinPlayerBase || RuinType == Data.RegionMapSector.ERuinType.RuinFort)
      {
        // set asset type for base and fort based on their owner
        if (RuinType == Data.RegionMapSector.ERuinType.RuinPlayerBase && PositionGrid == DataManager.OwnPrimaryBase.GetRuinGridPosition() ||
          RuinType == Data.RegionMapSector.ERuinType.RuinFort && m_OwnerPlayerId == DataManager.OwnPlayer.PlayerId)
        {
          // Reached for the ruin at the own primary base's ruin position, or for a fort whose
          // owner player id is the own player's (&& binds before ||).
          AssetType = EAssetType.Player1;
        }
        else
        {
          // Otherwise the view maps the owner type and id from the extended data to an asset type.
          AssetType = View.GetAssetTypeByCellOwner(m_OwnerType, m_OwnerId);
        }

        // update color for name label
        m_BaseLabelTextColor = View.GetTextColorForOwner(m_OwnerId, m_OwnerType == EOwnerType.Alliance);

        if (m_NameLabel != null)
        {
          m_NameLabel.TextColor = m_BaseLabelTextColor;
        }
      }
    }

    public override void UpdateExtendedData(Data.RegionMapSector.ExtendedData _extendedData)
    {
      // Extended data of any other type is ignored and the previous owner stays.
      Data.RegionMapSector.OwnerData ownerData = _extendedData as Data.RegionMapSector.OwnerData;
      if (ownerData != null)
      {
        m_OwnerType = ownerData.Alliance ? EOwnerType.Alliance : EOwnerType.Player;
        m_OwnerId = ownerData.ID;

        // update based on new data
        UpdateOwner();
      }
    }

    public override void UpdateSecondId(long _id)
    {
      // Stored before UpdateOwner so the fort ownership check sees the new id.
      m_OwnerPlayerId = _id;

      UpdateOwner();
    }

    /// <summary>
    /// Uses the level-0 asset of the ruin region object and picks its mesh for the current asset
    /// type; returns null when the region object, the asset or the matching mesh is missing.
    /// </summary>
    public MDMeshInfo GetMesh()
    {
      if (MDRegionObject != null)
      {
        // we can use the default asset, as we have no other animations but the default one
        MDAssetReference asset = MDRegionObject.GetAssetForLevel(0);
        if (asset != null)
        {
          MDMeshInfo meshInfo;
          if (asset.TryGetMeshByAssetType(m_AssetType, EMeshState.Default, out meshInfo))
          {
            return meshInfo;
          }
        }
      }

      return null;
    }

    protected override void HighlightChanged(bool value)
    {
      base.HighlightChanged(value);

      // Highlighting puts the hidden level label back into the scene by reparenting it to the grid
      // node; unhighlighting removes it again. The name label is not touched.
      if (value)
      {
        if (m_LevelLabel != null)
        {
          // reparent labels to grid node for correct layer order.
          // otherwise, after a while, reparenting will be to slow and they are flickering
          m_LevelLabel.ReparentNode(new DefaultNodeLink(GridNode));
        }
      }
      else
      {
        if (m_LevelLabel != null)
        {
          // hide labels when not highlighted
          m_LevelLabel.RemoveFromScene();
        }
      }
    }

    /// <summary>
    /// UI actions reach only the level label, not the name label.
    /// </summary>
    protected override void RemoveUIAction(SkipAll action)
    {
      if (m_LevelLabel != null)
      {
        m_LevelLabel.RemoveAction(action);
      }
    }

    protected override void AddUIAction(SkipAll action)
    {
      if (m_LevelLabel != null)
      {
        m_LevelLabel.AddAction(action);
      }
    }

    EAssetType AssetType
    {
      set
      {
        // An unchanged value skips the mesh reload.
        if (m_AssetType == value)
          return;
        m_AssetType = value;
        SetMesh(GetMesh());
      }
    }

    public override string DisplayName
    {
      get
      {
        // Each ruin type maps to a localization key of the same name; an unmatched type returns an
        // empty string.
        switch (RuinType)
        {
          case Data.RegionMapSector.ERuinType.RuinPlayerBase:
            return Localization.Translate("RuinPlayerBase");
          case Data.RegionMapSector.ERuinType.RuinFort:
            return Localization.Translate("RuinFort");
          case Data.RegionMapSector.ERuinType.RuinOutpost:
            return Localization.Translate("RuinOutpost");
          case Data.RegionMapSector.ERuinType.RuinGrindCamp:
            return Localization.Translate("RuinGrindCamp");
          case Data.RegionMapSector.ERuinType.RuinProgressCamp:
            return Localization.Translate("RuinProgressCamp");
          case Data.RegionMapSector.ERuinType.RuinSpeedupCamp:
            return Localization.Translate("RuinSpeedupCamp");
          case Data.RegionMapSector.ERuinType.RuinItemCamp:
            return Localization.Translate("RuinItemCamp");
          case Data.RegionMapSector.ERuinType.RuinBossCamp:
            return Localization.Translate("RuinBossCamp");
          default:
            return "";

        }
      }
    }

    public long Id { get; set; }

    public int Level
    {
      get { return m_Level; }
      protected set
      {
        // The label text is refreshed only on a real change and only if the label exists.
        if (m_Level == value)
          return;
        m_Level = value;

        if (m_LevelLabel != null)
        {
          m_LevelLabel.Text = m_Level.ToString();
        }
      }
    }

    public Data.RegionMapSector.ERuinType RuinType
    {
      get;
      private set;
    }

    public new MDRegionObjectRuin MDRegionObject
    {
      // Null when the base region object is not a ruin region object.
      get { return base.MDRegionObject as MDRegionObjectRuin; }
    }
  }
}
