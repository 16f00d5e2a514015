/*
 * Renders a placeholder object on the region map as a fixed mesh that cannot be selected and has
 * no display name. The constructor decodes the placeholder type from the state data before
 * InitVisuals runs, because InitVisuals uses GetMesh, which looks up that type's static data.
 * GetMesh derives one random value from the cell's grid position and uses it both for a
 * quarter-turn rotation and for a weighted pick among the type's assets.
 */
using System;

using Frontend.Data;

using GameStaticData;

using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Region.VisEntities
{
  public class VisPlaceholder : VisEntity
  {
    protected ERegionPlaceholderType m_PlaceholderType;

    public VisPlaceholder(RegionView _view, Cell _cell, uint _data)
      : base(EEntityType.Placeholder, _view, _cell)
    {
      UpdateState(_data);

      InitVisuals();
    }

    public override void InitVisuals()
    {
      float rotation;
      MDMeshInfo meshInfo = GetMesh(out rotation);
      if (meshInfo != null)
      {
        SetMesh(meshInfo);
        Rotation = Quaternion.FromRotationY(rotation);
      }

      base.InitVisuals();
    }

    protected override void UpdateStateInternal(uint _data)
    {
      
      // Only the low byte of the data carries the placeholder type; the byte cast drops the higher
      // bits.
      m_PlaceholderType = (ERegionPlaceholderType)(byte)_data;


    }

    public override bool IsSelectable
    {
      get { return false; }
    }

    public MDMeshInfo GetMesh(out float rotation)
    {
      MDRegionPlaceholder md = MDMain.Instance.Region.Placeholders.GetByKey(m_PlaceholderType);
      // ensure that the asset exists in every asset type they want to use in the world (player owned array)
      var cell = Cell;
      int pos_x = cell.PositionGrid.X;
      int pos_y = cell.PositionGrid.Y;
      int randomValue = TerrainGeneratorNew.GetRandomValueForPosition(pos_x, pos_y);
      rotation = (randomValue % 4) * (float)(Math.PI / 2); // 0, 90, 180, 270
      MDAssetReference asset = md.Assets[0].Asset; // default value

      // get asset based on the props value
      int randomProperbility = randomValue % 100;
      // Weighted pick: each asset's Properbility is a share of the 0 to 99 roll, and the roll is
      // reduced by each share it passes. Example with shares 30, 50, 20 and a roll of 65: 65 is
      // not below 30, leaving 35, which is below 50, so the second asset is chosen. If the roll
      // outlasts every share, the first asset stays.
      for (int i = 0; i < md.Assets.Length; i++)
      {
        if (randomProperbility < md.Assets[i].Properbility)
        {
          asset = md.Assets[i].Asset;
          break;
        }
        else
        {
          randomProperbility -= md.Assets[i].Properbility;
        }  
      }

      MDMeshInfo meshInfo;
      // The mesh is requested for EAssetType.None, so a placeholder's look never depends on an
      // owner; on null, InitVisuals sets neither mesh nor rotation.
      if (asset.TryGetMeshByAssetType(EAssetType.None, EMeshState.Default, out meshInfo))
      {
        return meshInfo;
      }

      return null;
    }

    public override string DisplayName
    {
      get { return string.Empty; }
    }
  }
}
