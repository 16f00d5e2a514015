/*
 * Drives dragging a unit from the unit bar, or long-pressing in the world, and dropping it onto
 * the combat grid. Move tracks the pointer and, in free mode, forwards to HandleFreeModeMove,
 * which edge-scrolls and shows or hides a drop marker that follows the pointer. OnNextFrameBase
 * turns a press held still for more than 0.3 seconds into free mode, and SetIsDragging switches
 * free mode on or off for a drag from the unit bar. On release, HandleItemPlacement validates the
 * cell, plays the unit out and resets the placement state.
 */
using System;
using Frontend.Data;
using SyraLin.Math;
using SyraLin.Input;
using GameStaticData;
using Frontend.View.Combat;
using Frontend.View.Combat.ViewModes;
using Frontend.View.Combat.Effects;

namespace Frontend.View.Combat.ViewModes
{
	public class PlayOutUnit : PlayOutModeBaseClass
	{
		/// <summary>
		/// Drop marker shown during free mode. It is disposed while the pointer is inside the unit
		/// bar window and whenever placement state is reset.
		/// </summary>
		protected UnitDropEffect	m_FreeModeEffect;
		protected EUnitType m_eUnitType;

		public PlayOutUnit(EModeType _eModeType)
			: base(_eModeType)
		{
		}
		
		public override void Init(CombatView _view)
		{
			base.Init(_view);
		}
		
		public override bool Move( Event _e )
		{
			Vector2 newPos = new Vector2( _e.X, _e.Y );
			// Moves of one pixel or less are not registered, so small jitter does not restart the
			// long-press timer.
			if( Vector2.Distance( m_LastRegisteredInputPos, newPos ) > 1 ) {
				RegisterMove( newPos );
			}

			bool bProceed = false;

			switch( m_ePlacementMode )
			{
				case EPlacementMode.NormalMode:
					// In normal mode a move counts only while pressed and within 15 pixels of the
					// press point; the method returns true in these cases and in free mode, false
					// otherwise.
					if( m_bDown && Vector2.Distance( m_DownInputPos, newPos ) < 15 ) {
						bProceed = true;
					}
					break;

				case EPlacementMode.FreeMode:
					HandleFreeModeMove( newPos );
					bProceed = true;

					// A long press started in the world forces the unit bar's drag-in flag off, so
					// the next move treats the pointer as outside the bar.
					if( m_eFreeModeInitiator == EFreeModeInitiator.GameWorldLongTap) {
						View.UI.SetUnitBarDragInWindow(false);
					}
					break;
			}

			return bProceed;
		}

		public override void Dispose()
		{
			// Mode None keeps OnNextFrameBase from entering free mode after disposal.
			m_ePlacementMode = EPlacementMode.None;
			m_eFreeModeInitiator = EFreeModeInitiator.None;

			if( m_FreeModeEffect != null ) {
				m_FreeModeEffect.Dispose();
				m_FreeModeEffect = null;
			}

			if(m_CameraDriverPanning != null) {
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}

			base.Dispose();
		}

