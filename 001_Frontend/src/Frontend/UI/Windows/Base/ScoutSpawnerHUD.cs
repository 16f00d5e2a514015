/*
 * Information HUD using the ScoutSpawnerHUD layout. The base controller uses it for spawners
 * outside the own player's base and for terrain objects, placed one grid height above them.
 */
using SyraLin.Math;
using SyraLin.Util;

using Magma.NUI;
using Magma.NUI.Proxy;

using GameState;

using Frontend.View;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Shared;

namespace Frontend.UI.Windows.Base
{
	public class ScoutSpawnerHUD : BaseEntityInformationHUD
	{
		public ScoutSpawnerHUD(UI _ui, VisObject visObject, Vector3 _offset, string _sPostfix)
		: base(_ui, "GUI/HUDs/ScoutSpawnerHUD.raw.nui", visObject, _offset, _sPostfix)
		{
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// Registers the layout path the constructor loads with the tracker.
		/// </summary>
		public new static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/HUDs/ScoutSpawnerHUD.raw.nui", true);
		}
	}
}
