/*
 * Moves a unit out of the scene over two seconds of scene time, choosing at random to fly straight
 * forward, straight up, or along a turn toward its own side of the area. Straight paths are
 * interpolated linearly. Turns follow a Bezier curve, and the unit is rotated with a frame carried
 * from frame to frame. When progress reaches 1 the effect disposes itself and the unit it owns.
 */
using System;
using Frontend.View.Combat.VisEntities;
using SyraLin.Math;

namespace Frontend.View.Combat.Effects
{
	public class EvacuationAirLowEffect : ViewEffect<CombatView>
	{
		private enum Type
		{
			MoveUp,
			MoveForward,
			MoveLeft,
			MoveRight
		}
		
		private float m_StartTime;
		private Vector3[] m_Points;
		private Quaternion m_InitialRotation;

		private VisUnit m_Unit;
		private Vector3 m_LastPosition;
		/// <summary>
		/// A zero tangent means the curve frame has not been seeded yet.
		/// </summary>
		private Vector3 m_Tangent = Vector3.Zero;
		private Vector3 m_Normal;
		private Vector3 m_Binormal;
		
		private Type m_Type;
		
		public EvacuationAirLowEffect(CombatView _view, VisUnit _unit)
			: base (_view)
		{
			
			m_Unit = _unit;
			m_InitialRotation = m_Unit.Rotation;
			
			m_StartTime = View.Scene.Timer.Time;
			
			// Left or right is decided by the unit's X against the area centre, so only the choice
			// among the three entries is random.
			Type[] randomTypes = new Type[] {
				Type.MoveForward, Type.MoveUp, (m_Unit.PositionWorld.X <= View.AreaBase.Center.X) ? Type.MoveLeft : Type.MoveRight
			};
			
			m_Type = randomTypes[m_Unit.RNDInt.Next(randomTypes.Length)];
			
			switch (m_Type)
			{
			case Type.MoveForward:
				{
					m_Points = new Vector3[2];
					m_Points[0] = m_Unit.PositionWorld;
					m_Points[1] = m_Unit.PositionWorld + new Vector3(0, 1, 5) * View.GridResolution;
					break;
				}
				
			case Type.MoveUp:
				{
					m_Points = new Vector3[2];
					m_Points[0] = m_Unit.PositionWorld;
					// Straight up ten cells, scaled per axis by GridResolution.
					m_Points[1] = m_Unit.PositionWorld + new Vector3(0, 10, 0) * View.GridResolution;
					break;
				}
				
			case Type.MoveLeft:
				{
					m_Points = new Vector3[3];
					m_Points[0] = m_Unit.PositionWorld;
					m_Points[1] = m_Unit.PositionWorld + new Vector3(0, 0, 3) * View.GridResolution;
					m_Points[2] = m_Unit.PositionWorld + new Vector3(-10, 1, 3) * View.GridResolution;
					break;
				}
				
			case Type.MoveRight:
				{
					m_Points = new Vector3[3];
					m_Points[0] = m_Unit.PositionWorld;
					m_Points[1] = m_Unit.PositionWorld + new Vector3(0, 0, 3) * View.GridResolution;
					m_Points[2] = m_Unit.PositionWorld + new Vector3(10, 1, 3) * View.GridResolution;
					break;
				}
			}
		}

		public override void Dispose ()
		{
			if (m_Unit != null)
			{
				m_Unit.Dispose();
				m_Unit = null;
			}
			
			base.Dispose ();
		}
		
		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame (_deltaTime);
			
			float time = View.Scene.Timer.Time - m_StartTime;
			// For example, 1.5 s elapsed gives t = 0.75; from 2 s on, t stays at 1.
			float t = Math.Min(time/2, 1);
			
			switch (m_Type)
			{
			case Type.MoveUp:
			case Type.MoveForward:
				UpdateLinear(t);
				break;
				
			case Type.MoveLeft:
			case Type.MoveRight:
				UpdateCurve(t);
				break;
			}
			
			// Exact comparison holds because Math.Min yields exactly 1 at the cap.
			if (t == 1)
			{
				Dispose();
			}
		}
		
		private void UpdateLinear(float _ratio)
		{
			m_Unit.PositionWorld = Vector3.Lerp(m_Points[0], m_Points[1], _ratio);
		}
		
		private void UpdateCurve(float _ratio)
		{
			m_LastPosition = m_Unit.PositionWorld;
			m_Unit.PositionWorld = MathTools.GetBezierPoint(_ratio, m_Points, 0, m_Points.Length);
			
			Vector3 movement = m_Unit.PositionWorld - m_LastPosition;
			if (movement != Vector3.Zero)
			{
				// The first moving frame only seeds normal and binormal from the world up axis.
				// The rotation starts on the following frame.
				if (m_Tangent == Vector3.Zero)
				{
					m_Tangent = Vector3.Normalize(movement);
					m_Normal = Vector3.Normalize(Vector3.Cross(new Vector3(0, 1, 0), m_Tangent));
					m_Binormal = -Vector3.Normalize(Vector3.Cross(m_Normal, m_Tangent));
				}
				else
				{
					m_Tangent = Vector3.Normalize(movement);
					
					// The new normal is derived from the previous binormal, so the frame follows
					// the curve without twisting. The out arguments update the stored fields.
					Quaternion rotation = Quaternion.FromMatrix(GenerateRotationMatrix(m_Normal, m_Binormal, m_Tangent, out m_Normal, out m_Binormal));
					m_Unit.Rotation = rotation * m_InitialRotation;
				}
			}
		}
		
		/// <summary>
		/// Builds a rotation whose rows are the normal, binormal and new tangent.
		/// </summary>
		private Matrix GenerateRotationMatrix(Vector3 _normal0, Vector3 _binormal0, Vector3 _tangent1, out Vector3 normal1, out Vector3 binormal1)
		{
			normal1 = Vector3.Normalize(Vector3.Cross(_binormal0, _tangent1));
			binormal1 = Vector3.Normalize(Vector3.Cross(_tangent1, normal1));
			Matrix result = Matrix.Identity;
			result.M11 = normal1.X;
			result.M12 = normal1.Y;
			result.M13 = normal1.Z;
			result.M14 = 0.0f;
			result.M21 = binormal1.X;
			result.M22 = binormal1.Y;
			result.M23 = binormal1.Z;
			result.M24 = 0.0f;
			result.M31 = _tangent1.X;
			result.M32 = _tangent1.Y;
			result.M33 = _tangent1.Z;
			result.M34 = 0.0f;
			return result;
		}
	}
}
