/*
 * Highlights one grid cell for a guided achievement. The constructor opens a UI guide-distance
 * marker at the cell's world position. It registers as a listener on the global or the regular
 * cell grid, depending on the FTUE camp flag. It also turns off visibility control on the cell's
 * entity so that entity stays drawn. Becoming visible spawns a highlight effect, and the cell
 * callbacks keep the held entity current and force achievement updates. Dispose undoes each of
 * these steps before base.Dispose clears View.
 */
using Frontend.Achievements;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View.Region.VisEntities;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Region.Markers {
  public class AchievementGuideMarker : Marker, ICellListener {
    //=== Events ===//
    private event Changed CellRemoved;

    //=== Members ===//
    private VisEffect m_Effect;

    private Vector3 m_PositionWorld;
    private VisEntity m_VisEntity;

    MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType m_eWEHighlightType;

    public AchievementGuideMarker( RegionView _regionView, IntVector2 _gridPosition, MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType _eWEHighlightType ) : base( _regionView, EMarkerType.AchievementGuide, _gridPosition ) {
      m_eWEHighlightType = _eWEHighlightType;

      m_PositionWorld = View.ConvertGridPositionToWorldPosition( PositionGrid );

      View.UI.OpenOrCreateGuideDistanceMarker( m_PositionWorld );

      Cell cell = null;
      if ( DataManager.OwnPlayer.FTUEShowRegionCamps() == false ) {
        cell = View.GetGlobalCellAtGridPosition( PositionGrid );
        View.AddGlobalCellListener( _gridPosition, this );
      }
      else {
        cell = View.GetCellAtGridPosition( PositionGrid );
        View.AddCellListener( _gridPosition, this );
      }

      if ( cell != null && cell.VisEntity != null ) {
        cell.VisEntity.SetVisibilityControlEnabled( false );

        m_VisEntity = cell.VisEntity;
      }
    }

    public override void Dispose() {
      if ( m_Effect != null ) {
        m_Effect.Dispose();
        m_Effect = null;
      }

      if ( m_VisEntity != null ) {
        m_VisEntity.SetVisibilityControlEnabled( true );

        m_VisEntity = null;
      }

      View.UI.CloseGuideDistanceMarker( m_PositionWorld );

      // Removal is attempted on both listener sets because the constructor's choice of grid is not
      // stored.
      View.RemoveCellListener( this.PositionGrid, this );
      View.RemoveGlobalCellListener( PositionGrid, this );

      base.Dispose();
    }

    public override void Activate() {
      View.UI.OpenOrCreateGuideDistanceMarker( m_PositionWorld );
    }

    public override void Deactivate() {
      View.UI.CloseGuideDistanceMarker( m_PositionWorld );
    }

    public override bool IsVisible {
      get {
        return base.IsVisible;
      }
      set {
        base.IsVisible = value;

        if ( IsVisible ) {
          // CallToAction highlights play the perform phase, and every other highlight type plays
          // the prepare phase.
          uint phase = CRCs.Effect.PhasePrepare;
          if ( m_eWEHighlightType == MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType.CallToAction ) {
            phase = CRCs.Effect.PhasePerform;
          }

          string effect = GameStaticData.MDMain.Instance.Region.Effects.GuidedAchievementHighlight;
          // The own-base effect variant is chosen when this cell equals the player's primary base
          // position.
          if ( this.PositionGrid == new IntVector2( DataManager.OwnPrimaryBase.Position ) ) {
            effect = GameStaticData.MDMain.Instance.Region.Effects.GuidedAchievementHighlightOwnBase;
          }

          m_Effect = new VisEffect( View.Scene, View.SoundScene, effect, m_PositionWorld, 330000, false, false );
          m_Effect.SchedulePhase( phase, int.MaxValue, 0.0f, 0.0f, null );
        }
        else {
          if ( m_Effect != null ) {
            m_Effect.Dispose();
            m_Effect = null;
          }

          var positionWorld = View.ConvertGridPositionToWorldPosition( this.PositionGrid );
        }
      }
    }

    void ICellListener.CellAdded( Cell _cell ) {
      // Verify if we have a visbase
      if( m_VisEntity == null && _cell != null && _cell.VisEntity != null) {
        _cell.VisEntity.SetVisibilityControlEnabled( false );

        m_VisEntity = _cell.VisEntity;
      }
    }

    void ICellListener.CellRemoved( Cell _cell ) {
      // Raises the private CellRemoved event first. An achievement refresh is forced only for
      // cells in a visible sector.
      if ( CellRemoved != null ) {
        CellRemoved();
      }

      if ( View.IsCellInVisibleSector( _cell ) ) {
        AchievementController.Instance.UpdateCurrentAchievement( bForceUpdate: true );
      }

      // The held entity is forgotten when it belonged to the removed cell, so Dispose won't
      // re-enable control on it.
      if ( _cell.VisEntity == m_VisEntity ) {
        m_VisEntity = null;
      }
    }

    void ICellListener.CellOwnerChanged( Cell _cell ) {
      // Any owner change forces a refresh, whether or not the cell lies in a visible sector.
      AchievementController.Instance.UpdateCurrentAchievement( bForceUpdate: true );
    }
  }
}
