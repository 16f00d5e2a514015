/*
 * Moves the camera in a straight line over a fixed time so that a given world position ends up
 * under a given screen point. InitInternal turns the target into a camera goal and a direction,
 * and Update advances the camera by elapsed timer time, returning false once the full distance is
 * covered.
 */
using SyraLin.Math;

namespace Frontend.View.Camera
{
	public class VisCameraDriverFocusPosition : VisCameraDriver
	{
		public VisCameraDriverFocusPosition (Vector3 _targetPosition, Vector2 _screenFocusPoint, float _duration)
		{
			m_TargetPosition = _targetPosition;
			m_ScreenFocusPoint = _screenFocusPoint;
			m_Duration = _duration;
		}

		protected override bool InitInternal ()
		{
			// Offset from the camera to the world point seen at the focus point (height argument
			// 0); subtracting it from the target gives a camera goal that shows the target there.
			Vector3 position = View.GetWorldPositionFromRay (View.GetScreenToWorldRay (m_ScreenFocusPoint), 0f) - VisCamera.Position;
			m_TargetPosition -= position;

			if (m_TargetPosition == VisCamera.Position) {
				return false;
			}

			m_Direction = (m_TargetPosition - VisCamera.Position).Normalized;
			m_Distance = Vector3.Distance (VisCamera.Position, m_TargetPosition);
			m_DistancePassed = 0f;
			m_StartTime = View.Scene.Timer.Time;

			return true;
		}

		public override bool Update ()
		{
			float timeDelta = View.Scene.Timer.Time - m_StartTime;
			float relativeTime = MathTools.Clamp (timeDelta / m_Duration, 0f, 1f);
			// Moves only the part of the linear path not yet covered, so the camera ends at the
			// goal however the frames fall.
			float distance = m_Distance * relativeTime - m_DistancePassed;

			VisCamera.Position += m_Direction * distance;

			m_DistancePassed += distance;

			return m_Distance != m_DistancePassed;
		}

		private Vector3 m_TargetPosition;
		private float m_StartTime;

		private Vector3 m_Direction;
		private float m_Distance;
		private float m_DistancePassed;
		private float m_Duration;

		private Vector2 m_ScreenFocusPoint;
	}
}
