using MagmaEngine;
using Frontend.Data;
using Frontend.UI;
using Frontend.UI.Proto;
using Frontend;
using Frontend.Level;
using Frontend.View;
using Frontend.Map;

using SyraLin.Localization;
using SyraLin.Util;
using System;
using Frontend.Achievements;
using SyraLin.Network;
using SyraLin.Network.Tcp;

using Magma.NUI;
using Magma.NUI.Button;

using Frontend.Social;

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
