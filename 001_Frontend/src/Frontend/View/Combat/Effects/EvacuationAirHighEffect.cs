/*
 * Moves a unit out of the scene over two seconds of scene time. The constructor randomly picks one
 * of three paths: straight forward, a loop that climbs and flies back along -Z, or a turn toward
 * the side of the area the unit already stands on. It builds control points scaled by the grid
 * resolution. Each frame computes a progress t and places the unit by linear interpolation or on a
 * Bezier curve. The unit is turned to follow the curve using a frame that is carried from step to
 * step, and on the back path it is also rolled half a turn. At t = 1 the effect disposes itself
 * together with the unit.
 */
using System;
using Frontend.View.Combat.VisEntities;
using SyraLin.Math;

namespace Frontend.View.Combat.Effects
{
	public class EvacuationAirHighEffect : ViewEffect<CombatView>
	{
		private enum Type
		{
			MoveForward,
			MoveLeft,
			MoveRight,
			MoveBack
		}
		
		private float m_StartTime;
		private Vector3[] m_Points;
		private Quaternion m_InitialRotation;

		private VisUnit m_Unit;
		private Vector3 m_LastPosition;
		/// <summary>
		/// A zero tangent marks that the curve frame has not been set up yet; the first nonzero
		/// movement sets it up.
		/// </summary>
		private Vector3 m_Tangent = Vector3.Zero;
		private Vector3 m_Normal;
		private Vector3 m_Binormal;
		private Type m_Type;
		
		public EvacuationAirHighEffect(CombatView _view, VisUnit _unit)
			: base (_view)
		{

			m_Unit = _unit;
			m_InitialRotation = m_Unit.Rotation;
			
			m_StartTime = View.Scene.Timer.Time;
			
			// The third entry depends on position, not chance: a unit at or left of the area
			// centre turns left, otherwise right. Each entry has a one-in-three chance.
			Type[] randomTypes = new Type[] {
				Type.MoveForward, Type.MoveBack, (m_Unit.PositionWorld.X <= View.AreaBase.Center.X) ? Type.MoveLeft : Type.MoveRight
			};
			
			m_Type = randomTypes[m_Unit.RNDInt.Next(randomTypes.Length)];
			
			switch (m_Type)
			{
			case Type.MoveForward:
				{
					m_Points = new Vector3[2];
					m_Points[0] = m_Unit.PositionWorld;
					// Rises one cell and moves five cells along +Z, each axis scaled by
					// GridResolution.
					m_Points[1] = m_Unit.PositionWorld + new Vector3(0, 1, 5) * View.GridResolution;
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
				
			case Type.MoveBack:
				{
					// Goes 1.5 cells forward, climbs 2 cells, then heads 20 cells back along -Z,
					// giving the curve a loop.
					m_Points = new Vector3[8];
					m_Points[0] = m_Unit.PositionWorld;
					m_Points[1] = m_Unit.PositionWorld + new Vector3(0, 0, 1.5f) * View.GridResolution;
					
					m_Points[2] = m_Unit.PositionWorld + new Vector3(0, 1, 1.5f) * View.GridResolution;

					m_Points[3] = m_Unit.PositionWorld + new Vector3(0, 2, 1.5f) * View.GridResolution;
					m_Points[4] = m_Unit.PositionWorld + new Vector3(0, 2, 0) * View.GridResolution;
					m_Points[5] = m_Unit.PositionWorld + new Vector3(0, 2, -5) * View.GridResolution;
					m_Points[6] = m_Unit.PositionWorld + new Vector3(0, 2, -10) * View.GridResolution;
					m_Points[7] = m_Unit.PositionWorld + new Vector3(0, 2, -20) * View.GridResolution;
					break;
				}
			}
		}

		public override void Dispose ()
		{
			if (m_Unit != null)
			{
				// The effect owns the unit, and disposing it removes the unit too.
				m_Unit.Dispose();
				m_Unit = null;
			}
			
			base.Dispose ();
		}
		
		public override void OnNextFrame(float _deltaTime)
		{
			base.OnNextFrame (_deltaTime);
			
			float time = View.Scene.Timer.Time - m_StartTime;
			// Progress reaches 1 after two seconds: at 1 s elapsed t = 0.5, and at 3 s it is
			// capped to 1.
			float t = Math.Min(time/2, 1);
			
			switch (m_Type)
			{
			case Type.MoveForward:
				UpdateForward(t);
				break;

			case Type.MoveLeft:
			case Type.MoveRight:
			case Type.MoveBack:
				UpdateCurve(t);
				break;
			}
			
			// Exact comparison works because Math.Min returns exactly 1 once the cap is hit.
			if (t == 1)
			{
				Dispose();
			}
		}
		
		private void UpdateForward(float _ratio)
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
				// On the first moving frame only the frame is seeded: normal = up × tangent and
				// binormal = -(normal × tangent). The rotation is applied from the next frame on.
				if (m_Tangent == Vector3.Zero)
				{
					m_Tangent = Vector3.Normalize(movement);
					m_Normal = Vector3.Normalize(Vector3.Cross(new Vector3(0, 1, 0), m_Tangent));
					m_Binormal = -Vector3.Normalize(Vector3.Cross(m_Normal, m_Tangent));
				}
				else
				{
					m_Tangent = Vector3.Normalize(movement);
					
					// The new normal comes from the previous binormal, so the frame turns only as
					// far as the tangent does. The out arguments write the updated normal and
					// binormal back into the fields.
					Quaternion rotation = Quaternion.FromMatrix(GenerateRotationMatrix(m_Normal, m_Binormal, m_Tangent, out m_Normal, out m_Binormal));
					Quaternion roll = Quaternion.Identity;
					if (m_Type == Type.MoveBack)
					{
						// The roll runs from 0 while the ratio is up to 0.3 to a full half turn at
						// 0.5. For example, a ratio of 0.4 gives (0.4 − 0.3) / 0.2 = 0.5, which is
						// a 90° roll about the tangent.
						roll = DoHalfRoll(MathTools.Clamp((_ratio - 0.3f) / 0.2f, 0, 1), m_Tangent);
					}
					// The start rotation is kept and combined with the path frame and the roll.
					m_Unit.Rotation = roll * rotation * m_InitialRotation;
				}
			}
		}
		
		private Quaternion DoHalfRoll(float _ratio, Vector3 axis)
		{
			// A ratio of 1 gives π radians, which is half a turn.
			return Quaternion.FromAxisAngle(axis, _ratio * (float)Math.PI);
		}
		
		/// <summary>
		/// The rows of the matrix hold the normal, binormal and tangent; the fourth row and column
		/// stay as identity.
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
