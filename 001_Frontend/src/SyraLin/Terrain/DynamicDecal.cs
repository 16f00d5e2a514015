/*
 * A terrain decal node that draws nothing itself: its draw call hands the decal to its decal
 * system.
 */
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Math;

namespace SyraLin.Terrain
{
	public partial class DynamicDecal : Node, IDrawable
	{
		DecalSystem m_DecalSystem;

		public DynamicDecal(SyraLin.Draw.Scene scene, DecalSystem decalSystem, SyraLin.Scene.INodeLink link = null, bool finalConstructor = true)
			: base(scene, link, false)
		{
			m_DecalSystem = decalSystem;
			// With false, the position and volume update is skipped here and left to the caller.
			if (finalConstructor)
				UpdatePositionAndVolume();
		}

		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			// The node registers itself as its own drawable, using its sort order.
			list.AddDrawable(this, this, contextId, m_SortOrder);
		}

		public void Draw(uint renderPassKey, IDeviceContext deviceContext, IInstanceData[] instanceData, CoordinateSystem position)
		{
			m_DecalSystem.AddDynamicDecal(this);
		}

		/// <summary>
		/// The bounds are always empty.
		/// </summary>
		public BoundingBox BoundingBox { get { return BoundingBox.Empty; } }
	}
}
