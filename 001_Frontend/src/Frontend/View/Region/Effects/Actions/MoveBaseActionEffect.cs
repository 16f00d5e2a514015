/*
 * Shows a base relocation as the base trail, built from the move-base trail data, plus a mesh at
 * the source cell whose model depends on the acting player's asset type.
 */
namespace Frontend.View.Region.Effects.Actions
{
    using Frontend.View.Region.VisEntities;
    using SyraLin.Math;
    public class MoveBaseActionEffect : TrailActionEffect
    {
        #region References


        private VisEffect m_Effect;


        private VisMesh<RegionView> m_Mesh;

        #endregion

        #region Constructors

        public MoveBaseActionEffect(RegionView _view, ActionManager.ActionContainer _action) : base(_view, _action, GameStaticData.MDMain.Instance.Region.Actions.MoveBaseTrail, 326000)
        {
            var _position = _view.ConvertGridPositionToWorldPosition(_action.SourcePosition);
            m_Mesh = new VisMesh<RegionView>(View, _position);

            // Only the local player's own base gets scaled, by VisBase.OwnBaseScaleFactor.
            if (_action.SourcePlayerId == Data.DataManager.OwnPlayer.PlayerId)
            {
                m_Mesh.Node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromScale(VisBase.OwnBaseScaleFactor)));
            }
            // Called again now that the mesh exists; the base constructor's call to this override
            // found m_Mesh still null.
            CheckColor();
        }

        #endregion

        #region IDisposable

        public override void Dispose()
        {
            if (m_Effect != null)
            {
                var _effect = m_Effect;
                _effect.PlayPhase(CRCs.Effect.PhaseImpact, 0, 0, _bIsRollback => _effect.Dispose());
                m_Effect = null;
            }
            if (m_Mesh != null)
            {
                m_Mesh.Dispose();
                m_Mesh = null;
            }
            base.Dispose();
        }

        #endregion

        #region TrailActionEffect

        /// <summary>
        /// Base colour update first, then the mesh for the current asset type. If the lookup fails,
        /// the mesh keeps its previous model.
        /// </summary>
        public override void CheckColor()
        {
            base.CheckColor();

            GameStaticData.MDMeshInfo _meshInfo;
            if (GameStaticData.MDMain.Instance.Region.Actions.MoveBaseAsset.TryGetMeshByAssetType(m_AssetType, GameStaticData.EMeshState.Default, out _meshInfo))
            {
                if (m_Mesh != null) { m_Mesh.SetMesh(_meshInfo, 0); }
            }
        }

        #endregion
    }
}
