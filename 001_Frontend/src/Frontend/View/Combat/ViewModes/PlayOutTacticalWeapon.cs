/*
 * View mode for placing a tactical weapon on the combat map. Placement starts in normal mode. Free
 * mode is entered either by dragging out of the unit bar (SetIsDragging) or by holding the pointer
 * still for over 0.3 s (ChangePlayOutFreeModeActive), and it shows a drop effect that follows the
 * pointer. PlaceTacticalWeapon converts the pointer to tile coordinates, sends the play-out to the
 * combat controller and returns to normal mode. Dispose and SetIsDragging(false) tear down the
 * drop effect and any panning driver.
 */
using Frontend.Data;
using Frontend.View.Combat.Effects;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Input;
using SyraLin.Sound;

namespace Frontend.View.Combat.ViewModes
{
	public class PlayOutTacticalWeapon : PlayOutModeBaseClass
	{
		#region Attributes
		
		/// <summary>
		/// Preview that follows the pointer in free mode; null otherwise, and while the pointer is
		/// over the unit bar window.
		/// </summary>
		private TacticalWeaponDropEffect m_DropEffect;
		
		#endregion Attributes
		
		
		#region Methods
		
		public PlayOutTacticalWeapon() : base(EModeType.PlayOutTacticalWeapon)
		{
		}

		public override void Init(CombatView _view)
		{
			base.Init(_view);
		}
		
		public override bool Move(Event _e)
		{
			const int Magnitude = 1;
			Vector2 vCurrentPos = new Vector2(_e.X, _e.Y);
			// Moves of 1 pixel or less are not registered, so small jitter doesn't count as
			// movement.
			if (Vector2.Distance(m_LastRegisteredInputPos, vCurrentPos) > Magnitude)
			{
				RegisterMove(vCurrentPos);
			}
			
			//if true, send event to NUI
			bool bSendToNUI = false;
			switch (m_ePlacementMode) {
				case EPlacementMode.NormalMode:
					// In normal mode, events go to NUI only while pressed and within 15 pixels of
					// the press point; in free mode they always go.
					if (m_bDown && Vector2.Distance(m_DownInputPos, vCurrentPos) < 15f) {
						bSendToNUI = true;
					}
					break;
				case EPlacementMode.FreeMode:
					HandleFreeModeMove(vCurrentPos);
					bSendToNUI = true;
					if (m_eFreeModeInitiator == EFreeModeInitiator.GameWorldLongTap) {
						View.UI.SetUnitBarDragInWindow(false);
					}
					break;
			}
			
			return bSendToNUI;
		}
		
		public override void Dispose()
		{
			m_ePlacementMode = EPlacementMode.None;
			m_eFreeModeInitiator = EFreeModeInitiator.None;
			
			if( m_DropEffect != null )
			{
				m_DropEffect.Dispose();
				m_DropEffect = null;
			}
			
			if (m_CameraDriverPanning != null)
			{
				m_CameraDriverPanning.Stop();
				m_CameraDriverPanning = null;
			}
				
			base.Dispose();
		}
		
		/// <summary>
		/// Passing true switches to free mode started from the unit bar, with a fresh drop effect.
		/// Passing false returns to normal mode and drops both the effect and the panning driver.
		/// </summary>
		public override void SetIsDragging(bool _bIsDragging)
		{
			if (_bIsDragging) {
				m_ePlacementMode = EPlacementMode.FreeMode;
				m_eFreeModeInitiator = EFreeModeInitiator.UnitBarDragOut;
				if (m_DropEffect != null) {
					m_DropEffect.Dispose();
				}
				m_DropEffect = new TacticalWeaponDropEffect(View, (ETacticalWeapon)m_iItemId);
				m_bDown = true;
			} else {
				m_ePlacementMode = EPlacementMode.NormalMode;
				m_eFreeModeInitiator = EFreeModeInitiator.None;
				m_bDown = false;
				if (m_DropEffect != null) {
					m_DropEffect.Dispose();
					m_DropEffect = null;
				}
				if (m_CameraDriverPanning != null) {
					m_CameraDriverPanning.Stop();
					m_CameraDriverPanning = null;
				}
			}
		}
		
