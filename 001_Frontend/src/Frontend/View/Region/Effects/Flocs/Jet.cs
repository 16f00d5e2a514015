/*
 * Flies one jet of a formation: the jet's mesh first hangs from the formation's node, rotated half
 * a turn about Y. ReleaseFromFormation turns the mesh's offset into a world start point and builds
 * a first path from the formation pilot's path type. It then moves the mesh onto the jet's own
 * scene node and registers the effect with the view. Each frame OnNextFrame advances the
 * autopilot, chains a randomly chosen next path when the current one ends, sometimes plays a
 * one-second roll, and disposes the jet once it is far off screen. m_AutoPilot and m_Node stay
 * null until release, so no frame work happens before it.
 */
using System;
using System.Collections.Generic;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Math.Paths;
using SyraLin.Scene;
using Frontend.ExtensionMethods;
using Frontend.View.AutoPilots;

namespace Frontend.View.Region.Effects.Flocs
{
  public class Jet : ViewEffect<RegionView>
  {
    private Node m_Node;
    private AutoPilot m_AutoPilot;
    private VisMesh<RegionView> m_Mesh;
    private Random m_RND;
    private Quaternion m_InitialRotation;

    /// <summary>
    /// Starts at -1, so the one-second roll window lies in the past as soon as scene time passes 0;
    /// OnNextFrame moves it forward when it draws a roll.
    /// </summary>
    private float m_RollStartTime = -1f;

    public Jet(RegionView _view, Node _formationNode, Vector3 _formationPosition, Random _rnd)
      : base(_view)
    {
      m_Node = null;
      m_AutoPilot = null;

      m_RND = _rnd;
      // Half a turn about Y, kept so each roll can be applied on top of this base orientation.
      m_InitialRotation = Quaternion.FromRotationY(MathHelper.Pi);

      m_Mesh = new VisMesh<RegionView>(_view, _formationPosition);
      m_Mesh.SetMesh(MDMain.Instance.Region.FlocJet.Mesh);
      // Until release the mesh hangs from the formation node, so its position is an offset from
      // the formation rather than a free world point.
      m_Mesh.GridNode.ReparentNode(new DefaultNodeLink(_formationNode));
      m_Mesh.MeshNode.SortOrder = 334000;
      m_Mesh.Rotation = m_InitialRotation;
    }

    /// <summary>
    /// Nulls each field after releasing it, so a second call skips what the first one already
    /// released.
    /// </summary>
    public override void Dispose()
    {
      if (m_Node != null)
      {
        m_Node.RemoveFromScene();
        m_Node = null;
      }
      if (m_Mesh != null)
      {
        m_Mesh.Dispose();
        m_Mesh = null;
      }
      if (m_AutoPilot != null)
      {
        m_AutoPilot.Dispose();
        m_AutoPilot = null;
      }
      base.Dispose();
    }

