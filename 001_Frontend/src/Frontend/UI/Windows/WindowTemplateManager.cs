/*
 * Keeps process-wide static caches of loaded window templates and of NUI window entries, with
 * hooks to drop and recreate them. Both classes follow the same pattern: VersionChangeReset nulls
 * the statics, VersionChangeRestart allocates fresh empty collections, and VersionChangeInit
 * increments VersionManager.ResetCounter. Between Reset and Restart the collections are null and
 * must not be used.
 */
using SyraLin.Util;
using SyraLin.UI;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Frontend.UI.Windows
{
	public class WindowTemplateCache
	{
		public static Dictionary<string, NodeTemplate> m_Templates = new Dictionary<string, NodeTemplate>();
		public static Dictionary<string, NodeTemplate> m_TemplatesPersistent = new Dictionary<string, NodeTemplate>();

		/// <summary>
		/// Disposes each cached template's loaded node and then nulls m_Templates; the persistent
		/// dictionary is left intact, and a second call does nothing because of the null check.
		/// </summary>
		internal static void Clear()
		{
			if (m_Templates != null)
			{
				foreach (NodeTemplate template in m_Templates.Values)
				{
					template.LoadedNode.Dispose();
				}

				m_Templates = null;
			}
		}

		public static void ReleaseStatics()
		{
			m_TemplatesPersistent = null;
			m_Templates = null;
		}

		public static void ResetStatics()
		{
			m_Templates = new Dictionary<string, NodeTemplate>();
			m_TemplatesPersistent = new Dictionary<string, NodeTemplate>();
		}

		/// <summary>
		/// NoInlining and NoOptimization keep this as a real, unoptimized call instead of letting
		/// it be folded into callers.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			VersionManager.ResetCounter++;
		}

		internal static void VersionChangeReset()
		{
			ReleaseStatics();
		}

		internal static void VersionChangeRestart()
		{
			ResetStatics();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}

    internal class NuiWindowCache
    {
        /// <summary>
        /// One cached NUI window with its name and layer, plus a reference count that starts at
        /// zero.
        /// </summary>
        internal class NUIWindowEntry
        {
            public string Name;
            public Magma.NUI.Window  Window         = null;
            public EWindowLayer Layer;
            public int          ReferenceCount = 0;
        }

        public static List<NUIWindowEntry> s_NuiWindows = new List<NUIWindowEntry>();

        public static void ReleaseStatics()
        {
            s_NuiWindows = null;
        }

        public static void ResetStatics()
        {
            s_NuiWindows = new List<NUIWindowEntry>();
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }

        internal static void VersionChangeReset()
        {
            ReleaseStatics();
        }

        internal static void VersionChangeRestart()
        {
            ResetStatics();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
