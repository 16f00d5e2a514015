using Frontend.Data;
using Frontend.UI;
using Frontend;
using Frontend.View;

using SyraLin.Localization;
using SyraLin.Util;
using System;
using Frontend.Achievements;
using SyraLin.Network;

using Magma.NUI;


namespace Frontend.UI.Windows
{
	public partial class CheatWindow : Window<MainUI>
	{
		/// <summary>
		/// Tabs of the developer test panel, in display order; the values are only tab identifiers,
		/// so reordering changes which tab each index selects.
		/// </summary>
		public enum ETab
        {
            Resources,
            SceneData,
			Misc,
			Progress,
			Info,
			Camera,
			Events,
			Movie,
			Flags,
		}

		/// <summary>
		/// Holder of CheatWindow's cached delegates for VersionManager; nothing is kept in source form.
		/// </summary>
		internal static class StaticStateC
		{
			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
			}
		}

		/// <summary>
		/// Holder of CheatWindow's cached delegates for VersionManager; nothing is kept in source form.
		/// </summary>
		internal static class StaticStateB
		{
			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
			}
		}

		/// <summary>
		/// Holder of CheatWindow's cached delegates for VersionManager; nothing is kept in source form.
		/// </summary>
		internal static class StaticStateA
		{
			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
			}
		}
	}
}
