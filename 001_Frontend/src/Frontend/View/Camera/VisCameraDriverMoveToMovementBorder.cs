/*
 * Pushes the camera back inside its movement border once its ground position has left it, checking
 * X and Z separately every frame. InitInternal rejects a non-positive speed and derives a speed
 * for each side from that side's allowed oversize distance. Update moves the camera by an amount
 * scaled by how far past the border it is and by the frame time, and snaps to the border instead
 * of crossing it.
 */
using System;
using Magma.Math;
using SyraLin.Math;

namespace Frontend.View.Camera
{
	public class VisCameraDriverMoveToMovementBorder : VisCameraDriver
	{
		public VisCameraDriverMoveToMovementBorder (float _velocityPerGridField)
		{
			m_VelocityPerGridField = _velocityPerGridField;
		}

		protected override bool InitInternal ()
		{
			if (m_VelocityPerGridField <= 0f) {
				return false;
			}

			m_StartTime = View.Scene.Timer.Time;

			m_Velocity = new VisCamera.RectMargin ();
			// Each side's speed is its maximum oversize distance times the speed per grid field,
			// so a side that allows a larger overshoot is pulled back faster.
			m_Velocity.Left = VisCamera.MaxOverSizeDistance.Left * m_VelocityPerGridField;
			m_Velocity.Right = VisCamera.MaxOverSizeDistance.Right * m_VelocityPerGridField;
			m_Velocity.Top = VisCamera.MaxOverSizeDistance.Top * m_VelocityPerGridField;
			m_Velocity.Bottom = VisCamera.MaxOverSizeDistance.Bottom * m_VelocityPerGridField;

			return true;
		}

		public override bool Update ()
		{


			Vector3 positionGround = VisCamera.PositionGround;
			// Stays true only when neither axis is outside the border, so Update returns false as
			// soon as the ground position is inside on both axes.
			bool isOutOfBounds = true;

			Vector3 position = Vector3.Zero;

			if (positionGround.X < VisCamera.MovementBorder.Min.X) {	// Left
				float distance = Math.Abs (VisCamera.MovementBorder.Min.X - positionGround.X);
				// Example: border min X 0, ground X -5 and a left oversize of 10 give a factor of
				// 0.5 before easing; the factor reaches 1 at or beyond the full oversize.
				float moveFactor = MathTools.Clamp (distance / VisCamera.MaxOverSizeDistance.Left, 0f, 1f);
				moveFactor = Easing.OutQuad (moveFactor);

				position.X = m_Velocity.Left * moveFactor * View.Scene.Timer.Delta;

				// If this step would reach or pass the border, it is cut so that it lands exactly
				// on the border.
				if (positionGround.X + position.X >= VisCamera.MovementBorder.Min.X) {
					position.X = VisCamera.MovementBorder.Min.X - positionGround.X;
				}

				isOutOfBounds = false;

			} else if (positionGround.X > VisCamera.MovementBorder.Max.X) {	// Right
				float distance = Math.Abs (VisCamera.MovementBorder.Max.X - positionGround.X);
				float moveFactor = MathTools.Clamp (distance / VisCamera.MaxOverSizeDistance.Right, 0f, 1f);
				moveFactor = Easing.OutQuad (moveFactor);

				position.X = -(m_Velocity.Right * moveFactor) * View.Scene.Timer.Delta;

				if (positionGround.X + position.X <= VisCamera.MovementBorder.Max.X) {
					position.X = VisCamera.MovementBorder.Max.X - positionGround.X;
				}

				isOutOfBounds = false;
			}

			if (positionGround.Z < VisCamera.MovementBorder.Min.Z) {	// Top
				float distance = Math.Abs (VisCamera.MovementBorder.Min.Z - positionGround.Z);
				float moveFactor = MathTools.Clamp (distance / VisCamera.MaxOverSizeDistance.Bottom, 0f, 1f);
				moveFactor = Easing.OutQuad (moveFactor);

				position.Z = m_Velocity.Top * moveFactor * View.Scene.Timer.Delta;

				if (positionGround.Z + position.Z >= VisCamera.MovementBorder.Min.Z) {
					position.Z = VisCamera.MovementBorder.Min.Z - positionGround.Z;
				}

				isOutOfBounds = false;

			} else if (positionGround.Z > VisCamera.MovementBorder.Max.Z) {	// Bottom
				float distance = Math.Abs (VisCamera.MovementBorder.Max.Z - positionGround.Z);
				float moveFactor = MathTools.Clamp (distance / VisCamera.MaxOverSizeDistance.Top, 0f, 1f);

				// Unlike the other sides, this factor is not eased, and it lowers a positive
				// TopBorderRatio to the current factor but never raises it.
				if (VisCamera.TopBorderRatio > 0f && moveFactor < VisCamera.TopBorderRatio)
				{
					VisCamera.TopBorderRatio = moveFactor;
				}

				position.Z = -(m_Velocity.Bottom * moveFactor) * View.Scene.Timer.Delta;

				if (positionGround.Z + position.Z <= VisCamera.MovementBorder.Max.Z) {
					position.Z = VisCamera.MovementBorder.Max.Z - positionGround.Z;
				}

				isOutOfBounds = false;
			}

			VisCamera.Position += position;

			return !isOutOfBounds;
		}

		private float m_VelocityPerGridField;

		private float m_StartTime;
		private VisCamera.RectMargin m_Velocity;
	}
}
