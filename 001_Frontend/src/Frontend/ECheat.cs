/*
 * Debug toggles that hide the UI, region markers or combat impact visuals.
 */
namespace Frontend
{
	public enum ECheat
	{
		HideUI, 
		BaseHideUpgradeMarker, 
		RegionHideUI, 
		RegionHidePlayerBases, 
		RegionHideForts, 
		RegionHideCamps, 
		RegionHidePois, 
		CombatHideImpactEffects
	}
}
