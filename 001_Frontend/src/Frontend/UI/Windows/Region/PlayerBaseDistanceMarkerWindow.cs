/*
 * Distance marker for the region view that measures, in world-map grid units, how far a screen
 * position lies from the marker's world position.
 */
using Frontend.Data;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI.Windows.Region
{
	public class PlayerBaseDistanceMarkerWindow : DistanceMarkerWindow<RegionUI, Frontend.View.RegionView>
	{
		public PlayerBaseDistanceMarkerWindow(RegionUI _regionUI, string _postFix) : base(_regionUI, "GUI/Region/DistanceMarkerWindow.raw.nui", Frontend.UI.Windows.EWindowLayer.Marker2, _postFix)
		{
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Region/DistanceMarkerWindow.raw.nui", true);
		}

		/// <summary>
		/// Casts the screen point onto the horizontal plane at the marker's world height and
		/// converts both points to grid cells. It then returns the static world map's distance
		/// between them, or 0 when no world position is set.
		/// </summary>
		protected override float GetDistance(Vector2? _screenPos)
		{
			if (this.m_WorldPosition.HasValue)
			{
				Vector3 worldPositionFromRay = base.UI.View.GetWorldPositionFromRay(base.UI.View.GetScreenToWorldRay(_screenPos.Value.X, _screenPos.Value.Y, false), this.m_WorldPosition.Value.Y);
				IntVector2 intVector = base.UI.View.ConvertToGridPosition(worldPositionFromRay);
				IntVector2 intVector2 = base.UI.View.ConvertToGridPosition(this.m_WorldPosition.Value);
				return (float)DataManager.StaticWorldMap.GetDistance(intVector, intVector2);
			}
			return 0f;
		}
	}
}
