/*
 * Draws a lightning bolt between the player bar's level display and an object in the world when a
 * tech level is reached. Both ends are points at NearZ on camera rays: one ray through the player
 * bar's screen position, one through the object's projected position. Camera moves and object
 * moves rerun the same placement. A glow on the level icon sets the lifetime: when its prepare
 * phase ends, the whole effect disposes, releasing the three effects, both nodes and both event
 * subscriptions.
 */
using System.Collections.Generic;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Base.Effects {
    public class LightningTechLevelUpEffect : ViewEffect<BaseView> {
        private SyraLin.Scene.Node m_LightningStartNode;
        private SyraLin.Scene.Node m_LightningEndNode;
        /// <summary>
        /// The object the bolt ends on; its world position plus m_LightningEndNodeOffset is
        /// projected again whenever it moves.
        /// </summary>
        private VisObject m_LightningEndNodeEntity;

        private VisEffect m_Lightning;
        private VisEffect m_LightningImpact;

        private VisEffect m_LightningGlow;

        // Lightning end node offset
        private Vector3 m_LightningEndNodeOffset;

        public LightningTechLevelUpEffect(BaseView _view, VisObject _visObject, Vector3 _offset)
            : base(_view) {
            View.Camera.PositionChanged += OnCameraPositionChanged;

            var ScreenPos = Application.Instance.MainUI.GetPlayerBarLevelScreenPosition();
            var ray = View.GetScreenToWorldRay(ScreenPos);
            // The point at NearZ along this ray lies in front of the camera, on the screen spot of
            // the player bar's level display.
            var pos = ray.Origin + ray.Direction * View.Camera.NearZ;

            // LightningTargetBar, target is player bar
            m_LightningStartNode = new SyraLin.Draw.Node(View.Scene, null);
            m_LightningStartNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(pos)));

            // LightningTargetLocation, target is the given object

            m_LightningEndNode = new SyraLin.Draw.Node(View.Scene, null);
            m_LightningEndNodeEntity = _visObject;
            m_LightningEndNodeEntity.PositionWorldChanged += OnEntityPositionChanged;
            m_LightningEndNodeOffset = _offset;
            // The object's point is projected to the screen and shifted by half the viewport in
            // each direction. A ray is cast back through the result, and the end node is placed at
            // NearZ along it.
            var tmpPos = View.ConvertWorldToScreen(m_LightningEndNodeEntity.PositionWorld + m_LightningEndNodeOffset);
            tmpPos.X += Application.Instance.ViewportWidth / 2f;
            tmpPos.Y += Application.Instance.ViewportHeight / 2f;
            var endRay = View.GetScreenToWorldRay(tmpPos);
            var endPos = endRay.Origin + endRay.Direction * View.Camera.NearZ;
            m_LightningEndNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(endPos)));


            // Lightning
            m_Lightning = new VisEffect(View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Base.Effects.Lightning, new List<SyraLin.Scene.Node>() { m_LightningEndNode, m_LightningStartNode }, 80000, false);
            m_LightningImpact = new VisEffect(View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Base.Effects.LightningImpact, new List<SyraLin.Scene.Node>() { m_LightningStartNode }, 80000, false);
            m_Lightning.SchedulePhase(CRCs.Effect.PhasePrepare);
            m_LightningImpact.SchedulePhase(CRCs.Effect.PhasePrepare);


            // LightningGlow
            var iconPos = Application.Instance.MainUI.GetPlayerBarLevelScreenPosition();
            var iconRay = View.GetScreenToWorldRay(iconPos);
            var iconCoord = iconRay.Origin + iconRay.Direction * View.Camera.NearZ;
            // The glow uses sort order 100000, higher than the bolt's.
            m_LightningGlow = new VisEffect(View.Scene, View.SoundScene, GameStaticData.MDMain.Instance.Base.Effects.LightningIcon, iconCoord, 100000, false, false, false);
            // The completion callback of the glow's phase disposes the whole effect, whether or
            // not it was rolled back. The length of the glow's phase therefore sets how long the
            // lightning lasts.
            m_LightningGlow.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, (bool _bIsRollback) => {
                Dispose();
            });

            Application.Instance.MainUI.PlayTechLevelUpEffect();
        }

        /// <summary>
        /// A move of the object changes the end point; the full placement is redone the same way as
        /// for a camera move.
        /// </summary>
        private void OnEntityPositionChanged() {
            OnCameraPositionChanged();
        }

        public override void Dispose() {
            // Dispose can be reached from the glow callback and from elsewhere; the guard keeps it
            // from running twice.
            if (IsDisposed) {
                return;
            }

            if (View != null) {
                View.Camera.PositionChanged -= OnCameraPositionChanged;
            }

            if (m_LightningEndNodeEntity != null) {
                m_LightningEndNodeEntity.PositionWorldChanged -= OnEntityPositionChanged;
                m_LightningEndNodeEntity = null;
            }

            if (m_Lightning != null) {
                m_Lightning.Dispose();
                m_Lightning = null;
            }
            if (m_LightningImpact != null) {
                m_LightningImpact.Dispose();
                m_LightningImpact = null;
            }
            if (m_LightningGlow != null) {
                m_LightningGlow.Dispose();
                m_LightningGlow = null;
            }
            if (m_LightningStartNode != null) {
                m_LightningStartNode.RemoveFromScene();
            }
            if (m_LightningEndNode != null) {
                m_LightningEndNode.RemoveFromScene();
            }

            base.Dispose();
        }

        /// <summary>
        /// The nodes live in world space, so after a camera move they would no longer line up with
        /// their screen spots. This recomputes the glow and the start node from the player bar's
        /// current screen position, and the end node from the object's position.
        /// </summary>
        private void OnCameraPositionChanged() {
            var ray = View.GetScreenToWorldRay(Application.Instance.MainUI.GetPlayerBarLevelScreenPosition());

            if (m_LightningGlow != null) {
                var iconPos = ray.Origin + ray.Direction * View.Camera.NearZ;
                m_LightningGlow.SetWorldPosition(iconPos);
            }

            if (m_LightningStartNode != null) {
                var startPos = ray.Origin + ray.Direction * View.Camera.NearZ;
                m_LightningStartNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(startPos)));
            }
            if (m_LightningEndNode != null) {
                var tmpPos = View.ConvertWorldToScreen(m_LightningEndNodeEntity.PositionWorld + m_LightningEndNodeOffset);
                tmpPos.X += Application.Instance.ViewportWidth / 2f;
                tmpPos.Y += Application.Instance.ViewportHeight / 2f;
                var endRay = View.GetScreenToWorldRay(tmpPos);
                var endPos = endRay.Origin + endRay.Direction * View.Camera.NearZ;
                m_LightningEndNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(endPos)));
            }
        }
    }
}
