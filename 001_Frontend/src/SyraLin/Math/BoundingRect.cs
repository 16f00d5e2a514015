#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#endregion

namespace SyraLin.Math
{
	/// <summary>
	/// 2D rectangle with Min as the top-left corner, so Y grows downward. The constructors do not
	/// reorder corners, so Width or Height can be negative.
	/// </summary>
	public struct BoundingRect : IEquatable<BoundingRect>
	{
		public Vector2 Min;

		public Vector2 Max;

		public BoundingRect(Vector2 point)
		{
			Min = point;
			Max = point;
		}

		public BoundingRect(Vector2 min, Vector2 max)
		{
			Min = min;
			Max = max;
		}

		public BoundingRect(BoundingRect rect)
		{
			Min = rect.Min;
			Max = rect.Max;
		}

		/// <summary>
		/// A negative width or height leaves Max below Min on that axis.
		/// </summary>
		public BoundingRect(Vector2 min, float width, float height)
		{
			Min = min;
			Max = min + new Vector2(width, height);
		}

		public BoundingRect(float width, float height)
		{
			// A struct constructor must assign every field before it calls an instance method.
			// These zeros are overwritten at once.
			Min = Vector2.Zero;
			Max = Vector2.Zero;

			// Example: width 4 and height 2 give Min (-2,-1) and Max (2,1).
			SetBoundsAroundZero(width, height);
		}

		public Vector2 TopLeft
		{
			get { return new Vector2(Min.X, Min.Y); }
		}

		public Vector2 TopRight
		{
			get { return new Vector2(Max.X, Min.Y); }
		}

		public Vector2 BottomLeft
		{
			get { return new Vector2(Min.X, Max.Y); }
		}

		public Vector2 BottomRight
		{
			get { return new Vector2(Max.X, Max.Y); }
		}

		public float Width
		{
			get { return Max.X - Min.X; }
		}

		public float Height
		{
			get { return Max.Y - Min.Y; }
		}

		public Vector2 Center
		{
			get { return (Max + Min) / 2; }
		}


		static private BoundingRect s_Zero = new BoundingRect(Vector2.Zero);

		/// <summary>
		/// Gets a boarding rectangle with all bounds set to 0.
		/// </summary>
		static public BoundingRect Zero
		{
			get { return s_Zero; }
		}

		/// <summary>
		/// Sets the bounds of the rectangle around 0, and sets the Width and Height
		/// </summary>
		/// <param name="width">Width of the rectangle.</param>
		/// <param name="height">Height of the rectangle.</param>
		public void SetBoundsAroundZero(float width, float height)
		{
			float halfWidth = width * 0.5f;
			float halfHeight = height * 0.5f;

			Min = new Vector2(-halfWidth, -halfHeight);
			Max = new Vector2(halfWidth, halfHeight);
		}

		/// <summary>
		/// Adds the given point to expand the rectangle bounds if necessary.
		/// It is used to update the bounding rectangle around a shape.
		/// </summary>
		/// <param name="point">Point.</param>
		public void AddPoint(Vector2 point)
		{
			// Start from the one-point constructor for a running bounds. Starting from Zero always
			// keeps the origin inside.
			Min = Vector2.Min(Min, point);
			Max = Vector2.Max(Max, point);
		}

		/// <summary>
		/// Returns true if the given point is contained within
		/// the bounding rectangle's minimum and maximum points.
		/// </summary>
		/// <returns>True if the point is inside the rectangle; false if otherwise.</returns>
		/// <param name="point">Point.</param>
		public bool IsPointInsideRect(Vector2 point)
		{
			// Points on an edge count as inside.
			if (point.X > Max.X || point.Y > Max.Y || point.X < Min.X || point.Y < Min.Y)
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		#region Equality and Comparison Methods

		public bool Equals(BoundingRect other)
		{
			return Min.Equals(other.Min) && Max.Equals(other.Max);
		}

		#endregion

		public bool Contains(Vector2 _vector2)
		{
			return IsPointInsideRect(_vector2);
		}

		public void Intersects(
			Vector2 a1,
			Vector2 a2,
			out Vector2? hit1,
			out Vector2? hit2)
		{
			// Edges are tested top, left, right, bottom. The first two hits become hit1 and hit2,
			// and later ones are dropped. A segment through a corner can hit two edges there and
			// report the same point twice.
			List<Vector2> _hits = new List<Vector2>();

			hit1 = null;
			hit2 = null;

			Vector2? s;

			//Top
			s = Intersects(a1, a2, Min, new Vector2(Max.X, Min.Y));
			if (s != null) _hits.Add(s.Value);

			//Left
			s = Intersects(a1, a2, Min, new Vector2(Min.X, Max.Y));
			if (s != null) _hits.Add(s.Value);

			//Right
			s = Intersects(a1, a2, new Vector2(Max.X, Min.Y), Max);
			if (s != null) _hits.Add(s.Value);

			//Bottom
			s = Intersects(a1, a2, new Vector2(Min.X, Max.Y), Max);
			if (s != null) _hits.Add(s.Value);

			if (_hits.Count > 0) hit1 = _hits[0];
			if (_hits.Count > 1) hit2 = _hits[1];
		}

		// Intersection of two line segments, a1-a2 and b1-b2
		public Vector2? Intersects(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
		{
			var sv = a2 - a1;
			var cv = b2 - b1;

			// This is zero also for collinear, overlapping segments, which then return null.
			var div = sv.X * cv.Y - sv.Y * cv.X;
			if (div == 0) return null; // lines are parallel

			var norm = b1 - a1;
			// s and t are the parameters along a and b, and each must be in [0,1]. Example: a
			// (0,0)-(2,0) and b (1,-1)-(1,1) give div 4, s 0.5 and the hit (1,0).
			var s = (norm.X * cv.Y - norm.Y * cv.X) / div;
			if (s < 0 || s > 1) return null; // first line doesn't hit
			var t = (norm.X * sv.Y - norm.Y * sv.X) / div;
			if (t < 0 || t > 1) return null; // second line doesn't hit

			return a1 + s * sv;
		}

		public static void ClearStatics()
		{
		}

		public static void ResetStatics()
		{
			s_Zero = new BoundingRect(Vector2.Zero);
		}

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
