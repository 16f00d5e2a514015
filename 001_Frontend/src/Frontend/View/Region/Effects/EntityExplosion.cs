/*
 * Plays a one-shot explosion effect either on an existing mesh or at a bare world position, and
 * tears itself down when the effect's prepare phase completes. Both constructors give the effect
 * two nodes: a fresh node placed at the world position, plus either the mesh's grid node or an
 * empty helper node.
 */
namespace Frontend.View.Region.Effects {
    public class EntityExplosion : ViewEffect<RegionView> {
        private VisEffect m_Effect;

        private VisMesh<RegionView> m_Mesh;

        private SyraLin.Draw.Node m_TargetNode;

        private SyraLin.Draw.Node m_HelperNode;

        /// <summary>
        /// Takes ownership of _target, so the mesh is disposed together with the explosion.
        /// </summary>
        public EntityExplosion(RegionView _view, string _effect, VisMesh<RegionView> _target) : base(_view) {
            m_Mesh = _target;

            m_TargetNode = new SyraLin.Draw.Node(View.Scene, null, true);
            m_TargetNode.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(_target.PositionWorld)));

            m_Effect = new VisEffect(
                View.Scene,
                View.SoundScene,
                _effect,
                new System.Collections.Generic.List<SyraLin.Scene.Node>() {
                    m_TargetNode,
                    _target.GridNode
                },
                332000
            );
            // The prepare-phase callback disposes the whole explosion, so it frees itself when
            // that phase ends.
            m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, (bool _bIsRollback) => Dispose());
        }

        public EntityExplosion(RegionView _view, string _effect, SyraLin.Math.Vector3 _positionWorld) : base(_view) {
            m_TargetNode = new SyraLin.Draw.Node(View.Scene, null, true);
            m_TargetNode.SetLocalCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(_positionWorld)));

            // An empty node fills the second slot that the mesh's grid node takes in the other
            // constructor.
            m_HelperNode = new SyraLin.Draw.Node(View.Scene, null, true);

            m_Effect = new VisEffect(
                View.Scene,
                View.SoundScene,
                _effect,
                new System.Collections.Generic.List<SyraLin.Scene.Node>() {
                    m_TargetNode,
                    m_HelperNode
                },
                332000
            );
            m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, (bool _bIsRollback) => Dispose());
        }

        /// <summary>
        /// Each field is nulled after release and checked before it, so a second call does nothing.
        /// </summary>
        public override void Dispose() {
            if (m_Effect != null) {
                m_Effect.Dispose();
                m_Effect = null;
            }

            if (m_Mesh != null) {
                m_Mesh.Dispose();
                m_Mesh = null;
            }

            if (m_TargetNode != null) {
                m_TargetNode.RemoveFromScene();
                m_TargetNode = null;
            }

            if (m_HelperNode != null) {
                m_HelperNode.RemoveFromScene();
                m_HelperNode = null;
            }
        }
    }
}