    public override void OnNextFrame(float _deltaTime)
    {
      if (m_AutoPilot != null)
      {
        // dispose if not visible anymore
        if (!View.IsPositionVisible(m_AutoPilot.PositionWorld) &&
          Vector2.Distance(Vector2.Zero, View.ConvertWorldToScreen(m_AutoPilot.PositionWorld, false)) > 2 * Application.Instance.ViewportWidth)
        {
          // Both tests must hold: the pilot's position is not visible, and its screen point lies
          // more than twice the viewport width from the screen origin. With a 1280-pixel viewport
          // that is over 2560 pixels.
          Dispose();
          return;
        }

        // follow last path
        if (!m_AutoPilot.Update(_deltaTime))
        {
          // Update returned false, so the current path is used up; its end tangent sets the
          // direction of the next path.
          Vector3 newPathTangent = m_AutoPilot.Tangent;
          // Dropping the vertical part keeps the next path's direction in the horizontal plane;
          // the vector is not renormalized.
          newPathTangent.Y = 0f;
          // The new pilot keeps speed and acceleration. CreateNextPath starts it at the old path's
          // last point, so the flight continues without a jump.
          AutoPilot newPilot = new AutoPilotPath(m_AutoPilot.Velocity, m_AutoPilot.Acceleration, CreateNextPath(m_AutoPilot, newPathTangent));

          if (m_AutoPilot != null)
          {
            m_AutoPilot.Dispose();
            m_AutoPilot = null;
          }
          // The node is not moved in this frame; the new pilot places it from the next frame on.
          m_AutoPilot = newPilot;
        }
        else
        {
          Quaternion rotation = Quaternion.Identity;
          // The roll runs for one second from m_RollStartTime. With start 10.0 and time 10.25 the
          // ratio is 0.25, a quarter turn about Z, applied before the base rotation. Outside the
          // window, each frame has a 1-in-250 chance to set a start 0 to 5 seconds ahead. A later
          // draw can move a start that has not come yet.
          if (m_RollStartTime <= View.Scene.Timer.Time && m_RollStartTime + 1 >= View.Scene.Timer.Time)
          {
            float ratio = MathTools.Clamp((View.Scene.Timer.Time - m_RollStartTime) / 1f, 0f, 1f);
            rotation = DoFullRoll(ratio, Vector3.UnitZ);
            m_Mesh.Rotation = rotation * m_InitialRotation;
          }
          else if (m_RND.Next(250) == 0)
            m_RollStartTime = View.Scene.Timer.Time + m_RND.NextInRange( 0, 5);

          // The node takes the pilot's rotation and then its world position; the mesh sits at the
          // node's origin after release.
          m_Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromQuaternion(m_AutoPilot.Rotation) *
            Matrix.FromTranslation(m_AutoPilot.PositionWorld)));
        }
      }
    }

    /// <summary>
    /// Runs once when the jet leaves its formation. It builds the first path from the formation
    /// pilot, gives the jet its own node and adds the effect to the view.
    /// </summary>
    public void ReleaseFromFormation(AutoPilot _formationAutoPilot)
    {
      // Must read the mesh position before it is reparented below. That position is still an
      // offset from the formation, so the formation's rotation and then its position turn it into
      // a world point.
      Vector3 startPoint = Vector3.Transform(m_Mesh.PositionWorld, 
        Matrix.FromQuaternion(_formationAutoPilot.Rotation) * Matrix.FromTranslation(_formationAutoPilot.PositionWorld));

      AutoPilot newPilot = null;

      if (_formationAutoPilot is AutoPilotPath)
      {
        AutoPilotPath castedPilot = _formationAutoPilot as AutoPilotPath;
        switch (castedPilot.Path.Type)
        {
          case EPathType.Bezier:
            // The bisector below uses UnitZ as reference; a zero offset has no direction, so it
            // takes UnitZ itself.
            Vector3 referenceVector = Vector3.UnitZ;
            Vector3 normalizedPosition = m_Mesh.PositionWorld;
            if (normalizedPosition == Vector3.Zero)
              normalizedPosition = referenceVector;
            else
              Vector3.Distance(Vector3.Zero, m_Mesh.PositionWorld.Normalized);
            normalizedPosition.Normalize();

            Vector3 middleVector;
            // For an offset along +Z or -Z the bisector is useless: for -Z the sum is zero. So it
            // is tilted toward +X or -X instead.
            if (normalizedPosition == referenceVector || normalizedPosition == -referenceVector)
            {
              middleVector = (referenceVector == normalizedPosition) ? (referenceVector + Vector3.UnitX).Normalized : (referenceVector - Vector3.UnitX).Normalized;
            }
            else
              middleVector = (referenceVector + normalizedPosition).Normalized;

            // Turns the bisector from formation space into world space with the formation's
            // rotation.
            middleVector = Vector3.TransformNormal(middleVector, Matrix.FromQuaternion(castedPilot.Rotation));

            // A horizontal vector at right angles to the heading.
            Vector3 orthoVector = Vector3.Cross(middleVector, Vector3.UnitY).Normalized;

            // check orientation (below and above 90 degree)
            if (Math.Acos(Vector3.Dot(orthoVector, castedPilot.Tangent)) > MathHelper.PiOver2)
              orthoVector = Vector3.Negate(orthoVector);

            // Curve length is 10 to 25 grid cells in X units.
            float dist = m_RND.NextInRange(10, 25) * View.GridResolution.X;

            PathBezier path = new PathBezier(PathGenerator.CreateCurve(startPoint, middleVector, orthoVector, dist, 0.2f));
            newPilot = new AutoPilotPath(castedPilot.Velocity, 0, path);
            break;
          // Same construction as the Bezier case; only the path class differs, to match the
          // formation's path type.
          case EPathType.CatmullRom:
            Vector3 referenceVector2 = Vector3.UnitZ;
            Vector3 normalizedPosition2 = m_Mesh.PositionWorld;
            if (normalizedPosition2 == Vector3.Zero)
              normalizedPosition2 = referenceVector2;
            else
              Vector3.Distance(Vector3.Zero, m_Mesh.PositionWorld.Normalized);
            normalizedPosition2.Normalize();

            Vector3 middleVector2;
            if (normalizedPosition2 == referenceVector2 || normalizedPosition2 == -referenceVector2)
            {
              middleVector2 = (referenceVector2 == normalizedPosition2) ? (referenceVector2 + Vector3.UnitX).Normalized : (referenceVector2 - Vector3.UnitX).Normalized;
            }
            else
              middleVector2 = (referenceVector2 + normalizedPosition2).Normalized;

            middleVector2 = Vector3.TransformNormal(middleVector2, Matrix.FromQuaternion(castedPilot.Rotation));

            Vector3 orthoVector2 = Vector3.Cross(middleVector2, Vector3.UnitY).Normalized;

            // check orientation (below and above 90 degree)
            if (Math.Acos(Vector3.Dot(orthoVector2, castedPilot.Tangent)) > MathHelper.PiOver2)
              orthoVector2 = Vector3.Negate(orthoVector2);

            float dist2 = m_RND.NextInRange(10, 25) * View.GridResolution.X;

            PathCatmullRom path2 = new PathCatmullRom(PathGenerator.CreateCurve(startPoint, middleVector2, orthoVector2, dist2, 0.2f));
            newPilot = new AutoPilotPath(castedPilot.Velocity, 0, path2);
            break;
          // A straight leg along the formation tangent, 10 to 50 grid cells long.
          case EPathType.Linear:
            float length = m_RND.NextInRange(10, 50) * View.GridResolution.X;
            PathLinear path3 = new PathLinear(new List<Vector3>() { startPoint, startPoint + castedPilot.Tangent * length });
            newPilot = new AutoPilotPath(castedPilot.Velocity, 0, path3);
            break;
        }
      }
      else
      {
        // A pilot without a path gets the same straight leg from its tangent.
        float length2 = m_RND.NextInRange(10, 50) * View.GridResolution.X;
        PathLinear path = new PathLinear(new List<Vector3>() { startPoint, startPoint + _formationAutoPilot.Tangent * length2 });
        newPilot = new AutoPilotPath(_formationAutoPilot.Velocity, 0, path);
      }

      // Any old pilot is released even when no new one was built.
      if (m_AutoPilot != null)
      {
        m_AutoPilot.Dispose();
        m_AutoPilot = null;
      }
      // Stays null for a path type the switch does not handle; then the jet gets no node and is
      // not added to the view.
      if (newPilot != null)
      {
        m_AutoPilot = newPilot;

        m_Node = new SyraLin.Draw.Node(View.Scene);
        m_Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_AutoPilot.PositionWorld)));
        m_Mesh.GridNode.ReparentNode(new DefaultNodeLink(m_Node));
        // After reparenting, the mesh sits at the new node's origin, so the node alone carries the
        // jet's world position.
        m_Mesh.PositionWorld = Vector3.Zero;

        View.AddViewEffect(this);
      }
    }

    /// <summary>
    /// Starts at the previous path's last point when there is one, else at the pilot's position,
    /// and picks the next path shape at random.
    /// </summary>
    private IPath CreateNextPath(AutoPilot _pilot, Vector3 _direction)
    {
      Vector3 startPos = _pilot.PositionWorld;
      if (_pilot is AutoPilotPath)
      {
        AutoPilotPath pilot = _pilot as AutoPilotPath;
        startPos = pilot.Path.LastPoint;
      }

      // Next(100) gives 0 to 99: 0 is a spiral and 1 a looping, 1% each. 71 to 99 is a curve, 29%.
      // 2 to 70 is a straight leg, 69%.
      int randRes = m_RND.Next(100);
      switch (randRes)
      {
        case 0:
          // Spiral spacing is half a grid cell, with 2 to 4 turns from NextInRange.
          float circleDistance = View.GridResolution.X / 2f;
          return new PathCatmullRom(PathGenerator.CreateSpiralPoints(startPos, _direction, circleDistance, View.GridResolution.X, 45, 
            m_RND.NextInRange(2, 4)));
        case 1:
          // A looping whose size is two grid cells.
          float dist = 2 * View.GridResolution.X;
          return new PathCatmullRom(PathGenerator.CreateLoopingPoints(startPos, _direction, dist, 45));
        default:
          if (randRes > 70)
          {
            // A curve of 10 to 50 cells whose heading turns up to an eighth of pi either side of
            // the direction.
            float orthoFactor = m_RND.NextInRange(0.2f, 0.65f);
            float maggy = m_RND.NextInRange(10, 50) * View.GridResolution.X;
            float angle = m_RND.NextInRange(-MathHelper.PiOver4 / 2f, MathHelper.PiOver4 / 2f);
            Vector3 middleVector = Vector3.TransformNormal(_direction, Matrix.FromRotationY(angle));


            // As in release, the side vector is flipped if it points more than 90 degrees away,
            // here from the pilot's own tangent.
            Vector3 orthoVector = Vector3.Cross(middleVector, Vector3.UnitY).Normalized;

            // check orientation (below and above 90 degree)
            if (Math.Acos(Vector3.Dot(orthoVector, _pilot.Tangent)) > MathHelper.PiOver2)
              orthoVector = Vector3.Negate(orthoVector);

            return new PathCatmullRom(PathGenerator.CreateCurve(startPos, middleVector, orthoVector, maggy, orthoFactor));            
          }
          else
          {
            // A plain two-point leg, still built as a Catmull-Rom path.
            float length = m_RND.NextInRange(10, 50) * View.GridResolution.X;
            return new PathCatmullRom(new List<Vector3>() { startPos, startPos + _direction * length });
          }
      }
    }

    /// <summary>
    /// Maps ratio 0 to 1 onto 0 to 2 pi about the axis; ratio 0.5 gives a half turn.
    /// </summary>
    private Quaternion DoFullRoll(float _ratio, Vector3 axis)
    {
      return Quaternion.FromAxisAngle(axis, _ratio * 2 * MathHelper.Pi);
    }
  }
}
