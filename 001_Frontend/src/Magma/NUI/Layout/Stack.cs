/*
 * Overlays all visible children in the same rect, and aligns each one on its own by its anchor
 * instead of placing them one after another. Measure takes the largest transformed, margined child
 * size and grows it around the group's pivot. Update lets growing children fill the rect, aligns
 * each child, then passes it its rect with the margins removed. A shared default instance is kept
 * in s_Default and rebuilt by the version-change hooks.
 */
namespace Magma.NUI.Layout {
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Frontend;
	using SyraLin.Math;
	using System.IO;

	public class Stack : Layouter {
		/// <summary>
		/// Shared instance. It is null between ClearStatics and the next InitStatics.
		/// </summary>
		public static Stack s_Default = new Stack();

		public Stack() {
		}

		public static void ClearStatics() {
			s_Default = null;
		}

		public static void InitStatics() {
			s_Default = new Stack();
		}

		/// <summary>
		/// Called by Frontend.VersionManager on a build switch: a fresh shared default layouter.
		/// </summary>
		internal static void VersionChangeReset() {
			InitStatics();
		}

		internal static void VersionChangeRestart() {
			InitStatics();
		}

		internal static void VersionChangeInit() {
			InitStatics();
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter() {
			VersionManager.ResetCounter++;
		}

		public override BoundingRect Measure(Group group) {
			float height = 0;
			float width = 0;
			foreach (var child in group.VisibleChildren) {
				var margins = child.GetMargins();
				var rect = child.PreferedRect;
				ApplyMargins(ref rect, margins);
				var scaledRect = child.GetBoundingRectTransformed(rect, Vector2.Zero);
				width = System.Math.Max(width, scaledRect.Width);
				height = System.Math.Max(height, scaledRect.Height);
			}
			var rect2 = BoundingRect.Zero;
			GrowRectAroundPivot(ref rect2, group.GrowthPivotAnimated, width, height);
			return rect2;
		}

		public override void Update(Group group, BoundingRect rect, bool _bFullRun) {
			// The grow limit is the size of the whole rect, because children lie on top of each
			// other and do not share space.
			var maxRect = new BoundingRect(rect.Width, rect.Height);
			foreach (var child in group.VisibleChildren) {
				var childRect = child.PreferedRect;
				var margins = child.GetMargins();
				ApplyMargins(ref childRect, margins);
				var scaledRect = child.GetBoundingRectTransformed(childRect, Vector2.Zero);
				if (child.GrowHorizontal || child.GrowVertical) {
					var width = childRect.Width;
					var height = childRect.Height;
					var transformationMat = Node.GetTransformMatrixInverse(child.Scale, child.Rotation, Vector2.Zero);
					if (child.GrowHorizontal) {
						var outline = new BoundingRect(width, height);
						GrowRectX(ref outline, (1f / 2f), maxRect, transformationMat);
						width = outline.Width;
					}
					if (child.GrowVertical) {
						// Vertical growth reuses GrowRectX. Height and width are swapped and the
						// inverse transform is rotated 270 degrees, so the grown width of this
						// outline becomes the new height.
						var outline = new BoundingRect(height, width);
						transformationMat *= Matrix3x2.Rotation270deg;
						GrowRectX(ref outline, (1f / 2f), maxRect, transformationMat);
						height = outline.Width;
					}
					GrowRectAroundPivot(ref childRect, child.GrowthPivotAnimated, width, height);
					scaledRect = child.GetBoundingRectTransformed(childRect, Vector2.Zero);
				}
				var pos = LayoutRectInRect(scaledRect, child.AlignmentAnchorAnimated, rect);
				// Margins are removed only after positioning, so alignment uses the margined size
				// while the child receives its own rect.
				RemoveMargins(ref childRect, margins);
				child.LayoutUpdate(childRect, pos, _bFullRun);
			}
		}

		public override void Deserialize(BinaryReader reader) {
			reader.ReadInt32(); // not used.
		}
	}
}
