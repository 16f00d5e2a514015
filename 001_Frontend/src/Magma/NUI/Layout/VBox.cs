/*
 * Stacks visible children vertically, starting at the top of the rect, or mirrored from the bottom
 * when ReverseOrder is set, with Spacing between neighbours. Measure sums the margined,
 * transformed heights plus the gaps and takes the largest width. Update first works out the height
 * left after fixed-size children and gaps. It then gives each child with a positive grid weight
 * its share of that height and aligns every child inside its own slot.
 */
namespace Magma.NUI.Layout {
	using System;
	using SyraLin.Math;
	using System.IO;

	public class VBox : Layouter {
		private Measure m_Spacing;

		public VBox() {
			ReverseOrder = new Theme.ThemeReferenceFlag();
		}

		public Theme.ThemeReferenceFlag ReverseOrder {
			get; set;
		}

		public Measure Spacing {
			get { return m_Spacing; }
			set {
				if (m_Spacing != value) {
					m_Spacing = value;
					if (Owner != null)
						Owner.InvalidateLayout(true, true);
				}
			}
		}

		protected override void OnOwnerChanged() {
			base.OnOwnerChanged();
			// The reverse flag gets this layouter's owner only in tool mode.
			if (NuiManager.s_eMode == NuiManager.EMode.Tool)
				ReverseOrder.Owner = Owner;
		}

		public override BoundingRect Measure(Group group) {
			float width = 0;
			float height = 0;

			foreach (var child in group.VisibleChildren) {
				var margins = child.GetMargins();
				var rect = child.PreferedRect;
				ApplyMargins(ref rect, margins);
				var rect2 = child.GetBoundingRectTransformed(rect, Vector2.Zero);
				width = System.Math.Max(width, rect2.Width);
				height += rect2.Height;
			}

			if (group.VisibleChildren.Count > 1)
				height += ConvertVertical(Spacing) * (group.VisibleChildren.Count - 1);

			var rect3 = BoundingRect.Zero;
			GrowRectAroundPivot(ref rect3, group.GrowthPivotAnimated, width, height);
			return rect3;
		}

		public override void Update(Group group, BoundingRect rect, bool _bFullRun) {
			var space = rect.Height;
			var totalGridWeight = 0f;
			var spacing = ConvertVertical(Spacing);
			foreach (var child in group.VisibleChildren) {
				var gridWeight = child.GridWeightAnimated;
				// Weighted children do not count toward the fixed height here, since their share
				// comes from whatever space is left.
				if (gridWeight > 0)
					totalGridWeight += gridWeight;
				else {
					var rect2 = child.PreferedRect;
					var margins = child.GetMargins();
					ApplyMargins(ref rect2, margins);
					var rect3 = child.GetBoundingRectTransformed(rect2, Vector2.Zero);
					space -= rect3.Height;
				}
			}

			if (group.VisibleChildren.Count > 1)
				space -= spacing * (group.VisibleChildren.Count - 1);

			var y = rect.Min.Y;
			foreach (var child in group.VisibleChildren) {
				var childRect = child.PreferedRect;
				var margins = child.GetMargins();
				ApplyMargins(ref childRect, margins);
				var rect4 = child.GetBoundingRectTransformed(childRect, Vector2.Zero);
				var scaleedMarginedheigth = rect4.Height;

				var gridWeight = child.GridWeightAnimated;
				if (gridWeight > 0) {
					// Each weighted child takes at least its own height. Space and totalGridWeight
					// shrink as each child is placed, so later children split what remains. With
					// space 90, weights 1 and 2, and heights 10, the first child gets max(10, 30)
					// = 30, leaving 60 and weight 2, so the second child gets 60.
					scaleedMarginedheigth = System.Math.Max(scaleedMarginedheigth, space * gridWeight / totalGridWeight);
					space -= scaleedMarginedheigth;
					totalGridWeight -= gridWeight;
				}

				if (child.GrowHorizontal || child.GrowVertical) {
					var width = childRect.Width;
					var height = childRect.Height;

					// Get the transformation inverse in order to find out the maximum bounding rect this item can have
					// It is the heighest, and the width is the one calculated.
					var transformationMat = Node.GetTransformMatrixInverse(child.Scale, child.Rotation, Vector2.Zero);

					// Growth is limited to the full width and to this child's slot height.
					var maxRect = new BoundingRect(rect.Width, scaleedMarginedheigth);
					if (child.GrowHorizontal) {
						var outline = new BoundingRect(width, height);
						GrowRectX(ref outline, (1f / 2f), maxRect, transformationMat);
						width = outline.Width;
					}

					if (child.GrowVertical) {
						var outline = new BoundingRect(height, width);
						transformationMat *= Matrix3x2.Rotation270deg;
						GrowRectX(ref outline, (1f / 2f), maxRect, transformationMat);
						height = outline.Width;
					}

					GrowRectAroundPivot(ref childRect, child.GrowthPivotAnimated, width, height);
					rect4 = child.GetBoundingRectTransformed(childRect, Vector2.Zero);
				}

				BoundingRect itemRect;
				if (ReverseOrder.Value) {
					// Mirrors the slot inside the rect. With Min.Y 0, Max.Y 100, y 0 and height
					// 30, the slot runs from 70 to 100.
					itemRect = new BoundingRect(
						new Vector2(rect.Min.X, rect.Max.Y + rect.Min.Y - y - scaleedMarginedheigth),
						new Vector2(rect.Max.X, rect.Max.Y + rect.Min.Y - y)
					);
				} else {
					itemRect = new BoundingRect(
						new Vector2(rect.Min.X, y),
						new Vector2(rect.Max.X, y + scaleedMarginedheigth)
					);
				}
				var pos = LayoutRectInRect(rect4, child.AlignmentAnchorAnimated, itemRect);
				RemoveMargins(ref childRect, margins);
				child.LayoutUpdate(childRect, pos, _bFullRun);
				y += scaleedMarginedheigth + spacing;
			}
		}

		public override Layouter DeepCopy() {
			var copy = (VBox)base.DeepCopy();
			copy.ReverseOrder = ReverseOrder.DeepCopy();
			copy.Spacing = Spacing;
			return copy;
		}

		public override void Deserialize(BinaryReader reader) {
			reader.ReadInt32(); // not used.
			// Fields are read in stream order: an unused Int32, the reverse flag, then Spacing as
			// a float count followed by a byte unit.
			ReverseOrder.Deserialize(reader);
			Spacing = new Measure { Count = reader.ReadSingle(), Unit = (Unit)reader.ReadByte() };
		}
	}
}
