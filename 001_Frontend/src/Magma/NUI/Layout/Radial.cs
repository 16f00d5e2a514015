/*
 * Places visible children evenly around an ellipse centred on the origin. Measure sizes a box that
 * reaches the centre radius plus the largest child size on each side. Update spreads the children
 * at equal angles inside the rect it is given.
 */
namespace Magma.NUI.Layout {
	using System;
	using SyraLin.Math;
	using System.IO;

	public class Radial : Layouter {
		private Measure centerRadius;
		public Measure CenterRadius {
			get { return centerRadius; }
			set {
				if (centerRadius != value) {
					centerRadius = value;
					if (Owner != null)
						Owner.InvalidateLayout(true, true);
				}
			}
		}

		public override BoundingRect Measure(Group group) {
			if (group.VisibleChildren.Count == 0)
				return BoundingRect.Zero;

			var maxWidth = 0f;
			var maxHeight = 0f;

			foreach (var child in group.VisibleChildren) {
				maxWidth = System.Math.Max(maxWidth, child.PreferedRect.Width);
				maxHeight = System.Math.Max(maxHeight, child.PreferedRect.Height);
			}

			var centerRadimus = ConvertHorizontal(CenterRadius);
			return new BoundingRect(
				new Vector2(-centerRadimus - maxWidth, -centerRadimus - maxHeight),
				new Vector2(centerRadimus + maxWidth, centerRadimus + maxHeight)
				);
		}

		public override void Update(Group group, BoundingRect rect, bool _bFullRun) {
			var centerRadimus = ConvertHorizontal(CenterRadius);
			// With 4 children the step is π/2, so children sit at angles 0, π/2, π and 3π/2. At
			// angle 0 the position is (0, -offsetY).
			var step = (2 * (float)System.Math.PI) / group.VisibleChildren.Count;
			var current = 0f;
			var centerWidth = rect.Width/2 - centerRadimus;
			var centerHeight = rect.Height/2 - centerRadimus;
			// The placement radius lies halfway between the centre radius and half the rect size.
			// For example, a rect width of 60 and a centre radius of 10 give centerWidth 20 and
			// offsetX 20.
			var offsetX = centerRadimus + centerWidth/2;
			var offsetY = centerRadimus + centerHeight/2;

			foreach (var child in group.VisibleChildren) {
				var r = new BoundingRect(child.PreferedRect);
				var position = new Vector2((float)System.Math.Sin(current) * offsetX, -(float)System.Math.Cos(current) * offsetY);
				child.LayoutUpdate(r, position, _bFullRun);
				current += step;
			}
		}

		public override void Deserialize(BinaryReader reader) {
			reader.ReadInt32();
			CenterRadius = new Measure { Count = reader.ReadSingle(), Unit = (Unit)reader.ReadByte() };
		}
	}
}
