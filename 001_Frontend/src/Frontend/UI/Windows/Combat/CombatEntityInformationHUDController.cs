/*
 * Shows information HUDs above combat units and unit formations, and ignores all other visual
 * objects. ShowEntityHUD reopens an existing HUD from the shared m_dEntityInformationHUDs map, or
 * calls CreateEntityHUD when none exists. CreateEntityHUD builds and stores a HUD, then calls
 * ShowEntityHUD again so the new entry is opened through the same path.
 */
using SyraLin.Math;

using Frontend.UI.Windows.Shared;
using Frontend.View;
using Frontend.View.Combat.VisEntities;
using Frontend.Data;

using SyraLin.Util;

namespace Frontend.UI.Windows.Combat
{
	public class CombatEntityInformationHUDController : EntityInformationHUDController<CombatUI>
	{
		public CombatEntityInformationHUDController(CombatUI _ui) : base(_ui)
		{
		}

		protected override void ShowEntityHUD(VisObject _visObject)
		{
			if (_visObject is VisUnit || _visObject is VisUnitFormation)
			{
				if (m_dEntityInformationHUDs.ContainsKey(_visObject))
				{
					IEntityInformationHUD hud = m_dEntityInformationHUDs[_visObject];

					if (!hud.IsOpen)
					{
						// The flag passed to Open is true only when the player's own main base is
						// the base currently in view.
						hud.Open(DataManager.OwnPlayer.MainBase == m_UI.View.CurrentBaseId);
					}
				}
				else
				{
					CreateEntityHUD(_visObject);
				}
			}
		}

		protected override void CreateEntityHUD(VisObject _visObject)
		{
			if (_visObject is VisUnit)
			{
				VisUnit visObject = _visObject as VisUnit;
				
				// The HUD is offset upward by 0.7 of the grid resolution's Y value and labelled
				// with the unit's scene id as text.
				m_dEntityInformationHUDs.Add(_visObject, new CombatEntityInformationHUD(m_UI, visObject, new Vector3(0.0f, m_UI.View.GridResolution.Y * 0.7f, 0.0f),
					visObject.CombatEntity.SceneId.ToString()));

				// The recursion ends here, because the entry now exists and ShowEntityHUD takes
				// its reopen branch.
				ShowEntityHUD(_visObject);
			}
			else if (_visObject is VisUnitFormation)
			{
				VisUnitFormation visObject = _visObject as VisUnitFormation;
				
				m_dEntityInformationHUDs.Add(_visObject, new CombatEntityInformationHUD(m_UI, visObject, new Vector3(0.0f, m_UI.View.GridResolution.Y * 0.7f, 0.0f),
					visObject.CombatEntity.SceneId.ToString()));

				ShowEntityHUD(_visObject);
			}
		}
    }
}
