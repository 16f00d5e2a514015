/*
 * Places a consumable item's unit on the combat terrain when the pointer is released, reusing the
 * play-out flow it inherits. UpdateUnitType finds the unit type the item places from the item's
 * static data. HandleItemPlacement turns the release position into a grid cell and validates it.
 * It then triggers the item through the combat controller and leaves the placement state back in
 * normal mode.
 */
using System;
using SyraLin.Math;
using Frontend.Data;
using SyraLin.Input;
using Frontend.View.Combat.Effects;




namespace Frontend.View.Combat.ViewModes
{
    class PlayOutConsumableItem : PlayOutUnit
    {
        public PlayOutConsumableItem()
            : base(EModeType.PlayOutConsumableItem)
        {
        }

        
        public override void HandleItemPlacement( Vector2 _inputPos )
        {
			// Without an own player nothing is placed and no mode state is reset.
			if(Frontend.Data.DataManager.OwnPlayer==null)
			{
				return;
			}
			
			m_bDown = false;

			Ray ray = View.GetScreenToWorldRay(_inputPos, false);

			Vector3 v3WorldPos = View.GetWorldPositionFromRay(ray, 0);
	        // The hit position is divided by the grid resolution to get grid units. Only X is
	        // truncated and clamped to the terrain's columns; Z stays fractional and is negated to
	        // form the row.
	        Vector3 v3PositionOnTerrain = v3WorldPos / View.GridResolution;
			v3PositionOnTerrain.X = (int)v3PositionOnTerrain.X;
			v3PositionOnTerrain.X = MathTools.Clamp<float>(v3PositionOnTerrain.X ,View.BaseOffset.X , View.BaseOffset.X + View.TerrainSize.X -1); 
						
			CombatController combatController = View.CombatController;
			float fNewHeight;
			SimulationShared.Combat.BlockedArea[] blockedAreas;

			bool bPlacementOk = combatController.CanPlaceUnit(m_eUnitType, (int)v3PositionOnTerrain.X, -v3PositionOnTerrain.Z, out fNewHeight, out blockedAreas);
			
			// A refused cell is still accepted when a positive height is reported close enough to
			// the requested row, e.g. row 5, reported 7, MaxUnitPlayoutOffset 2 gives |7 - 5| = 2,
			// so placement succeeds at row 7.
			bPlacementOk = bPlacementOk || ( fNewHeight > 0 && Math.Abs( fNewHeight - (-v3PositionOnTerrain.Z) ) <= GameStaticData.MDMain.Instance.Combat.MaxUnitPlayoutOffset);
			
			if( fNewHeight > 0 )
			{
				// A positive reported height replaces the row, so the effect and the item both use
				// the adjusted cell.
				v3PositionOnTerrain.Z = -fNewHeight;
			}
			
			if( bPlacementOk == true )
			{
				// The 0.5 / -0.5 offset centres the effect in the cell before converting back to
				// world units.
				View.AddViewEffect(new UnitPlayOutEffect(View, (v3PositionOnTerrain + new Vector3(0.5f, 0f, -0.5f)) * View.GridResolution), 0f);
				
				combatController.UseItem(DataManager.OwnPlayer.PlayerId, (short)m_iItemId, (int)v3PositionOnTerrain.X, -v3PositionOnTerrain.Z);

                // A successful use ends consumable placement in the view. A failure keeps the mode
                // active and shows the invalid marker only in normal mode.
                View.StopConsumableItemPlacement();
			}
			else if(m_ePlacementMode == EPlacementMode.NormalMode)
			{
				View.AddViewEffect(new UnitPlayOutInvalidEffect(View, (v3PositionOnTerrain + new Vector3(0.5f, 0f, -0.5f)) * View.GridResolution), 0f);
			}
			
			// Whatever the outcome, free mode is closed and the drop marker released. The mode is
			// reset to normal and any edge scrolling stops.
			switch( m_ePlacementMode )
			{                
				case EPlacementMode.FreeMode:
					View.UI.OnChangePlayOutFreeModeActive(false);

					if( m_FreeModeEffect != null ) 
					{
						m_FreeModeEffect.Dispose();
						m_FreeModeEffect = null;
					}
					break;
			}

			m_ePlacementMode = EPlacementMode.NormalMode;
			m_eFreeModeInitiator = EFreeModeInitiator.None;

			View.UI.SetUnitBarDragInWindow(false);
			
			if(m_CameraDriverPanning != null)
			{
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
		}


        public void UpdateUnitType()
        {
            // Reads m_iItemId, so ItemId must be set first. Only the first unit-placement effect
            // counts; if the item has none, m_eUnitType keeps its previous value.
            GameStaticData.MDItem mDItem = GameStaticData.MDMain.Instance.Items.GetById(m_iItemId);

            foreach (GameStaticData.MDItemEffectBase effect in mDItem.Effects)
            {
                if (effect.ItemEffect == GameStaticData.EItemEffect.CombatUnitPlacement)
                {
                    GameStaticData.MDItemEffectCombatUnitPlacement MDEffectUnitPlacement = (GameStaticData.MDItemEffectCombatUnitPlacement)effect;
                    
                    m_eUnitType = MDEffectUnitPlacement.UnitType;
                    break;
                }
            }
        }
    }
}
