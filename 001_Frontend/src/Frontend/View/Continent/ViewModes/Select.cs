/*
 * Handles a tap or click in the continent view by building a pick volume around the release point.
 * On release, it reads the terrain height under the touch point and under the four corners of a
 * square pick box, then averages the five heights. It projects the four corners onto that average
 * height and makes four planes through the camera eye, one through each pair of adjacent corners.
 * The box size is static: each constructor sets it for every instance, and VersionChangeReset
 * clears it.
 */
using SyraLin.Draw;
using SyraLin.Input;
using SyraLin.Math;

namespace Frontend.View.Continent.ViewModes
{
	public partial class Select : ViewMode<EModeType, RegionView>
	{
		/// <summary>
		/// Pick box around the touch: 15 points each way in screen units, as in the region view.
		/// </summary>
		private static Vector2 s_Size;

		public Select()
			: base(EModeType.Select)
		{
			// Horizontal and vertical sizes are converted separately, so the box can differ in
			// screen units on each axis.
			s_Size = new Vector2(Magma.NUI.Layout.Layouter.ConvertHorizontal(new Magma.NUI.Measure() { Unit = Magma.NUI.Unit.Point, Count = 15 }),
								 Magma.NUI.Layout.Layouter.ConvertVertical(new Magma.NUI.Measure() { Unit = Magma.NUI.Unit.Point, Count = 15 }));
		}

		#region Events
		//------------------------------------------------------------
		public override void Update(float _deltaTime) { }
		public override void UpdateTick() { }

		public override bool Down(Event _e) { return true; }
		public override bool Up(Event _e)
		{
			Vector2 mousePos = new Vector2(_e.X, _e.Y);

			// The box is centred on the touch. For a touch at (100,200) and size (30,30), the top
			// left is (85,185) and the bottom right is (115,215).
			Vector2 topLeftPos		= mousePos - s_Size / 2.0f;
			Vector2 topRightPos		= topLeftPos + new Vector2(s_Size.X, 0.0f);
			Vector2 bottomLeftPos	= topLeftPos + new Vector2(0.0f, s_Size.Y);
			Vector2 bottomRightPos	= mousePos + s_Size / 2.0f;

			//------------------------------------------------------------
			IntVector2 gridPos = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(mousePos, false), 0.0f));
			// Each sample casts a screen ray onto the zero-height plane, finds the grid cell it
			// hits, and reads that cell's terrain level.
			float terrainLevelCentre = View.GetTerrainLevel(gridPos.X, gridPos.Y);

			gridPos = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(topLeftPos, false), 0.0f));
			float terrainLevelTopLeft = View.GetTerrainLevel(gridPos.X, gridPos.Y);

			gridPos = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(topRightPos, false), 0.0f));
			float terrainLevelTopRight = View.GetTerrainLevel(gridPos.X, gridPos.Y);

			gridPos = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(bottomLeftPos, false), 0.0f));
			float terrainLevelBottomLeft = View.GetTerrainLevel(gridPos.X, gridPos.Y);

			gridPos = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(bottomRightPos, false), 0.0f));
			float terrainLevelBottomRight = View.GetTerrainLevel(gridPos.X, gridPos.Y);

			// create a frustum
			float averageTerrainLevel = (terrainLevelCentre + terrainLevelTopLeft + terrainLevelTopRight + terrainLevelBottomLeft + terrainLevelBottomRight) / 5;
			Vector3 eye = View.Camera.Position;

			// The corners are cast again onto the average height, so the box lies near the
			// terrain. For example, levels 1, 2, 3, 4 and 5 give a height of 3.
			Vector3 topLeft			= View.GetWorldPositionFromRay(View.GetScreenToWorldRay(topLeftPos, false), averageTerrainLevel);
			Vector3 topRight		= View.GetWorldPositionFromRay(View.GetScreenToWorldRay(topRightPos, false), averageTerrainLevel);
			Vector3 bottomLeft		= View.GetWorldPositionFromRay(View.GetScreenToWorldRay(bottomLeftPos, false), averageTerrainLevel);
			Vector3 bottomRight		= View.GetWorldPositionFromRay(View.GetScreenToWorldRay(bottomRightPos, false), averageTerrainLevel);

			// Each plane holds the eye and one edge of the projected box, so the four planes
			// enclose the picked area.
			Plane right = new Plane(eye, topLeft, topRight);
			Plane left = new Plane(eye, bottomLeft, bottomRight);
			Plane top = new Plane(eye, topLeft, bottomLeft);
			Plane bottom = new Plane(eye, topRight, bottomRight);
			//------------------------------------------------------------

			Ray ray = View.GetScreenToWorldRay(mousePos, false);

			// The release always reports as handled, and a move never does.
			return true;
		}

		public override bool Move(Event _e) { return false; }

		public override void Cancel() { }
		#endregion

		public static void frf() { }

		/// <summary>
		/// The pick box is set again by the next constructor.
		/// </summary>
		internal static void VersionChangeReset()
		{
			s_Size = Vector2.Zero;
		}
	}
}
