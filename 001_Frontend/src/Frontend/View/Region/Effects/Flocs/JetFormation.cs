/*
 * Spawns a formation of jets that flies one randomised curved path across the region at a random
 * altitude. Create builds the path and an AutoPilotPath, picks a random formation type, and
 * registers the new JetFormation with the view. Each frame the formation moves one shared node
 * along the autopilot. It creates one Jet per offset in the formation data, each given that node.
 * When the autopilot finishes, the jets are released from the formation if the end position is
 * visible, and otherwise disposed with it.
 */
using Frontend.ExtensionMethods;
namespace Frontend.View.Region.Effects.Flocs {
    public class JetFormation : ViewEffect<RegionView> {
        private SyraLin.Scene.Node m_Node;

        private Frontend.View.AutoPilots.AutoPilot m_AutoPilot;

        public static void Create(RegionView _view, SyraLin.Math.Vector3 _start, SyraLin.Math.Vector3 _end, System.Random _rnd) {
            // Both endpoints share one altitude between 15 and 16 grid cells high, so the flight
            // is level; for example, with GridResolution.Y 2 and a draw of 0.5, the altitude is
            // 31.
            float y = (15f + 1f * (float)_rnd.NextDouble()) * _view.GridResolution.Y;

            _start.Y = y;
            _end.Y = y;

            // Speed is a random multiple, from 3 to 6, of one grid cell along X.
            float speed = _view.GridResolution.X * _rnd.NextInRange(3, 6);
            int repeat = 0;
            SyraLin.Math.Paths.IPath path = null;

            System.Collections.Generic.List<SyraLin.Math.Paths.EPathType> pathTypes = new System.Collections.Generic.List<SyraLin.Math.Paths.EPathType>() {
                SyraLin.Math.Paths.EPathType.CatmullRom
            };

            SyraLin.Math.Paths.EPathType pathType = pathTypes[_rnd.Next(pathTypes.Count)];

            switch (pathType) {
                case SyraLin.Math.Paths.EPathType.Linear: {
                        path = new SyraLin.Math.Paths.PathLinear(new System.Collections.Generic.List<SyraLin.Math.Vector3>() { _start, _end });
                        break;
                    }

                case SyraLin.Math.Paths.EPathType.CatmullRom: {
                        float distanceCatmullRom = SyraLin.Math.Vector3.Distance(_start, _end);
                        SyraLin.Math.Vector3 directionCatmullRom = (_end - _start).Normalized;

                        // Crossing the flight direction with world up gives a horizontal sideways
                        // vector; the coin flip reverses it, which chooses the side passed to
                        // CreateCurve.
                        SyraLin.Math.Vector3 perpendicularCatmullRom = SyraLin.Math.Vector3.Cross(directionCatmullRom, new SyraLin.Math.Vector3(0, 1, 0));
                        perpendicularCatmullRom = perpendicularCatmullRom.Normalized;

                        if (_rnd.Next(2) == 0) {
                            perpendicularCatmullRom = -perpendicularCatmullRom;
                        }

                        // A random range between 0.2 and 0.65 goes to CreateCurve along with the
                        // start, direction, side vector and straight-line distance.
                        float rangeCatmullRom = _rnd.NextInRange(0.2f, 0.65f);

                        path = new SyraLin.Math.Paths.PathCatmullRom(SyraLin.Math.Paths.PathGenerator.CreateCurve(_start, directionCatmullRom, perpendicularCatmullRom, distanceCatmullRom, rangeCatmullRom));
                        break;
                    }

                case SyraLin.Math.Paths.EPathType.Bezier: {
                        float distanceBezier = SyraLin.Math.Vector3.Distance(_start, _end);
                        SyraLin.Math.Vector3 directionBezier = (_end - _start).Normalized;

                        SyraLin.Math.Vector3 perpendicularBezier = SyraLin.Math.Vector3.Cross(directionBezier, new SyraLin.Math.Vector3(0, 1, 0)).Normalized;

                        if (_rnd.Next(2) == 0) {
                            perpendicularBezier = -perpendicularBezier;
                        }

                        float rangeBezier = _rnd.NextInRange(0.2f, 0.65f);

                        path = new SyraLin.Math.Paths.PathBezier(SyraLin.Math.Paths.PathGenerator.CreateCurve(_start, directionBezier, perpendicularBezier, distanceBezier, rangeBezier));
                        break;
                    }
            }

            Frontend.View.AutoPilots.AutoPilotPath autoPilot = new Frontend.View.AutoPilots.AutoPilotPath(speed, repeat, path);
            // The random index is cast to the enum through byte, which yields a defined member
            // only when the enum's values run from 0 to count minus 1.
            GameStaticData.EUnitFormationType formationType = (GameStaticData.EUnitFormationType) (byte) _rnd.Next(System.Enum.GetValues(typeof (GameStaticData.EUnitFormationType)).Length);
            JetFormation jetEffect = new JetFormation(_view, autoPilot, formationType, _rnd);

            _view.AddViewEffect(jetEffect);
        }

        private System.Collections.Generic.List<Jet> m_Jets = new System.Collections.Generic.List<Jet>();

        public JetFormation(RegionView _view, Frontend.View.AutoPilots.AutoPilot _autoPilot, GameStaticData.EUnitFormationType _formationType, System.Random _rnd) : base(_view) {
            m_Node = new SyraLin.Draw.Node(_view.Scene, null, true);

            m_AutoPilot = _autoPilot;

            GameStaticData.MDUnitFormation formationData = GameStaticData.MDMain.Instance.UnitFormations.GetByKey(_formationType);

            // Each formation offset is scaled by the grid resolution, doubled, and becomes one Jet
            // placed on the shared node.
            foreach (GameStaticData.Util.MDVector3 offset in formationData.Offsets) {
                SyraLin.Math.Vector3 formationOffset = offset.ToVector3() * _view.GridResolution * 2f;
                m_Jets.Add(new Jet(_view, m_Node, formationOffset, _rnd));
            }
        }

        public override void Dispose() {
            foreach (Jet jet in m_Jets) {
                jet.Dispose();
            }

            m_Jets.Clear();

            if (m_AutoPilot != null) {
                m_AutoPilot.Dispose();
                m_AutoPilot = null;
            }

            if (m_Node != null) {
                m_Node.RemoveFromScene();
                m_Node = null;
            }

            base.Dispose();
        }

        public override void OnNextFrame(float _deltaTime) {
            // A false return from Update ends the flight.
            if (!m_AutoPilot.Update(_deltaTime)) {
                // Released jets are cleared from the list so the Dispose below does not dispose
                // them; if the end point is off screen they are disposed with the formation
                // instead.
                if (View.IsPositionVisible(m_AutoPilot.PositionWorld)) {
                    foreach (Jet jet in m_Jets) {
                        jet.ReleaseFromFormation(m_AutoPilot);
                    }

                    m_Jets.Clear();
                }

                Dispose();
            } else {
                // While flying, the shared node takes the autopilot's rotation followed by its
                // translation; every Jet was given this node at construction.
                m_Node.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromQuaternion(m_AutoPilot.Rotation) * SyraLin.Math.Matrix.FromTranslation(m_AutoPilot.PositionWorld)));
            }
        }
    }
}