		/// <summary>
		/// Same grid conversion as the consumable mode, but CanPlaceUnit receives the item id and
		/// the unit is played out through PlayOutUnit. This mode is not stopped afterwards; only
		/// its state is reset.
		/// </summary>
		public override void HandleItemPlacement( Vector2 _inputPos )
		{
			if(Frontend.Data.DataManager.OwnPlayer==null)
			{
				return;
			}
			
			m_bDown = false;

			Ray ray = View.GetScreenToWorldRay(_inputPos, false);

			Vector3 v3WorldPos = View.GetWorldPositionFromRay(ray, 0);
	        Vector3 v3PositionOnTerrain = v3WorldPos / View.GridResolution;
			v3PositionOnTerrain.X = (int)v3PositionOnTerrain.X;
			v3PositionOnTerrain.X = MathTools.Clamp<float>(v3PositionOnTerrain.X ,View.BaseOffset.X , View.BaseOffset.X + View.TerrainSize.X -1); 
						
			CombatController combatController = View.CombatController;
			float fNewHeight;
			SimulationShared.Combat.BlockedArea[] blockedAreas;
			bool bPlacementOk = combatController.CanPlaceUnit( m_iItemId ,(int)v3PositionOnTerrain.X , -v3PositionOnTerrain.Z, out fNewHeight , out blockedAreas);
			
			// A refused cell is still accepted when the reported height is positive and within
			// MaxUnitPlayoutOffset rows of the requested one; the unit then goes to that height.
			bPlacementOk = bPlacementOk || ( fNewHeight > 0 && Math.Abs( fNewHeight - (-v3PositionOnTerrain.Z) ) <= GameStaticData.MDMain.Instance.Combat.MaxUnitPlayoutOffset);
			
			if( fNewHeight > 0 )
			{
				v3PositionOnTerrain.Z = -fNewHeight;
			}
			
			if( bPlacementOk == true )
			{
				View.AddViewEffect(new UnitPlayOutEffect(View, (v3PositionOnTerrain + new Vector3(0.5f, 0f, -0.5f)) * View.GridResolution), 0f);
				
				combatController.PlayOutUnit(DataManager.OwnPlayer.PlayerId, m_iItemId, (int)v3PositionOnTerrain.X, -v3PositionOnTerrain.Z);
			}
			else if(m_ePlacementMode == EPlacementMode.NormalMode)
			{
				View.AddViewEffect(new UnitPlayOutInvalidEffect(View, (v3PositionOnTerrain + new Vector3(0.5f, 0f, -0.5f)) * View.GridResolution), 0f);
			}
			
			// Records an analytics event naming how the drop was made, whether or not placement
			// succeeded: drag from the bar, drag after a long press, or a normal tap.
			switch( m_ePlacementMode )
			{
				case EPlacementMode.FreeMode:
					View.UI.OnChangePlayOutFreeModeActive(false);

					if( m_FreeModeEffect != null )
					{
						m_FreeModeEffect.Dispose();
						m_FreeModeEffect = null;
					}

					if ( m_eFreeModeInitiator == EFreeModeInitiator.GameWorldLongTap ) {
						DataManager.GenerateBIEvent ( "misc_metrics", "user_behaviour", "combat_playout", "Drag&DropLongTouch" );
					}
					else {
						DataManager.GenerateBIEvent ( "misc_metrics", "user_behaviour", "combat_playout", "Drag&Drop" );
					}
					break;

				case EPlacementMode.NormalMode:
					DataManager.GenerateBIEvent ( "misc_metrics", "user_behaviour", "combat_playout", "Normal" );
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

		/// <summary>
		/// While the pointer is over the unit bar window the marker is removed; outside it the
		/// marker is created on demand and follows the pointer.
		/// </summary>
		public override void HandleFreeModeMove(Vector2 _inputPos)
		{
			CheckAutoScroll(_inputPos);
			
			if(View.UI.GetUnitBarDragInWindow())
			{
				if(m_FreeModeEffect != null)
				{
					m_FreeModeEffect.Dispose();
					m_FreeModeEffect = null;
				}	
			}
			else
			{
				if(m_FreeModeEffect == null)
				{
					m_FreeModeEffect = new UnitDropEffect(View, m_eUnitType);
				}							
	
				m_FreeModeEffect.Move( _inputPos );
			}			
		}

		/// <summary>
		/// True enters free mode as a drag out of the unit bar and marks the pointer as pressed.
		/// False returns to normal mode and releases the marker and any edge scrolling.
		/// </summary>
		public override void SetIsDragging(bool _bIsDragging)
		{
			if( _bIsDragging ) 
			{
				m_ePlacementMode = EPlacementMode.FreeMode;
				m_eFreeModeInitiator = EFreeModeInitiator.UnitBarDragOut;
				m_bDown = true;
				m_FreeModeEffect = new UnitDropEffect( View, m_eUnitType );
			}
			else 
			{
				m_ePlacementMode = EPlacementMode.NormalMode;
				m_eFreeModeInitiator = EFreeModeInitiator.None;
				
				m_bDown = false;
				
				if(m_FreeModeEffect != null)
				{
					m_FreeModeEffect.Dispose();
					m_FreeModeEffect = null;
				}

				if(m_CameraDriverPanning != null)
				{
					m_CameraDriverPanning.Stop();
					m_CameraDriverPanning = null;
				}
			}
		}

        public virtual void OnNextFrameBase(float _fDeltaTime)
        {
			// Long press: in normal mode with the pointer down, more than 0.3 seconds since the
			// last registered move switches to free mode and places the marker at the last input
			// position. Example: pressed at time 2.0 with no move beyond one pixel, free mode
			// starts on the first frame after 2.3.
			if( m_ePlacementMode == EPlacementMode.NormalMode && m_bDown && View.Scene.Timer.Time - m_fTimeLastRegisteredMovementEvent > 0.3f )
			{
				m_ePlacementMode = EPlacementMode.FreeMode;
				m_eFreeModeInitiator = EFreeModeInitiator.GameWorldLongTap;
				
				m_FreeModeEffect = new UnitDropEffect( View, m_eUnitType );
				m_FreeModeEffect.Move(InputPos);

				// The UI is told about free mode only when a unit bar button is selected.
				if(View.UI.SelectedUnitBarButtonItemId != -1)
				{
					View.UI.OnChangePlayOutFreeModeActive(true);
				}
			}

			if( m_ePlacementMode == EPlacementMode.FreeMode )
			{
				// The marker is updated only while a play-out item is selected.
				if(View.SelectedPlayOutItemId != -1 && m_FreeModeEffect != null)
				{
					m_FreeModeEffect.Update();
				}
			}
        }
    }
}
