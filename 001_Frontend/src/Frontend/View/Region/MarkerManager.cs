/*
 * Keeps the region view's markers in one list and drives them by sector visibility. AddMarker sets
 * a marker's first visibility from whether its grid position lies in a visible sector, and
 * AddSector and RemoveSector then flip visibility as sectors come and go. The two frame hooks
 * reach only visible markers. The manager owns what it holds: Clear and RemoveMarker dispose the
 * markers they drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.View.Region.Markers;
using SyraLin.Math;

namespace Frontend.View.Region {
  public class MarkerManager {
    //=== Attributes ===//
    private RegionView m_View;
    private readonly List<Marker> m_Marker = new List<Marker>();

    public MarkerManager( RegionView _view ) {
      m_View = _view;
    }

    public void Clear() {
      foreach ( var m in m_Marker ) {
        m.Dispose();
      }
      m_Marker.Clear();
    }

    public void Activate() {
      var visibleSectors = m_View.VisibleSectors;
      foreach ( var sector in visibleSectors ) {
        foreach ( var m in m_Marker ) {
          // A marker is activated once for each visible sector entry whose key equals its own
          // sector id, while Deactivate below reaches every marker regardless of sector.
          if ( m_View.GetSectorIdFromGridPosition( m.PositionGrid ) == sector.Key ) {
            m.Activate();
          }
        }
      }
    }

    public void Deactivate() {
      foreach ( var m in m_Marker ) {
        m.Deactivate();
      }
    }

    public void AddMarker( Marker _marker ) {
      m_Marker.Add( _marker );
      _marker.IsVisible = m_View.IsGridPositionInVisibleSector( _marker.PositionGrid );
    }

    public void RemoveMarker( Marker _marker ) {
      // Disposal happens only when the marker was actually in the list, so removing the same
      // marker twice disposes it once.
      if ( m_Marker.Remove( _marker ) ) {
        _marker.Dispose();
      }
    }

    public System.Collections.Generic.IEnumerable<T> GetAllMarkerByType<T> ( EMarkerType _type ) where T : Marker {
      // Markers of the requested type whose class is not T come back as null, and ToList copies
      // the result so callers may add or remove markers while iterating.
      return m_Marker.Where( m => m.Type == _type ).Select( m => m as T ).ToList();
    }

    public System.Collections.Generic.IEnumerable<Marker> GetMarkerAtGirdPositionByType( IntVector2 _positionGrid, EMarkerType _type ) {
      // The marker types are single values, not flags, so only markers of exactly this type match.
      return m_Marker.Where( m => m.PositionGrid == _positionGrid && m.Type == _type ).ToList();
    }

    public System.Collections.Generic.IEnumerable<T> GetMarkerAtGirdPositionByType<T> ( IntVector2 _positionGrid, EMarkerType _type ) where T : Marker {
      return m_Marker.Where( m => m.PositionGrid == _positionGrid && m.Type == _type ).Select( m => m as T ).ToList();
    }

    public void AddSector( int _sectorId ) {
      foreach ( var m in m_Marker ) {
        // Only markers whose visibility actually flips are assigned, which matters because some
        // IsVisible overrides act on every assignment.
        if ( m.IsVisible == false && m_View.GetSectorIdFromGridPosition( m.PositionGrid ) == _sectorId ) {
          m.IsVisible = true;
        }
      }
    }

    public void RemoveSector( int _sectorId ) {
      foreach ( var m in m_Marker ) {
        if ( m.IsVisible == true && m_View.GetSectorIdFromGridPosition( m.PositionGrid ) == _sectorId ) {
          m.IsVisible = false;
        }
      }
    }

    public void OnNextFrame( float _deltaTime ) {
      // Iterating from the end means a marker can remove itself during its update, as the nuke
      // impact marker does through RemoveMarker, without shifting the indices still to be visited.
      for ( int i = m_Marker.Count - 1; i >= 0; i-- ) {
        if ( m_Marker[i].IsVisible ) {
          m_Marker[i].OnNextFrame( _deltaTime );
        }
      }
    }

    public void OnUIUpdateTick() {
      for ( int i = m_Marker.Count - 1; i >= 0; i-- ) {
        if ( m_Marker[i].IsVisible ) {
          m_Marker[i].OnUIUpdateTick();
        }
      }
    }

  }
}
