/*
 * Provides 2D segment intersection, and a frustum test that counts partial overlap as a hit.
 */
using SyraLin.Math;
using SyraLin.Display;

namespace SyraLin.Geometry
{
	public static class Intersection
	{
		public static Vector2? LineSegmentIntersect(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3)
		{
			var s1 = p1 - p0;
			var s2 = p3 - p2;
			
			// Solves p0 + t*s1 = p2 + s*s2. Parallel or collinear segments give a zero
			// denominator, so s and t become NaN or infinite, fail the range test, and yield null.
			var s = (-s1.Y * (p0.X - p2.X) + s1.X * (p0.Y - p2.Y)) / (-s2.X * s1.Y + s1.X * s2.Y);
			var t = ( s2.X * (p0.Y - p2.Y) - s2.Y * (p0.X - p2.X)) / (-s2.X * s1.Y + s1.X * s2.Y);
			
			if (s >= 0f && s <= 1f && t >= 0f && t <= 1f)
			{
				return p0 + t * s1;
			}
			return null;
		}

		/// <summary>
		/// True when the box is inside the frustum or crosses it.
		/// </summary>
		public static bool CheckCollided(BoundingFrustum frustum, BoundingBox box)
		{
			return FullIntersection.CheckIntersection(frustum, box) != IntersectionType.Out;
		}
	}
}
