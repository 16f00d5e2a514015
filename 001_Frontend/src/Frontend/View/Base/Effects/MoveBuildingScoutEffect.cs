/*
 * Plays a one-shot move effect on a building from the constructor. When the prepare phase ends,
 * the building is placed at the grid cell of the end position. The impact phase then plays, and
 * when it ends the effect disposes itself.
 */
using System.Collections.Generic;
using Frontend.View.Base.VisEntities;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Base.Effects {
    public class MoveBuildingScoutEffect : ViewEffect<BaseView> {
        #region Member

        private VisBuilding m_VisBuilding;
        private VisEffect m_BuildingEffect;

        #endregion

        #region Constructor

        public MoveBuildingScoutEffect(BaseView _view, VisBuilding _visBuilding, Vector3 _endPosition) : base(_view) {
            m_VisBuilding = _visBuilding;
            if (m_BuildingEffect == null) {
                var effectNodes = new List<Node> {
                    m_VisBuilding.GridNode,
                    _visBuilding.MeshNode
                };
                m_BuildingEffect = new VisEffect(View.Scene, View.SoundScene, m_VisBuilding.BuildingEffectPaths.MoveBuildingScout, effectNodes);
            }
            m_BuildingEffect.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, (_bIsRollback) => {
                // Z is negated before the grid conversion, so (3, 0, 7) becomes (3, 0, -7). The
                // rollback flag is ignored, so the move happens either way.
                m_VisBuilding.PositionGrid = View.ConvertToGridPosition(_endPosition * new Vector3(1f, 1f, -1f));
                m_VisBuilding.UpdatePosition();
                m_BuildingEffect.PlayPhase(CRCs.Effect.PhaseImpact, 0, 0, (_bIsRollback2) => {
                    Dispose();
                });
            });
        }

        #endregion

        #region Dispose

        public override void Dispose() {
            m_VisBuilding = null;
            if (m_BuildingEffect != null) {
                m_BuildingEffect.Dispose();
            }
            m_BuildingEffect = null;
            base.Dispose();
        }

        #endregion
    }
}
