/*
 * A node that renders an IDrawable held separately. It queues that drawable during collection and
 * takes its world volume from the drawable's local box; with no drawable, nothing is queued and
 * the base volume applies.
 */
using SyraLin.Math;
using SyraLin.Scene;

namespace SyraLin.Draw.Components
{
	public class DrawableNode : Node
	{
		protected IDrawable m_Drawable;

		public DrawableNode(Scene scene, IDrawable drawable, INodeLink link = null, bool finalConstructor = true)
			: base(scene, link, false)
		{
			m_Drawable = drawable;

			if (finalConstructor)
			{
				UpdatePositionAndVolume();
			}
		}

		/// <summary>
		/// Setting the same instance again does nothing; any other value recomputes the node's
		/// position and volume.
		/// </summary>
		public void SetDrawable(IDrawable drawbable)
		{
			if (m_Drawable == drawbable)
				return;

			m_Drawable = drawbable;
			UpdatePositionAndVolume();
		}

		protected override void CollectNodeDrawables(NodeList list, int contextId)
		{
			if (m_Drawable != null)
				list.AddDrawable(this, m_Drawable, contextId, m_SortOrder);
		}

		protected override BoundingBox CalculateNodeVolume()
		{
			if (m_Drawable == null)
				return base.CalculateNodeVolume();

			return m_Drawable.BoundingBox.Transform(m_WorldCoordinates.Matrix);
		}
	}
}
