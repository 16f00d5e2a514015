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
	}
}
