/*
 * A bird that flies once across the base and then removes itself. Create picks a random height, a
 * slight climb and a mass, builds a curved path between the two points, and registers a Bird that
 * an autopilot drives along that path. Each frame the autopilot advances and the bird's node takes
 * its rotation and position. When the autopilot reports the path done, the bird disposes itself.
 */
namespace Frontend.View.Base.Effects.Flocs {
    using GameStaticData;
    using SyraLin.Math;
    using Frontend.View.AutoPilots;
    using System;
    using System.Collections.Generic;
    using SyraLin.Draw;
    using SyraLin.Math.Paths;
    using Frontend.ExtensionMethods;

    public class Bird : ViewEffect<BaseView> {
        private SyraLin.Scene.Node m_Node;
        private AutoPilot m_AutoPilot;
        private VisMesh<BaseView> m_Mesh;
        private Quaternion m_InitialRotation;

        public static void Create(BaseView _view, Vector3 _start, Vector3 _end, System.Random _rnd) {
            // Flight height is 2 to 3 grid cells; the end point is up to half a cell higher, so
            // the bird climbs slightly.
            var y = _rnd.NextInRange(2f, 3f) * _view.GridResolution.Y;
            _start.Y = y;
            _end.Y = y + _rnd.NextInRange(0f, 0.5f * _view.GridResolution.Y);

            
            // Mass scales with cell width, between 1 and 1.5 cells.
            float mass = (_view.GridResolution.X * _rnd.NextInRange(1f, 1.5f));
            
            var startSpeed = 0;
            IPath path = null;
            // The list holds only CatmullRom, so every bird gets that path type.
            var typeProbability = new List<EPathType>() { EPathType.CatmullRom };

            var type = typeProbability[_rnd.Next(typeProbability.Count)];
            switch (type) {
                case EPathType.Linear:
                    path = new PathLinear(new List<Vector3>() { _start, _end });
                    break;
                case EPathType.CatmullRom:
                    var length = Vector3.Distance(_start, _end);
                    var dirV = (_end - _start);
                    var dirN = dirV.Normalized;
                    // Horizontal vector at right angles to the flight direction, the side toward
                    // which the curve bows.
                    var sideway = Vector3.Cross(dirN, new Vector3(0, 1, 0));
                    var sidewayN = sideway.Normalized;

                    if (_rnd.Next() == 0) {
                        sidewayN *= -1;
                    }
                    // How far the curve bows, between 0.2 and 0.65; it is passed to CreateCurve
                    // along with the length and both directions.
                    var arc = _rnd.NextInRange(0.2f, 0.65f);
                    path = new PathCatmullRom(PathGenerator.CreateCurve(_start, dirN, sidewayN, length, arc));
                    break;
                case EPathType.Bezier:
                    var length1 = Vector3.Distance(_start, _end);
                    var dirV1 = (_end - _start);
                    var dirN1 = dirV1.Normalized;
                    var sideway1 = Vector3.Cross(dirN1, new Vector3(0, 1, 0));
                    var sidewayN1 = sideway1.Normalized;
                    if (_rnd.Next() == 0) {
                        sidewayN1 *= -1;
                    }
                    var arc1 = _rnd.NextInRange(0.2f, 0.65f);
                    path = new PathBezier(PathGenerator.CreateCurve(_start, dirN1, sidewayN1, length1, arc1));
                    break;
            }
            

            var autoPilot = new AutoPilotPath(mass, startSpeed, path);
            var flocChar = new Bird(_view, autoPilot);
            _view.AddViewEffect(flocChar);
        }

        public Bird(BaseView _view, AutoPilot _autoPilot)
          :
          base(_view)  {
            m_Node = new SyraLin.Draw.Node(_view.Scene, null);

            m_AutoPilot = _autoPilot;
            // A fixed quarter turn about Y on the mesh. The node carries the path's rotation, so
            // the two combine.
            m_InitialRotation = Quaternion.FromRotationY(MathTools.Pi/2);

            m_Mesh = new VisMesh<BaseView>(_view, Vector3.Zero);
            m_Mesh.SetMesh(GameStaticData.MDMain.Instance.Base.FlocBird.Mesh);
            // The mesh hangs under m_Node at half scale, so moving m_Node each frame moves the
            // mesh with it.
            m_Mesh.GridNode.ReparentNode(new SyraLin.Scene.DefaultNodeLink(m_Node));
            m_Mesh.GridNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromScale(0.5f, 0.5f, 0.5f)));
            m_Mesh.MeshNode.SortOrder = 80000;
            m_Mesh.Rotation = m_InitialRotation;
            m_Mesh.PlayAnimationLoop(CRCs.Animation.Idle[0], 0, Single.MinValue);
        }

        /// <summary>
        /// The null checks let Dispose run more than once. Afterwards OnNextFrame does nothing,
        /// because m_AutoPilot is null.
        /// </summary>
        public override void Dispose() {
            if (m_Node != null) {
                m_Node.RemoveFromScene();
                m_Node = null;
            }
            if (m_Mesh != null) {
                m_Mesh.Dispose();
                m_Mesh = null;
            }
            if (m_AutoPilot != null) {
                m_AutoPilot.Dispose();
                m_AutoPilot = null;
            }

            base.Dispose();
        }

        public override void OnNextFrame(float _deltaTime) {
            if (m_AutoPilot != null) {
                // Update returns false once the path is finished, and the bird then tears itself
                // down.
                if (m_AutoPilot.Update(_deltaTime) == false) {
                    // Done
                    Dispose();
                } else {
                    // The rotation matrix times the translation matrix places the turned bird at
                    // the autopilot's world position.
                    m_Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromQuaternion(m_AutoPilot.Rotation) * Matrix.FromTranslation(m_AutoPilot.PositionWorld)));
                }
            }
        }
    }
}
