using System;

namespace Magma.Math
{
	/// <summary>
	/// Easing curves over the progress t in 0..1 (see EasingFunction); each maps 0 to 0 and 1 to 1.
	/// </summary>
	public static class Easing
	{
		/// <summary>
		/// Starts slow and speeds up: t²
		/// </summary>
		public static float InQuad(float _t)
		{
			return _t * _t;
		}

		/// <summary>
		/// Starts fast and slows down: 1 - (1 - t)²
		/// </summary>
		public static float OutQuad(float _t)
		{
			return _t * (2f - _t);
		}

		#region Static State Reset
		// Easing has no static state, so the version change hooks have nothing to do.
		internal static void VersionChangeReset()
		{
		}

		internal static void VersionChangeRestart()
		{
		}

		internal static void VersionChangeInit()
		{
		}
		#endregion
	}
}
