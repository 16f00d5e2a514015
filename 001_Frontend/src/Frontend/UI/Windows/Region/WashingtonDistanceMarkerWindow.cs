/*
 * Shows a marker that points toward the Washington point of interest on the region view. The
 * constructor reads Washington's grid cell from static data and stores both the cell and a world
 * position built from it. GetDistance maps a screen point back to a grid cell and asks the static
 * world map how far that cell is from Washington. Clicking the marker opens the overview map.
 */
#region Using Statements
using System;

using Magma.NUI.Events;
using Magma.NUI.Proxy;

using SyraLin.Math;
using SyraLin.Util;

using Frontend.Data;
using Frontend.View;
using Frontend.UI.Windows;
using Frontend.ExtensionMethods;

using GameStaticData;
#endregion

namespace Frontend.UI.Windows.Region
{
  public class WashingtonDistanceMarkerWindow : DistanceMarkerWindow<RegionUI, RegionView>
  {
    #region Members
    private IntVector2 m_WashingtonGridPosition;
    #endregion
    #region Constructor
    public WashingtonDistanceMarkerWindow(RegionUI _regionUI)
      : base(_regionUI, "GUI/Region/WashingtonDistanceMarkerWindow.raw.nui", EWindowLayer.Marker2, string.Empty)
    {
      MDPointOfInterest washingtonPOI = MDMain.Instance.Washington;
      m_bShowDistance = true;
      m_WashingtonGridPosition = new IntVector2(washingtonPOI.X, washingtonPOI.Y);
      // Scaling the cell by the grid resolution and adding half a resolution puts the marker at
      // the centre of the cell rather than at its corner.
      m_WorldPosition = m_WashingtonGridPosition.ToVector3X0Y() * this.UI.View.GridResolution2D + this.UI.View.GridResolutionHalf2D;
    }
    #endregion

    #region Public Methods
    public static void PreloadElements(PreloadTracker _tracker)
    {
      AddTemplate(_tracker, "GUI/Region/WashingtonDistanceMarkerWindow.raw.nui", false);
    }

    public void Open()
    {
      this.Open(m_WorldPosition.Value, false);
    }

    public override void Close()
    {
      base.Close();
    }
    #endregion
    #region Override Methods
    protected override void UpdateMarker(Magma.NUI.Proxy.ProxyFactory _factory, Vector2 _position, float _angle)
    {
      base.UpdateMarker(_factory, _position, _angle);

      var rotatingImage = _factory.Create<BitmapProxy>(Name + "@imgIcon");
      // The icon is turned by the negated angle, opposite to the angle this update receives.
      rotatingImage.Rotation = -_angle;
    }

    protected override float GetDistance(System.Nullable<Vector2> _screenPos)
    {
      if (m_WorldPosition.HasValue == true)
      {
        // The screen ray is intersected at the marker's own world height, so the picked point and
        // Washington are measured on the same plane.
        var distanceTargetPosition = this.UI.View.GetWorldPositionFromRay(this.UI.View.GetScreenToWorldRay(_screenPos.Value.X, _screenPos.Value.Y, false), m_WorldPosition.Value.Y);
        var distanceTargetGridPosition = this.UI.View.ConvertToGridPosition(distanceTargetPosition);

        return DataManager.StaticWorldMap.GetDistance(distanceTargetGridPosition,
          m_WashingtonGridPosition);
      }

      // With no world position set, the distance falls back to zero.
      return 0;
    }

    protected override void OnButtonClicked(EventProperties eventProperties)
    {
      this.UI.OverviewMapWindow.Open();
    }
    #endregion
  }
}
