/*
 * Wraps a matrix used as a frame: Base reads its translation row, and
 * GetTransformedDirectionReverse maps a direction back onto the frame's axes. A shared Origin
 * frame holds the identity; ClearStatics sets it to null until ResetStatics or any VersionChange
 * hook recreates it.
 */
using System.Runtime.CompilerServices;

namespace SyraLin.Math
{
	public class CoordinateSystem
	{
		protected Matrix m_Matrix;

		private static CoordinateSystem s_Origin = new CoordinateSystem();

		public CoordinateSystem()
		{
			m_Matrix = Matrix.Identity;
		}

		public CoordinateSystem(Matrix matrix)
		{
			m_Matrix = matrix;
		}

		public CoordinateSystem(CoordinateSystem source)
		{
			m_Matrix = source.m_Matrix;
		}

		public Matrix Matrix => m_Matrix;

		public Vector3 Base => new Vector3(m_Matrix.M41, m_Matrix.M42, m_Matrix.M43);

		/// <summary>
		/// Dots the direction with the three basis rows and divides each result by the squared
		/// length of the first row only, which undoes rotation with uniform scale: rows scaled by 2
		/// give 4, so (2,0,0) maps to (1,0,0). A zero first row yields the zero vector.
		/// </summary>
		public Vector3 GetTransformedDirectionReverse(Vector3 direction)
		{
			Vector3 v = new Vector3(m_Matrix.M11, m_Matrix.M12, m_Matrix.M13);
			Vector3 v2 = new Vector3(m_Matrix.M21, m_Matrix.M22, m_Matrix.M23);
			Vector3 v3 = new Vector3(m_Matrix.M31, m_Matrix.M32, m_Matrix.M33);
			float lengthSquared = v.LengthSquared();
			float invLengthSquared = 0f;
			if (lengthSquared != 0f)
			{
				invLengthSquared = 1f / lengthSquared;
			}
			return new Vector3(Vector3.Dot(direction, v) * invLengthSquared, Vector3.Dot(direction, v2) * invLengthSquared,
				Vector3.Dot(direction, v3) * invLengthSquared);
		}

		public static CoordinateSystem Origin => s_Origin;

		public static void ClearStatics()
		{
			s_Origin = null;
		}

		public static void ResetStatics()
		{
			s_Origin = new CoordinateSystem();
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
