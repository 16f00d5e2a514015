/*
 * Base for region markers. It holds the view, marker type, fixed grid position and a visibility
 * flag, plus empty hooks for activation and per-frame updates. Subclasses override the IsVisible
 * setter to build or tear down visuals, and they call base.Dispose last because it clears View.
 */
using System;
using Frontend.View.Region.Markers;
using SyraLin.Draw;
using SyraLin.Draw.UI;
using SyraLin.Math;

namespace Frontend.View.Region.Markers {
  public abstract class Marker {
    //=== Events ===//
    private event Changed Disposed;

    //=== Properties ===//
    public IntVector2 PositionGrid { get { return m_PositionGrid; } }
    public EMarkerType Type {get; private set;}
    protected RegionView View {get; private set;}

    private IntVector2 m_PositionGrid;
    private bool m_bIsVisible;
    public virtual bool IsVisible {
      get {
        return m_bIsVisible;
      }
      set {
        // Assigning the current value does nothing here, but overrides still run any code of their
        // own before or after calling base.
        if ( m_bIsVisible == value ) {
          return;
        }
        m_bIsVisible = value;
      }
    }

    public Marker( RegionView _view, EMarkerType _type, IntVector2 _positionGrid ) {
      View = _view;

      Type = _type;
      m_PositionGrid = _positionGrid;
    }

    public virtual void Dispose() {
      View = null;

      if ( Disposed != null ) {
        Disposed();
      }
    }

    public virtual void Activate() { }

    public virtual void Deactivate() { }

    public virtual void OnUIUpdateTick() { }

    public virtual void OnNextFrame( float _deltaTime ) { }
  }
}
