/*
 * Scrolls the camera by a direction-times-velocity step on every Update call, not scaled by frame
 * time, until Stop is called. The setters let a caller change the direction and the speed while
 * the scroll runs.
 */
using SyraLin.Math;

namespace Frontend.View.Camera
{
	public class VisCameraDriverScrolling : VisCameraDriver
	{
		public VisCameraDriverScrolling (Vector3 _direction, Vector3 _velocity)
		{
			m_Direction = _direction;
			m_Velocity = _velocity;
		}

		protected override bool InitInternal ()
		{
			return true;
		}

		public override bool Update ()
		{
			VisCamera.Position += m_Direction * m_Velocity;

			return !m_IsCanceled;
		}

		public SyraLin.Math.Vector3 Direction
		{
			set
			{
				if (m_Direction == value) {
					return;
				}

				m_Direction = value;
			}
		}

		public SyraLin.Math.Vector3 Velocity
		{
			set
			{
				if (m_Velocity == value) {
					return;
				}

				m_Velocity = value;
			}
		}

		public void Stop ()
		{
			m_IsCanceled = true;
		}

		private bool m_IsCanceled = false;

		private Vector3 m_Velocity;
		private Vector3 m_Direction;
	}
}
