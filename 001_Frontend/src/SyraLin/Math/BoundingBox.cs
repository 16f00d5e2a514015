/*
 * Axis-aligned 3D box kept as Min and Max corners, with size and centre helpers, plane and ray
 * tests, matrix transformation, merging and building from points. The constructor sorts the
 * corners per component, and Transform and FromPoints return through it, while Merged sets the
 * fields directly and keeps its inputs' order. A static Empty box with both corners at zero sits
 * in a field that ResetStatics and the three VersionChange hooks rebuild.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SyraLin.Math
{
	[Serializable]
	public struct BoundingBox : IEquatable<BoundingBox>
	{
		public Vector3 Min;

		public Vector3 Max;

		/// <summary>
		/// Sorting per component means (3,0,5) and (1,4,2) give Min (1,0,2) and Max (3,4,5).
		/// </summary>
		public BoundingBox(Vector3 min, Vector3 max)
		{
			Min = Vector3.Min(min, max);
			Max = Vector3.Max(min, max);
		}

		public override string ToString()
		{
			return $"Min:{Min}, Max:{Max}";
		}

		public bool Equals(BoundingBox other)
		{
			return Min == other.Min && Max == other.Max;
		}

		public override bool Equals(object obj)
		{
			return obj is BoundingBox && Equals((BoundingBox) obj);
		}

		public override int GetHashCode()
		{
			return Min.GetHashCode() + Max.GetHashCode();
		}

		private static BoundingBox mEmpty = new BoundingBox(Vector3.Zero, Vector3.Zero);

		/// <summary>
		/// Abs keeps sizes non-negative even if the public fields were set out of order; Diagonal
		/// and Extents have no such guard.
		/// </summary>
		[XmlIgnore]
		[Browsable(true)]
		public float Width => System.Math.Abs(Min.X - Max.X);

		[Browsable(true)]
		[XmlIgnore]
		public float Height => System.Math.Abs(Min.Y - Max.Y);

		[Browsable(true)]
		[XmlIgnore]
		public float Depth => System.Math.Abs(Min.Z - Max.Z);

		[Browsable(true)]
		[XmlIgnore]
		public Vector3 Diagonal => Max - Min;

		[Browsable(true)]
		[XmlIgnore]
		public Vector3 Center => (Max + Min) * 0.5f;

		[Browsable(true)]
		[XmlIgnore]
		public Vector3 Extents => Diagonal * 0.5f;

		public static BoundingBox Empty => mEmpty;

		/// <summary>
		/// Tests the corner reaching farthest along the normal (Max on each axis unless that normal
		/// component is negative); the box counts as partly in front when Plane.Position puts that
		/// corner FRONT, INTERSECTS or INSIDE.
		/// </summary>
		public bool IsPartiallyInFront(Plane plane)
		{
			PointPlanePosition pointPlanePosition = Plane.Position(plane,
				new Vector3(plane.Normal.X < 0 ? Min.X : Max.X, plane.Normal.Y < 0 ? Min.Y : Max.Y,
					plane.Normal.Z < 0 ? Min.Z : Max.Z));
			return pointPlanePosition == PointPlanePosition.FRONT || pointPlanePosition == PointPlanePosition.INTERSECTS ||
				   pointPlanePosition == PointPlanePosition.INSIDE;
		}

		/// <summary>
		/// Uses the corner reaching least far along the normal; when even it is FRONT, every other
		/// corner lies at least as far along the normal.
		/// </summary>
		public bool IsCompletelyInFront(Plane plane)
		{
			return Plane.Position(plane,
					new Vector3(plane.Normal.X > 0 ? Min.X : Max.X, plane.Normal.Y > 0 ? Min.Y : Max.Y,
						plane.Normal.Z > 0 ? Min.Z : Max.Z)) ==
				   PointPlanePosition.FRONT;
		}

		public bool IsCompletelyBehind(Plane plane)
		{
			return !IsCompletelyInFront(plane) && !IsPartiallyInFront(plane);
		}

		public bool Intersects(Ray ray)
		{
			float near;
			float far;
			return Intersects(ray, out near, out far);
		}

		/// <summary>
		/// Slab test: each axis bounds the ray parameter by an entry and an exit value, and
		/// near..far narrows to their overlap. Starting at the float extremes lets an axis the ray
		/// runs parallel to leave the interval unchanged.
		/// </summary>
		public bool Intersects(Ray ray, out float near, out float far)
		{
			near = float.MinValue;
			far = float.MaxValue;
			// A component below 1e-6 counts as parallel, so the ray can only hit if its origin
			// already lies between this axis's two faces.
			if (System.Math.Abs(ray.Direction.X) < 1e-006f)
			{
				if (ray.Origin.X < Min.X || ray.Origin.X > Max.X)
				{
					near = far = 0;
					return false;
				}
			}
			else
			{
				// The face order follows the direction's sign so that near ≤ far; origin x 0,
				// direction x 2 and box x 1..3 give near 0.5 and far 1.5.
				if (ray.Direction.X >= 0)
				{
					near = (Min.X - ray.Origin.X) / ray.Direction.X;
					far = (Max.X - ray.Origin.X) / ray.Direction.X;
				}
				else
				{
					near = (Max.X - ray.Origin.X) / ray.Direction.X;
					far = (Min.X - ray.Origin.X) / ray.Direction.X;
				}
			}
			if (System.Math.Abs(ray.Direction.Y) < 1e-006f)
			{
				if (ray.Origin.Y < Min.Y || ray.Origin.Y > Max.Y)
				{
					return false;
				}
			}
			else
			{
				float near2;
				float far2;
				if (ray.Direction.Y >= 0)
				{
					near2 = (Min.Y - ray.Origin.Y) / ray.Direction.Y;
					far2 = (Max.Y - ray.Origin.Y) / ray.Direction.Y;
				}
				else
				{
					near2 = (Max.Y - ray.Origin.Y) / ray.Direction.Y;
					far2 = (Min.Y - ray.Origin.Y) / ray.Direction.Y;
				}
				// Disjoint intervals mean the ray leaves one slab before entering the other, so it
				// misses the box.
				if (near > far2 || near2 > far)
				{
					return false;
				}
				near = System.Math.Max(near2, near);
				far = System.Math.Min(far2, far);
			}
			if (System.Math.Abs(ray.Direction.Z) < 1e-006f)
			{
				if (ray.Origin.Z < Min.Z || ray.Origin.Z > Max.Z)
				{
					return false;
				}
			}
			else
			{
				float near3;
				float far3;
				if (ray.Direction.Z >= 0)
				{
					near3 = (Min.Z - ray.Origin.Z) / ray.Direction.Z;
					far3 = (Max.Z - ray.Origin.Z) / ray.Direction.Z;
				}
				else
				{
					near3 = (Max.Z - ray.Origin.Z) / ray.Direction.Z;
					far3 = (Min.Z - ray.Origin.Z) / ray.Direction.Z;
				}
				if (near > far3 || near3 > far)
				{
					return false;
				}
				near = System.Math.Max(near3, near);
				far = System.Math.Min(far3, far);
			}
			// An interval straddling 0 means the origin is inside the box.
			if (far >= 0 && near <= 0)
			{
				return true;
			}
			// Otherwise both ends share a sign: near -3 and far -1 lie behind the origin and give
			// a miss, while near 2 and far 5 is a hit ahead.
			if (System.Math.Abs(near) > System.Math.Abs(far))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Bounds the transformed box without transforming its eight corners: from the translation
		/// row M41..M43, each output axis adds, per input axis, the smaller and larger of the entry
		/// times Min and times Max. With M11 = -1 and X from 1 to 3 the products are -1 and -3, so
		/// -3 goes to min.X and -1 to max.X. The fourth column (M14, M24, M34, M44) is not read.
		/// </summary>
		public BoundingBox Transform(Matrix mat)
		{
			Vector3 min = new Vector3(mat.M41, mat.M42, mat.M43);
			Vector3 max = min;
			float atMin;
			float atMax;
			atMin = mat.M11 * Min.X;
			atMax = mat.M11 * Max.X;
			min.X += atMin < atMax ? atMin : atMax;
			max.X += atMin < atMax ? atMax : atMin;
			atMin = mat.M21 * Min.Y;
			atMax = mat.M21 * Max.Y;
			min.X += atMin < atMax ? atMin : atMax;
			max.X += atMin < atMax ? atMax : atMin;
			atMin = mat.M31 * Min.Z;
			atMax = mat.M31 * Max.Z;
			min.X += atMin < atMax ? atMin : atMax;
			max.X += atMin < atMax ? atMax : atMin;
			atMin = mat.M12 * Min.X;
			atMax = mat.M12 * Max.X;
			min.Y += atMin < atMax ? atMin : atMax;
			max.Y += atMin < atMax ? atMax : atMin;
			atMin = mat.M22 * Min.Y;
			atMax = mat.M22 * Max.Y;
			min.Y += atMin < atMax ? atMin : atMax;
			max.Y += atMin < atMax ? atMax : atMin;
			atMin = mat.M32 * Min.Z;
			atMax = mat.M32 * Max.Z;
			min.Y += atMin < atMax ? atMin : atMax;
			max.Y += atMin < atMax ? atMax : atMin;
			atMin = mat.M13 * Min.X;
			atMax = mat.M13 * Max.X;
			min.Z += atMin < atMax ? atMin : atMax;
			max.Z += atMin < atMax ? atMax : atMin;
			atMin = mat.M23 * Min.Y;
			atMax = mat.M23 * Max.Y;
			min.Z += atMin < atMax ? atMin : atMax;
			max.Z += atMin < atMax ? atMax : atMin;
			atMin = mat.M33 * Min.Z;
			atMax = mat.M33 * Max.Z;
			min.Z += atMin < atMax ? atMin : atMax;
			max.Z += atMin < atMax ? atMax : atMin;
			return new BoundingBox(min, max);
		}

		/// <summary>
		/// Skips the constructor, so the union is ordered only if both inputs are.
		/// </summary>
		public static BoundingBox Merged(BoundingBox box1, BoundingBox box2)
		{
			BoundingBox result;
			result.Min = Vector3.Min(box1.Min, box2.Min);
			result.Max = Vector3.Max(box1.Max, box2.Max);
			return result;
		}

		public static BoundingBox FromPoints(Vector3[] points)
		{
			if (points == null)
			{
				throw new ArgumentNullException();
			}
			// For an empty array the loop is skipped and the constructor reorders these two
			// starting extremes into the result.
			Vector3 min = Vector3.MaxValue;
			Vector3 max = Vector3.MinValue;
			foreach (Vector3 vector in points)
			{
				min = Vector3.Min(min, vector);
				max = Vector3.Max(max, vector);
			}
			return new BoundingBox(min, max);
		}

		public static bool operator ==(BoundingBox left, BoundingBox right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(BoundingBox left, BoundingBox right)
		{
			return !left.Equals(right);
		}

		public static void ClearStatics()
		{
		}

		public static void ResetStatics()
		{
			mEmpty = new BoundingBox(Vector3.Zero, Vector3.Zero);
		}

		/// <summary>
		/// These options keep the increment of the shared Frontend.VersionManager.ResetCounter in
		/// its own unoptimised method.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}

		/// <summary>
		/// Version change: puts the static fields back to their initial values.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetStatics();
		}

		internal static void VersionChangeRestart()
		{
			ResetStatics();
		}

		internal static void VersionChangeInit()
		{
			ResetStatics();
		}
	}
}
