/*
 * Slides the camera along a direction with a starting speed that slows evenly to zero over the
 * duration, with all values kept as per-component vectors. Update moves the camera by the increase
 * in travelled distance since the last call, and returns false at the end of the duration or after
 * Cancel.
 */
using System;
using SyraLin.Math;

namespace Frontend.View.Camera
{
	public class VisCameraDriverSlide : VisCameraDriver
	{
		public VisCameraDriverSlide (SyraLin.Math.Vector3 _direction, float _startSpeed, float _duration)
		{
			m_Direction = _direction;
			m_Duration = new SyraLin.Math.Vector3(_duration, _duration, _duration);
			// The Y speed is zero, so the slide only covers X and Z.
			m_iStartSpeed = new SyraLin.Math.Vector3 (_startSpeed, 0f, _startSpeed);
		}

		protected override bool InitInternal ()
		{
			m_StartTime = new SyraLin.Math.Vector3(View.Scene.Timer.Time, View.Scene.Timer.Time, View.Scene.Timer.Time);
			// This deceleration brings the speed to zero exactly when the duration ends.
			m_iAcceleration = -(m_iStartSpeed / m_Duration);

			return true;
		}

		public override bool Update ()
		{
			SyraLin.Math.Vector3 timeDelta = new SyraLin.Math.Vector3(Math.Min (View.Scene.Timer.Time - m_StartTime.X, m_Duration.X),
			                                                                    Math.Min (View.Scene.Timer.Time - m_StartTime.Y, m_Duration.Y),
			                                                                    Math.Min (View.Scene.Timer.Time - m_StartTime.Z, m_Duration.Z));

			// At full duration this is half the start speed times the duration: speed 10 over 2
			// seconds covers 10 units, scaled by the direction.
			SyraLin.Math.Vector3 distancePassed = m_iStartSpeed * timeDelta +  0.5f * m_iAcceleration * timeDelta * timeDelta;
			SyraLin.Math.Vector3 distance = m_Direction * (distancePassed - m_DistancePassed);
			m_DistancePassed = distancePassed;

			VisCamera.Position += distance;

			return timeDelta != m_Duration && !m_IsCanceled;
		}

		public void Cancel ()
		{
			m_IsCanceled = true;
		}

		private bool m_IsCanceled;

		private SyraLin.Math.Vector3 m_StartTime;

		private SyraLin.Math.Vector3 m_DistancePassed = SyraLin.Math.Vector3.Zero;
		private SyraLin.Math.Vector3 m_Direction = SyraLin.Math.Vector3.Zero;

		private SyraLin.Math.Vector3 m_iStartSpeed = SyraLin.Math.Vector3.Zero;
		private SyraLin.Math.Vector3 m_iAcceleration = SyraLin.Math.Vector3.Zero;

		private SyraLin.Math.Vector3 m_Duration;
	}
}
