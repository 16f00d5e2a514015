/*
 * Zoom view mode: each move event changes the camera zoom, then shifts the camera so the ground
 * point under the pointer stays under it.
 */
using SyraLin.Input;
using SyraLin.Math;

namespace Frontend.View.Combat.ViewModes
{
	public class CameraScale : ViewMode<EModeType, CombatView>
	{
		private float m_CameraScaleFactor = 1;

		public CameraScale() : base(EModeType.CameraScale)
		{
		}

		public override void Init(CombatView _view)
		{
			base.Init(_view);

			Application.Instance.NUIInputEventsEnabled = false;
		}

		public override void Dispose()
		{
			base.Dispose();

			Application.Instance.NUIInputEventsEnabled = true;
		}

		public override void Pause(EModeType _type)
		{
			base.Pause(_type);

			View.PopViewMode(this, false);
		}

		public override void Update(float _deltaTime)
		{
		}

		public override void UpdateTick()
		{
		}

		public override bool Down(SyraLin.Input.Event _e)
		{
			return true;
		}

		public override bool Up(SyraLin.Input.Event _e)
		{
			return true;
		}

		public override bool Move(SyraLin.Input.Event _e)
		{
			Vector3 beforeScalePos = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);

			switch (_e.Source)
			{
				case InputType.Mouse:
					// Mouse: each wheel event steps zoom by 0.01, in the direction opposite to the
					// sign of Z.
					View.Camera.ZoomFactor -= 0.01f * System.Math.Sign(_e.Z);
					break;
				case InputType.Touch:
					// Touch: Z acts as a pinch ratio on zoom+1, which is clamped to 1..2 so zoom
					// stays within 0..1. For example, zoom 0.5 with Z 1.25 gives 1.5 × 0.8 = 1.2,
					// so zoom becomes 0.2.
					View.Camera.ZoomFactor = MathTools.Clamp((View.Camera.ZoomFactor + 1) * (1 + (1 / _e.Z - 1) * m_CameraScaleFactor), 1, 2) - 1;
					break;
			}

			Vector3 afterScalePos = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);

			// Shifting the camera by the before/after difference puts the original ground point
			// back under the pointer.
			Vector3 diff = (beforeScalePos - afterScalePos);

			View.Camera.Position += diff;
			return true;
		}

		public override void Cancel()
		{
			View.PopViewMode(this, true);
		}
	}
}
