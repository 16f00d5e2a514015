/*
 * Information HUD using the NuclearPowerPlantHUD layout. The base controller picks it for nuclear
 * power plants in the own player's base, checking them before resource buildings.
 */
using SyraLin.Math;
using SyraLin.Util;

using Magma.NUI;
using Magma.NUI.Proxy;

using GameState;

using Frontend.View;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Shared;

namespace Frontend.UI.Windows.Base {
	public class NuclearPowerPlantHUD : BaseEntityInformationHUD {
		public NuclearPowerPlantHUD(UI _ui, VisObject visObject, Vector3 _offset, string _sPostfix)
		: base(_ui, "GUI/HUDs/NuclearPowerPlantHUD.raw.nui", visObject, _offset, _sPostfix) {
		}

		public override void Dispose() {
			base.Dispose();
		}

		/// <summary>
		/// Registers the same layout path with the tracker.
		/// </summary>
		public new static void PreloadElements(PreloadTracker _tracker) {
			AddTemplate(_tracker, "GUI/HUDs/NuclearPowerPlantHUD.raw.nui", true);
		}
	}
}
