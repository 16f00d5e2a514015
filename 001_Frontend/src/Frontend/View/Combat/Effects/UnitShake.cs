/*
 * Shakes a unit's mesh sideways for a set duration by offsetting its local coordinates. At each
 * update interval the direction jumps to a new angle. The offset shrinks linearly to zero, and
 * Dispose puts the mesh back at zero offset.
 */
using System;
using SyraLin.Math;
using Frontend.View.Combat.VisEntities;

namespace Frontend.View.Combat.Effects
{
	public class UnitShake : ViewEffect<CombatView>
	{
		private VisUnit m_VisUnit;
		
		private float m_Duration;
		private System.Random m_RND;
		private float m_Radius;
		private int m_Angle;
		
		private float m_StartTime;
		private float m_LastUpdateTime;
		private float m_UpdateInterval;
		
		public UnitShake(CombatView _view, VisUnit _visUnit, float _duration, float _radius, float _updateInterval)
			: base(_view)
		{
			m_VisUnit = _visUnit;

			m_Radius = 0.05f;
			m_Duration = _duration;
			
			m_UpdateInterval = _updateInterval;
			
			m_RND = new System.Random();
			// The starting angle is a whole degree from 0 to 359.
			m_Angle = m_RND.Next(0, 360);
			
			m_StartTime = View.Scene.Timer.Time;
			m_LastUpdateTime = 0.0f;
		}

		public override void Dispose ()
		{
			if (m_VisUnit != null && !m_VisUnit.IsDisposed)
			{
				// Resets the mesh offset so the unit is not left shifted.
				m_VisUnit.MeshNode.SetLocalCoordinates(new CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(Vector3.Zero)));
			}
			m_VisUnit = null;
			base.Dispose ();
		}
		
		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame (_deltaTime);
			
			float deltaTime = View.Scene.Timer.Time - m_StartTime;
			
			// The effect also ends early if the unit has been disposed in the meantime.
			if (deltaTime > m_Duration || m_VisUnit.IsDisposed)
			{
				Dispose();
				return;
			}
			
			if (deltaTime - m_LastUpdateTime > m_UpdateInterval)
			{
				// Steps of 60–119°; modulo keeps 0–359, e.g. 350 + 75 = 425 → 65.
				m_Angle += 60 + m_RND.Next(0, 60);
				m_Angle %= 360;
				m_LastUpdateTime = deltaTime;
			}
			
			// With a 1 s duration and 0.25 s elapsed, the amplitude is 0.05 × 0.75 = 0.0375.
			float ratio = deltaTime / m_Duration;
			
			// Sine on X and cosine on Z: an angle of 0 pushes along +Z.
			float deltaX = (float)(Math.Sin(MathTools.DegreesToRadians(m_Angle)) * m_Radius * (1.0f - ratio));
			float deltaZ = (float)(Math.Cos(MathTools.DegreesToRadians(m_Angle)) * m_Radius * (1.0f - ratio));
			Vector3 delta = new Vector3(deltaX, 0.0f, deltaZ);
			
			m_VisUnit.MeshNode.SetLocalCoordinates(new CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(delta)));
		}
	}
}
