/*
 * Shakes the camera on the ground plane for a set time. Each Update replaces the last frame's
 * offset with a new one on a circle whose radius shrinks linearly to zero, and the angle jumps
 * once per update interval.
 */
using System;
using SyraLin.Math;

namespace Frontend.View.Camera
{
	public class VisCameraDriverShake : VisCameraDriver
	{
		public VisCameraDriverShake (float _duration, float _radius, float _updateInterval)
		{
			m_Duration = _duration;
			m_Radius = _radius;
			m_UpdateInterval = _updateInterval;
			m_RND = new Random ();
		}

		protected override bool InitInternal ()
		{
			m_Angle = m_RND.Next (0, 360);
			m_StartTime = View.Scene.Timer.Time;
			m_LastUpdateTime = 0f;
			m_LastPositionDelta = SyraLin.Math.Vector3.Zero;

			return true;
		}

		public override bool Update ()
		{
			float timeDelta = View.Scene.Timer.Time - m_StartTime;
			if (timeDelta > m_Duration) {
				return false;
			}

			if (timeDelta - m_LastUpdateTime > m_UpdateInterval) {
				// Advances the angle by 60 to 119 degrees, so consecutive offsets point clearly
				// apart.
				m_Angle += 60 + m_RND.Next (0, 60);
				m_Angle %= 360;

				m_LastUpdateTime = timeDelta;
			}

			float relativeTime = timeDelta / m_Duration;

			float x = (float)(Math.Sin (MathTools.DegreesToRadians (m_Angle)) * m_Radius * (1f - relativeTime));
			float z = (float)(Math.Cos (MathTools.DegreesToRadians (m_Angle)) * m_Radius * (1f - relativeTime));

			Vector3 shake = new Vector3 (x, 0f, z);
			// Removing the previous offset first keeps the shake from accumulating; with radius 2
			// at half the duration, the offset is 1 unit long.
			VisCamera.Position += -m_LastPositionDelta + shake;

			m_LastPositionDelta = shake;

			return true;
		}

		private Vector3 m_LastPositionDelta;
		private float m_Duration;
		private Random m_RND;
		private float m_Radius;
		private int m_Angle;
		private float m_StartTime;
		private float m_LastUpdateTime;
		private float m_UpdateInterval;
	}
}
