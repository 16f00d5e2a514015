/*
 * Keeps the region camera's height following the terrain under the screen centre. Whenever the
 * position or zoom changes, OnChanged averages the terrain levels of nearby grid cells, weighting
 * each by distance, and shifts Y by the change in that average. Border clamping and the zoom curve
 * come from VisCamera, but direction and position skip its top-border blending.
 */
using System;
using Frontend.Data;
using Frontend.View.Region;
using SyraLin.Math;

namespace Frontend.View.Camera
{
    public class VisCameraRegion : VisCamera
    {
        public VisCameraRegion(RegionView _view, BoundingBox _movementBorder, RectMargin _maxOverSizeDistance, float _minPitch, float _maxPitch, float _defaultHeight, float _minHeigth, float _maxHeight, bool _bClampXTopScreen = false)
            : base(_view, _movementBorder, _maxOverSizeDistance, _minPitch, _maxPitch, 0, _defaultHeight, _minHeigth, _maxHeight, 0, _bClampXTopScreen)
        {
            m_View                  = _view;
            // Fixed yaw of -5 degrees, which SetZoomFactor applies when turning the look-at vector
            // into Direction.
            m_RotationMatrix        = Matrix.FromRotationY(MathTools.DegreesToRadians(-5));
            this.PositionChanged    += OnChanged;
            this.ZoomFactorChanged  += OnChanged;
        }

        public override SyraLin.Math.Vector3 GetCameraDirection()
        {
            return Direction;
        }

        public override SyraLin.Math.Vector3 GetCameraPosition()
        {
            return m_Position;
        }

        private void OnChanged()
        {
            float fRadiusOfSphere = MathTools.Lerp(GameStaticData.MDMain.Instance.Region.CameraMovementSmoothingRadiusMin, GameStaticData.MDMain.Instance.Region.CameraMovementSmoothingRadiusMax, ZoomFactor);
            float fCircleHeight = MathTools.Lerp(GameStaticData.MDMain.Instance.Region.CameraMovementSmoothingHeightMin, GameStaticData.MDMain.Instance.Region.CameraMovementSmoothingHeightMax, ZoomFactor);
            
            Vector3 vWorldPos       = m_View.GetWorldPositionFromRay(m_View.GetScreenToWorldRay(Frontend.Application.Instance.ViewportWidth / 2.0f, Frontend.Application.Instance.ViewportHeight / 2.0f), fCircleHeight);

            IntVector2 vGridPositionCenter = m_View.ConvertToGridPosition(vWorldPos);
            // The loops run from -iRadius up to iRadius - 1, so a radius of 2.7 gives iRadius 2
            // and a 4 by 4 block of cells; a radius under 1 visits no cells and leaves the offset
            // unchanged.
            int iRadius = (int)Math.Floor(fRadiusOfSphere);

            float totalWeight = 0;
            float totalHeight = 0;

            IntVector2 vCurrPos = new IntVector2();
            for (int x = -iRadius; x < iRadius; x++)
            {
                vCurrPos.X = x;
                for (int y = -iRadius; y < iRadius; y++)
                {
                    vCurrPos.Y = y;
                    IntVector2 vNewPos = vGridPositionCenter + vCurrPos;

                    if (vNewPos.X >= 0 && vNewPos.Y >= 0 && vNewPos.X < DataManager.StaticWorldMap.Width && vNewPos.Y < DataManager.StaticWorldMap.Height)
                    {
                        float fDistance = Vector2.Distance(vWorldPos.XZ, m_View.ConvertGridPositionToWorldPosition(vNewPos).XZ);
                        // Linear falloff: a cell at the sphere's world radius or beyond weighs 0,
                        // and one at half that distance weighs 0.5.
                        float fWeight = 1 - MathTools.Clamp(fDistance / (fRadiusOfSphere * m_View.GridResolution.X), 0, 1);

                        totalHeight += m_View.GetTerrainLevel(vNewPos) * fWeight;
                        totalWeight += fWeight;
                    }
                }
            }

            if (totalWeight > 0)
            {
                float fHeightOffset = totalHeight / totalWeight * 1.2f;
                if (m_CurrentHeightOffset != fHeightOffset)
                {
                    // Only the difference from the last applied offset moves Y: going from 12 to
                    // 15 raises the camera by 3. The field is written directly, not through the
                    // Position setter.
                    m_Position = ClampPosition(new Vector3(m_View.Camera.Position.X, m_View.Camera.Position.Y - m_CurrentHeightOffset + fHeightOffset, m_View.Camera.Position.Z));
                    m_CurrentHeightOffset = fHeightOffset;
                }
            }
        }

        private RegionView m_View;
        private float m_CurrentHeightOffset;
    }
}
