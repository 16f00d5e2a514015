/*
 * Holds global display settings and the list of graphics adapters, with one Android OpenGL ES 2
 * adapter at startup. The static constructor and CookieResetPreDocument set the same defaults.
 * Reset zeroes the settings and nulls the adapter list, so PrimaryAdapter throws until
 * CookieResetPreDocument runs again. VersionChangeInit and VersionChangeRestart both rebuild the
 * defaults; Init also increments the version manager's reset counter first.
 */
using System.Collections.Generic;
using SyraLin.Base;
using SyraLin.Math;
using System.Runtime.CompilerServices;

namespace SyraLin.Display
{
	public static class Main
	{
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			Reset();
		}

		internal static void VersionChangeRestart()
		{
			CookieResetPreDocument();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			CookieResetPreDocument();
		}

		#region VARIABLES

		static List<IAdapter> m_Adapters;

		public static bool DisableDraw;
		public static int MaxQuadsPerDrawCall;
		public static int StreamingVertexBufferSize;
		public static int StreamingIndexBufferSize;

		#endregion

		#region PROPERTIES

		public static IAdapter PrimaryAdapter
		{
			get
			{
				// An empty list yields null rather than an exception.
				if (m_Adapters.Count > 0)
				{
					return m_Adapters[0];
				}

				return null;
			}
		}

		#endregion

		#region CONSTRUCTORS

		static Main()
		{
			m_Adapters = new List<IAdapter>();

			DisableDraw = false;
			MaxQuadsPerDrawCall = 16384;
			StreamingVertexBufferSize = 2097152;
			StreamingIndexBufferSize = 40960;

			m_Adapters.Add(new OpenGLES2.Android.Adapter());
		}

		#endregion

		#region METHODS

		public static uint ConvertColor(Vector4 color)
		{
			// Each channel in the range 0 to 1 scales to 0 to 255 and the cast truncates, so 0.5
			// gives 127; values are not clamped.
			byte R = (byte)(color.X * 255.0f);
			byte G = (byte)(color.Y * 255.0f);
			byte B = (byte)(color.Z * 255.0f);
			byte A = (byte)(color.W * 255.0f);

			// Packs R into the lowest byte and A into the highest, so opaque red (1, 0, 0, 1)
			// becomes 0xFF0000FF.
			return (uint)(R | (G << 8) | (B << 16) | (A << 24));
		}

		#endregion

		#region MergerCustomReset

		public static void Reset()
		{
			StreamingIndexBufferSize = 0;
			StreamingVertexBufferSize = 0;
			MaxQuadsPerDrawCall = 0;
			DisableDraw = false;
			m_Adapters = null;
		}

		public static void CookieResetPreDocument()
		{
			m_Adapters = new List<IAdapter>();
			DisableDraw = false;
			MaxQuadsPerDrawCall = 16384;
			StreamingVertexBufferSize = 2097152;
			StreamingIndexBufferSize = 40960;

			m_Adapters.Add(new OpenGLES2.Android.Adapter());
		}
		#endregion


		#region MergerBackEndCustomAction

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			Frontend.VersionManager.ResetCounter++;
		}
		#endregion
	}
}
