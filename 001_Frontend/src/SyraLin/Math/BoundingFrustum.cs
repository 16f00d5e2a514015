/*
 * Holds the six planes of a view frustum taken from a combined matrix, each normalised, plus a
 * cached octant per plane. GetPlane and GetPlaneOctant share the index order near 0, far 1, right
 * 2, left 3, top 4, bottom 5. Equality and the hash cover the planes only.
 */
using System;

namespace SyraLin.Math
{
	[Serializable]
	public struct BoundingFrustum : IEquatable<BoundingFrustum>
	{
		private Plane top;

		private Plane bottom;

		private Plane left;

		private Plane right;

		private Plane near;

		private Plane far;
		
		private int[] m_Octants;

		public BoundingFrustum(Matrix m)
		{
			// After scaling m by -1, each plane below equals the original matrix's fourth column
			// plus or minus one of its first three columns (near uses the third column alone), the
			// usual extraction of clip planes from a view-projection matrix whose depth runs from
			// 0 to w.
			m = Matrix.Multiply(m, -1.0f);
			left.Normal.X = -m.M14 - m.M11;
			left.Normal.Y = -m.M24 - m.M21;
			left.Normal.Z = -m.M34 - m.M31;
			left.D = -m.M44 - m.M41;
			right.Normal.X = -m.M14 + m.M11;
			right.Normal.Y = -m.M24 + m.M21;
			right.Normal.Z = -m.M34 + m.M31;
			right.D = -m.M44 + m.M41;
			top.Normal.X = -m.M14 + m.M12;
			top.Normal.Y = -m.M24 + m.M22;
			top.Normal.Z = -m.M34 + m.M32;
			top.D = -m.M44 + m.M42;
			bottom.Normal.X = -m.M14 - m.M12;
			bottom.Normal.Y = -m.M24 - m.M22;
			bottom.Normal.Z = -m.M34 - m.M32;
			bottom.D = -m.M44 - m.M42;
			near.Normal.X = -m.M13;
			near.Normal.Y = -m.M23;
			near.Normal.Z = -m.M33;
			near.D = -m.M43;
			far.Normal.X = -m.M14 + m.M13;
			far.Normal.Y = -m.M24 + m.M23;
			far.Normal.Z = -m.M34 + m.M33;
			far.D = -m.M44 + m.M43;

            top = Plane.Normalize(top);
            bottom = Plane.Normalize(bottom);
            left = Plane.Normalize(left);
            right = Plane.Normalize(right);
            near = Plane.Normalize(near);
            far = Plane.Normalize(far);
            
            // This order must match the switch in GetPlane, since both are indexed by the same id.
            m_Octants = new int[] { near.Octant, far.Octant, right.Octant, left.Octant, top.Octant, bottom.Octant, };
		}

		public override string ToString()
		{
			return string.Format("Top:{0}, Bottom:{1}, Left:{2}, Right:{3}, Near:{4}, Far:{5}", top, bottom, left, right, near, far);
		}

		public bool Equals(BoundingFrustum other)
		{
			return top == other.top && bottom == other.bottom && left == other.left && right == other.right && near == other.near && far == other.far;
		}

		public override bool Equals(object obj)
		{
			return obj is BoundingFrustum && Equals((BoundingFrustum)obj);
		}

		public override int GetHashCode()
		{
			return top.GetHashCode() + bottom.GetHashCode() + left.GetHashCode() + right.GetHashCode() + near.GetHashCode() + far.GetHashCode();
		}

		public Plane GetPlane(int id)
		{
			switch (id)
			{
				case 0:
					return near;

				case 1:
					return far;

				case 2:
					return right;

				case 3:
					return left;

				case 4:
					return top;

				case 5:
					return bottom;

				default:
					throw new IndexOutOfRangeException();
			}
		}

		/// <summary>
		/// A default-constructed frustum has no array, and an id outside 0 to 5 throws from the
		/// array access.
		/// </summary>
		public int GetPlaneOctant(int id)
		{
			return m_Octants[id];
		}
	}
}
