/*
 * Moves a support crate mesh in a straight line from a source to a target world position at 2 per
 * unit of frame time. The same progress drives its idle animation, and the effect disposes itself
 * when the crate arrives. If no mesh matches the asset type, only the timer runs.
 */
namespace Frontend.View.Region.Effects.Actions {
    using System;
    using GameStaticData;
    using SyraLin.Math;

    public class SupportCrateEffect : ViewEffect<RegionView> {
        private VisMesh<RegionView> m_Mesh;
        private Single m_Progress;
        private Vector3 m_SourcePosition;
        private Vector3 m_TargetPosition;
        private Single m_MovedDistance;
        private Single m_Distance;
        public SupportCrateEffect(RegionView _view, Vector3 _sourcePosition, Vector3 _targetPosition, Quaternion _initalRotation, EAssetType _assetType) : base(_view) {
            m_SourcePosition = _sourcePosition;
            m_TargetPosition = _targetPosition;
            m_Distance = Vector3.Distance(m_SourcePosition, m_TargetPosition);
            MDMeshInfo _meshInfo;
            if (GameStaticData.MDMain.Instance.Region.Actions.SupportCrate.TryGetMeshByAssetType(_assetType, EMeshState.Default, out _meshInfo)) {
                m_Mesh = new VisMesh<RegionView>(View, _sourcePosition);
                // The given rotation, then half a circle about Y.
                m_Mesh.Rotation = _initalRotation * Quaternion.FromRotationY((Single)System.Math.PI);
                m_Mesh.SetMesh(_meshInfo, 0);
                m_Mesh.MeshNode.SortOrder = 327000;
                m_Mesh.PlayAnimationControlled(CRCs.Animation.Idle[0], GetProgress);
            }
        }

        #region IDisposable

        public override void Dispose() {
            if (m_Mesh != null) {
                m_Mesh.Dispose();
                m_Mesh = null;
            }
            base.Dispose();
        }

        #endregion

        #region IViewEffect

        public override void OnNextFrame(Single _deltaTime) {
            base.OnNextFrame(_deltaTime);
            // Example: over a distance of 4, after 1 of frame time the crate has moved 2 and
            // progress is 0.5; at 2 progress clamps to 1. A zero distance gives an infinite ratio
            // on the first frame with positive time, which clamps to 1.
            m_MovedDistance += 2f * _deltaTime;
            m_Progress = System.Math.Min(m_MovedDistance / m_Distance, 1f);
            if (m_Mesh != null) {
                m_Mesh.PositionWorld = Vector3.Lerp(m_SourcePosition, m_TargetPosition, m_Progress);
            }
            // The effect ends itself on the frame the crate arrives.
            if (m_Progress >= 1f) { Dispose(); }
        }

        #endregion

        #region CallBacks

        private Single GetProgress() {
            return m_Progress;
        }

        #endregion
    }
}