		public virtual void ChangePlayOutFreeModeActive(float _fDeltaTime)
		{
			// Long press: still in normal mode, pressed, and no registered movement for over 0.3 s
			// of scene time.
			if( m_ePlacementMode == EPlacementMode.NormalMode && m_bDown && View.Scene.Timer.Time - m_fTimeLastRegisteredMovementEvent > 0.3f)
			{
				m_ePlacementMode = EPlacementMode.FreeMode;
				m_eFreeModeInitiator = EFreeModeInitiator.GameWorldLongTap;
				if (m_DropEffect != null) {
					m_DropEffect.Dispose();
				}
				m_DropEffect = new TacticalWeaponDropEffect(View, (ETacticalWeapon)m_iItemId);
				m_DropEffect.Move(InputPos);
				
				View.UI.OnChangePlayOutFreeModeActive( true );
			}
		}
		
		public virtual void PlaceTacticalWeapon( Vector2 _inputPos )
		{
			GameState.IPlayer player = DataManager.OwnPlayer;
			if( player == null ) return;
			
			m_bDown = false;
			
			Ray ray = View.GetScreenToWorldRay( _inputPos.X, _inputPos.Y, false );
			
			Vector3 worldPos = View.GetWorldPositionFromRay( ray, 0.0f );
			
			// Tile coordinates are the world position divided by grid size, with Z negated when
			// sent; for example, world (12, 0, -8) at grid 4 gives tile (3, 2).
			Vector3 tilePos = worldPos/View.GridResolution;
			
			CombatController combatCon = View.CombatController;
			if( combatCon != null )
			{
				combatCon.PlayOutTacticalWeapon( player.PlayerId, m_iItemId, tilePos.X, -tilePos.Z );
				
				View.UI.PlayTacticalWeaponPointsGainEffect();
				
				if( m_ePlacementMode == EPlacementMode.FreeMode )
				{
					View.UI.OnChangePlayOutFreeModeActive( false );
					if( m_DropEffect != null )
					{
						// The free-mode preview is asked to fade out with 3.0, and this mode drops
						// its reference.
						m_DropEffect.FadeOut( 3.0f );
						m_DropEffect = null;
					}
				}
				
				if( m_ePlacementMode == EPlacementMode.NormalMode )
				{
					// Normal-mode placement plays the play-out effect at the world point instead.
					TacticlaWeaponPlayOutEffect effect = new TacticlaWeaponPlayOutEffect( View );
					effect.Play( worldPos, (ETacticalWeapon)m_iItemId );
				}
				
				m_ePlacementMode = EPlacementMode.NormalMode;
				m_eFreeModeInitiator = EFreeModeInitiator.None;
				
				View.UI.SetUnitBarDragInWindow( false );
				
				if (m_CameraDriverPanning != null)
				{
					m_CameraDriverPanning.Stop();
					m_CameraDriverPanning = null;
				}
			}
		}
		
		public virtual void HandleFreeModeMove( Vector2 _inputPos )
		{
			CheckAutoScroll( _inputPos );
			
			// Over the unit bar drag window the preview is removed; it is created again on the
			// next move outside that window.
			if( View.UI.GetUnitBarDragInWindow() )
			{
				if( m_DropEffect != null )
				{
					m_DropEffect.Dispose();
					m_DropEffect = null;
				}
				return;
			}
			
			if( m_DropEffect == null )
			{
				m_DropEffect = new TacticalWeaponDropEffect( View, (ETacticalWeapon)m_iItemId );
			}
			
			m_DropEffect.Move( _inputPos );
		}
		#endregion Methods
	}
}
