/*
 * Plays a nuke launch from a base as a projectile effect rising from the source position. The grid
 * position is derived from that world position, and the launching base is identified by id.
 * Becoming visible records the scene time and creates source and target nodes. It then starts the
 * launch effect driven by GetProgress and opens the base's silo. The effect's completion callback
 * removes the marker. Hiding or disposing closes the silo and frees the effect and nodes.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.View.Region.VisEntities;
using SyraLin.Draw;
using SyraLin.Math;

namespace Frontend.View.Region.Markers {
  public class SuperWeaponNukeLaunchMarker : Marker {
    //=== Members ===//
    private float m_StartTime;
    private float m_TimeOffset;
    private long m_BaseId;

    private Vector3 m_SourcePosition;

    private VisEffect m_Projectile;
    private Node m_SourceNode;
    private Node m_TargetNode;
    private long m_LaunchStep;
    public long BaseId { get { return m_BaseId; } }
    public long LaunchStep { get { return m_LaunchStep; } }

    public SuperWeaponNukeLaunchMarker( RegionView _view, long _baseId, long _launchStep, Vector3 _sourcePosition ) : base( _view, EMarkerType.SuperWeaponNukeLaunch, _view.ConvertToGridPosition( _sourcePosition ) ) {
      m_BaseId = _baseId;
      m_LaunchStep = _launchStep;
      m_SourcePosition = _sourcePosition;
    }

    public override void Dispose() {
      DisposeVisuals();

      base.Dispose();
    }

    private void DisposeVisuals() {
      // The silo is touched only when the entity at this cell is a VisBase with the launching
      // base's id, so any other entity there is left alone.
      var visBase = View.GetVisEntityAtGridPosition( PositionGrid ) as VisBase;
      if ( visBase != null && visBase.Id == m_BaseId ) {
        visBase.CloseNukeSilo();
      }

      if ( m_Projectile != null ) {
        m_Projectile.Dispose();
        m_Projectile = null;
      }

      if ( m_SourceNode != null ) {
        m_SourceNode.RemoveFromScene();

        m_SourceNode = null;
      }

      if ( m_TargetNode != null ) {
        m_TargetNode.RemoveFromScene();

        m_TargetNode = null;
      }
    }

    private void InitVisuals() {
      m_StartTime = View.Scene.Timer.Time;
      // This is the time already elapsed since the launch step, clamped to 0 when the launch step
      // is ahead of the server, so a launch that becomes visible late starts mid-flight.
      m_TimeOffset = DataManager.GetSecondsForSteps( Math.Max( 0, DataManager.GetCurrentServerStep() - m_LaunchStep ) );

      m_SourceNode = new Node( View.Scene, null, true );
      m_SourceNode.SetWorldCoordinates( new CoordinateSystem( Matrix.FromTranslation( m_SourcePosition ) ) );
      m_TargetNode = new Node( View.Scene, null, true );
      // The target sits straight above the source, at the camera's maximum height plus one grid
      // cell's Y size.
      m_TargetNode.SetWorldCoordinates( new CoordinateSystem( Matrix.FromTranslation( m_SourcePosition + new Vector3( 0, View.Camera.HeightMax + View.GridResolution.Y, 0.0f ) ) ) );

      m_Projectile = new VisEffect( View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Nuke.VisualsNuke.LaunchEffect, new List<SyraLin.Scene.Node>() { m_SourceNode, m_TargetNode }, 100000, false );
      // Removal runs whether or not the completion is a rollback.
      m_Projectile.PlayPhaseControlled( CRCs.Effect.PhasePerform, GetProgress, 0.0f, 0.0f, ( bool _bIsRollback ) => {
        View.MarkerManager.RemoveMarker( this );
      });

      var visBase = View.GetVisEntityAtGridPosition( PositionGrid ) as VisBase;
      if ( visBase != null && visBase.Id == m_BaseId ) {
        visBase.OpenNukeSilo();
      }
    }

    public override void Activate() {
      base.Activate();

      m_TimeOffset = DataManager.GetSecondsForSteps( Math.Max( 0, DataManager.GetCurrentServerStep() - m_LaunchStep ) );
    }

    private float GetProgress() {
      // Progress reaches 1 after five seconds. For example, 2 seconds of scene time since start
      // plus a 1.5 second offset gives (2 + 1.5) / 5 = 0.7.
      float progress = Math.Min( ( View.Scene.Timer.Time + m_TimeOffset - m_StartTime ) / 5.0f, 1.0f );
      return progress;
    }

    public override bool IsVisible {
      get {
        return base.IsVisible;
      }
      set {
        if ( base.IsVisible == value ) {
          return;
        }
        base.IsVisible = value;

        if ( IsVisible ) {
          InitVisuals();
        }
        else {
          DisposeVisuals();
        }
      }
    }
  }
}
