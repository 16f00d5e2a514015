/*
 * Sphere bound given by a centre and a radius, compared exactly on both and hashed as the sum of
 * their hashes. The constructor stores the radius unchecked, so a negative value passes through. A
 * private zero sphere is rebuilt by ResetStatics, which each VersionChange hook calls.
 */
using System;
using System.Runtime.CompilerServices;

namespace SyraLin.Math
{
	[Serializable]
	public struct BoundingSphere : IEquatable<BoundingSphere>
	{
		private static BoundingSphere mEmpty = new BoundingSphere(Vector3.Zero, 0f);

		public Vector3 Center;

		public float Radius;

		public BoundingSphere(Vector3 center, float radius)
		{
			Center = center;
			Radius = radius;
		}

		public override string ToString()
		{
			return $"Center:{Center}, Radius:{Radius}";
		}

		public bool Equals(BoundingSphere other)
		{
			return Center == other.Center && Radius == other.Radius;
		}

		public override bool Equals(object obj)
		{
			return obj is BoundingSphere && Equals((BoundingSphere) obj);
		}

		public override int GetHashCode()
		{
			return Center.GetHashCode() + Radius.GetHashCode();
		}

		public static void ClearStatics()
		{
		}

		public static void ResetStatics()
		{
			mEmpty = new BoundingSphere(Vector3.Zero, 0f);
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
