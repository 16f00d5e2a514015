/*
 * Shows a collect-support-reward UI marker on a grid cell and tells the UI whether that cell has a
 * vis entity. The flag is set in the constructor and refreshed by the cell callbacks. The listener
 * added there is removed in Dispose, and Activate and Deactivate just set IsVisible.
 */
using Frontend.View.Region.VisEntities;
using SyraLin.Math;
using Magma;

namespace Frontend.View.Region.Markers {
  public class SupportRewardMarker : Marker, ICellListener {
    private bool m_bNoVisEntity;

    public SupportRewardMarker( RegionView _regionView, IntVector2 _positionGird ) : base( _regionView, EMarkerType.SupportReward, _positionGird ) {
      var cell = View.GetCellAtGridPosition( _positionGird );
      m_bNoVisEntity = cell == null || cell.VisEntity == null;

      View.AddCellListener( PositionGrid, this );
    }

    public override void Dispose() {
      View.RemoveCellListener( this.PositionGrid, this );
      
      base.Dispose();
    }

    public override void Activate() {
      IsVisible = true;
    }

    public override void Deactivate() {
      IsVisible = false;
    }

    public override bool IsVisible {
      get {
        return base.IsVisible;
      }
      set {
        // There is no unchanged-value check here, so every assignment re-sends show or hide to the
        // UI.
        base.IsVisible = value;

        if ( IsVisible ) {
          View.UI.ShowCollectSupportRewardMarker( this.PositionGrid.ToInt(), NoVisEntity );
        }
        else {
          View.UI.HideCollectSupportRewardMarker( this.PositionGrid.ToInt() );
        }
      }
    }

    public bool NoVisEntity { get { return m_bNoVisEntity; } }

    #region  ICellListener
    
    public void CellAdded( Cell _cell ) {
      m_bNoVisEntity = _cell.VisEntity == null;

      // A marker already shown is sent again so the UI picks up the new entity flag.
      if (IsVisible) {
        View.UI.ShowCollectSupportRewardMarker( this.PositionGrid.ToInt(), NoVisEntity );
      }
    }

    public void CellRemoved( Cell _cell ) {
      m_bNoVisEntity = _cell.VisEntity == null;

      if ( IsVisible ) {
        View.UI.ShowCollectSupportRewardMarker( this.PositionGrid.ToInt(), NoVisEntity );
      }
    }

    public void CellOwnerChanged( Cell _cell ) {
    }

    #endregion
  }
}
