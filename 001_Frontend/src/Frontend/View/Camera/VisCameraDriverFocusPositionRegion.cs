/*
 * Pans the camera horizontally so a region grid cell lands at the screen centre, or to the right
 * of it when the messenger window is open, while changing the zoom on the way. InitInternal needs
 * a RegionView and a positive duration and fixes the direction, a constant speed and a zoom range.
 * Update applies them by elapsed timer time until the duration is reached.
 */
using System;
using Magma.Math;
using SyraLin.Math;

namespace Frontend.View.Camera
{
	public class VisCameraDriverFocusPositionRegion : VisCameraDriver
	{
		public VisCameraDriverFocusPositionRegion (IntVector2 _targetGridPosition, float _duration)
		{
			TargetGridPosition = _targetGridPosition;
			m_Duration = _duration;
		}

		protected override bool InitInternal ()
		{
			if (!(View is RegionView)) {
				return false;
			}

			if (m_Duration <= 0f) {
				return false;
			}

			m_RegionView = View as RegionView;

			m_StartTime = View.Scene.Timer.Time;

			Vector3 targetPosition = m_RegionView.ConvertGridPositionToWorldPosition (TargetGridPosition);


			Vector2 screenPositionFocusPoint = new Vector2 (Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f);
			// Offset from the camera to the point under the focus point, taken at the target's
			// height.
			Vector3 position = View.GetWorldPositionFromRay (View.GetScreenToWorldRay (screenPositionFocusPoint), targetPosition.Y) - VisCamera.Position;

			if (Application.Instance.Messenger.IsOpen)
			{
				// Example: with a viewport 1000 wide and a messenger 400 wide, the focus X becomes
				// 500 + 300 = 800.
				screenPositionFocusPoint.X = screenPositionFocusPoint.X + (Application.Instance.ViewportWidth - Application.Instance.Messenger.WindowWidth) / 2f;
				position = View.GetWorldPositionFromRay (View.GetScreenToWorldRayPerpendicular (screenPositionFocusPoint), targetPosition.Y) - VisCamera.Position;
			}
			targetPosition -= position;

			if (targetPosition == VisCamera.Position) {
				return false;
			}

			m_Direction = (targetPosition - VisCamera.Position).Normalized;
			// Zeroing Y after normalising keeps the camera height: direction times the full 3D
			// distance then equals the horizontal offset, so the camera ends above the goal's X
			// and Z.
			m_Direction.Y = 0f;
			m_Distance = Vector3.Distance (VisCamera.Position, targetPosition);
			m_DistancePassed = 0f;
			m_Velocity = m_Distance / m_Duration;

			m_ZoomStart = VisCamera.ZoomFactor;
			// Zoom range grows with distance up to 250 units: a zoom start of 0.6 and a distance
			// of 125 give 0.4 * 0.5 = 0.2.
			m_ZoomRange = (1f - m_ZoomStart) * MathTools.Clamp (m_Distance / 250f, 0f, 1f);

			return true;
		}

		public override bool Update ()
		{
			float actualTime = View.Scene.Timer.Time;
			float timeDelta = System.Math.Min (actualTime - m_StartTime, m_Duration);
			float relativeTime = timeDelta / m_Duration;

			const float offset = 0.01f;
			const float scale = 1f;
			float centered = relativeTime * 2f - 1;
			float curve = MathTools.Clamp (offset + scale * (centered * centered * centered), -1, 1);

			// Trace: t=0 gives curve -0.99 and zoom 0.01; t=0.5 gives curve 0.01 and zoom 0.99;
			// t=1 clamps the curve to 1 and gives zoom 0. The zoom therefore nears the full range
			// mid-way and returns to the start value at the end.
			float zoom = curve < 0f ? 1f + curve : 1f - curve;

			float distancePassed = m_Velocity * timeDelta;
			float distance = distancePassed - m_DistancePassed;

			VisCamera.Position += m_Direction * distance;
			m_DistancePassed += distance;

			VisCamera.ZoomFactor = m_ZoomStart + m_ZoomRange * zoom;

			return timeDelta < m_Duration;
		}

		public IntVector2 TargetGridPosition { get; private set; }

		private RegionView m_RegionView;
		private float m_StartTime;

		private Vector3 m_Direction;
		private float m_Distance;
		private float m_DistancePassed;
		private float m_Duration;
		private float m_Velocity;

		private float m_ZoomStart;
		private float m_ZoomRange;
	}
}
