/*
 * Shows a countdown at a nuke impact cell. Each expected impact is added as an end server step and
 * kept sorted, so one marker counts down several impacts in turn. A scene node at the cell's world
 * position is created once. The timer label and the incoming effect hang off that node and exist
 * only while the marker is visible. Each frame the earliest step becomes whole seconds left, which
 * drive the label, a tick sound and a growing font. Expired steps are dropped, and the marker
 * removes itself once none remain.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.View.Region.VisEntities;
using GameStaticData;
using SyraLin.Draw;
using SyraLin.Draw.UI;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Region.Markers {
  public class SuperWeaponNukeImpactMarker : Marker {
    //=== Members ===//
    private List<long> m_EndSteps = new List<long>();

    private VisEffect m_Effect;
    private SyraLin.Scene.Node m_Node;
    private TextNode m_TimerLabel;
    private float m_fSeconds;

    public SuperWeaponNukeImpactMarker( RegionView _view, IntVector2 _positionGrid ) : base( _view, EMarkerType.SuperWeaponNukeImpact, _positionGrid ) {
      var position = View.ConvertGridPositionToWorldPosition( _positionGrid );
      m_Node = new SyraLin.Draw.Node( _view.Scene, null, true );
      m_Node.SetLocalCoordinates( new CoordinateSystem( Matrix.FromTranslation( position ) ) );

      // Starting at float.MaxValue makes the first computed second count differ from the stored
      // one.
      m_fSeconds = float.MaxValue;
    }

    public override void Dispose() {
      if ( m_Node != null ) {
        m_Node.RemoveFromScene();

        m_Node = null;
      }

      DisposeVisuals();

      base.Dispose();
    }

    private void DisposeVisuals() {
      if ( m_TimerLabel != null ) {
        m_TimerLabel.RemoveFromScene();
        m_TimerLabel = null;
      }

      if ( m_Effect != null ) {
        m_Effect.Dispose();
        m_Effect = null;
      }
    }

    private void InitVisuals() {
      // The base text height scales with the UI point scale, and OnNextFrame grows the text from
      // this size.
      var fontSize = Magma.NUI.NuiManager.Instance.PointScaleFactor * 7.75f;
      m_TimerLabel = new TextNode( View.Scene, View.UISystemNames, new PositionOnlyNodeLink( m_Node ), true );
      m_TimerLabel.SetLocalCoordinates( new CoordinateSystem( Matrix.FromTranslation( 0.0f, 5.0f, 0.0f ) ) );
      m_TimerLabel.Font = "DATA:GUI/Fonts/Exo2-SemiBold.ttf";
      m_TimerLabel.MaxTextHeight = fontSize;
      m_TimerLabel.MinTextHeight = fontSize;
      m_TimerLabel.OutlineWidth = 2;
      m_TimerLabel.TextColor = 0xFFFFFFFF;
      m_TimerLabel.OutlineColor = 0xFF000000;
      m_TimerLabel.SubSortOrder = 5;

      m_Effect = new VisEffect( View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Nuke.VisualsNuke.IncomingEffect, m_Node, 333000, false );
      m_Effect.SchedulePhase( CRCs.Effect.PhasePrepare, int.MaxValue, 0, 0, null );
    }

    public override void OnNextFrame( float _deltaTime ) {
      base.OnNextFrame( _deltaTime );

      if ( m_EndSteps.Count > 0 ) {
        var endstep = m_EndSteps[ 0 ];

        var steps = Math.Max( 0, endstep - DataManager.GetCurrentServerStep() );
        // Example: if one second is 10 steps and 25 steps remain, 2.5 rounds up to 3, and the tick
        // plays once as the count enters 3, 2 and 1. Steps already past clamp to 0, which sends
        // the step to removal.
        var seconds = (long)Math.Ceiling( (double)steps / DataManager.GetStepsForSeconds( 1 ) );
        if ( m_fSeconds != seconds && seconds <= 3 && seconds >= 1 ) {
          Application.Instance.PlaySoundOnce( Frontend.Sound.AudioEvents.ui_counter );
        }
        m_fSeconds = seconds;
        if ( seconds > 0 ) {
          m_TimerLabel.Text = Frontend.UI.Util.Time.FormatSeconds( seconds );
          var iconScale = Math.Min( 1.0f, ( GameStaticData.MDMain.Instance.Nuke.NukePrepareDurationSeconds - seconds ) / GameStaticData.MDMain.Instance.Nuke.NukePrepareDurationSeconds );
          // Because iconScale is capped at 1, the height never exceeds the ceiling of twice the
          // base size.
          var fontSize = (float)Math.Ceiling( Magma.NUI.NuiManager.Instance.PointScaleFactor * 7.75f + iconScale * Magma.NUI.NuiManager.Instance.PointScaleFactor * 7.75f );
          m_TimerLabel.MaxTextHeight = fontSize;
          m_TimerLabel.MinTextHeight = fontSize;
        }
        else {
          // The next end step is picked up on the following frame, and if this was the last one
          // the check below removes the marker in this same frame.
          m_EndSteps.RemoveAt( 0 );
        }
      }

      // This also fires when no end step was ever added, so such a marker removes itself on its
      // first update.
      if ( m_EndSteps.Count == 0 ) {
        View.MarkerManager.RemoveMarker( this );
      }
    }

    public void AddEndStep( long _endstep ) {
      m_EndSteps.Add( _endstep );
      m_EndSteps.Sort(( a, b ) => {
        return a.CompareTo( b );
      });
    }

    public override bool IsVisible {
      get {
        return base.IsVisible;
      }
      set {
        // The unchanged-value guard stops InitVisuals from creating a second label and effect.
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

    /// <summary>
    /// No static state: nothing to clear on a version change.
    /// </summary>
    internal static void VersionChangeReset()
    {
    }
  }
}
