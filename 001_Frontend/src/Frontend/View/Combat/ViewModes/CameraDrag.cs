/*
 * View mode for dragging the combat camera: while it is active, each pointer move pans the camera,
 * and on release the recent motion becomes a decelerating slide. DragStartWorldPosition and
 * CurrentWorldPosition must be set before Init, which reads both. Their difference becomes a
 * catch-up amount that Move feeds into the camera in 2.5% steps. Move also records timed camera
 * positions, which Up uses to measure release speed, and adjusts the top-border pitch when the
 * camera sits at the far Z border. The mode takes camera control and disables NUI input until
 * Dispose.
 */
using System.Collections.Generic;
using Frontend.Data;
using Frontend.View.Camera;
using GameStaticData;
using SyraLin.Draw.Components;
using SyraLin.Input;
using SyraLin.Math;

namespace Frontend.View.Combat.ViewModes
{
	public class CameraDrag : ViewMode<EModeType, CombatView>
	{
		/// <summary>
		/// A camera position sampled at a given time during the drag.
		/// </summary>
		public struct DragPosition
		{
			public float Time;
			public Vector3 Position;

			public DragPosition(float _time, Vector3 _position)
			{
				Time = _time;
				Position = _position;
			}
		}

		protected List<DragPosition> m_DragPositions = new List<DragPosition>();
		/// <summary>
		/// Step size of the catch-up: 2.5% of the initial amount, so it is spread over about 40
		/// moves.
		/// </summary>
		private Vector3 m_CameraDragPositionDelta;
		/// <summary>
		/// Catch-up amount still to apply; Move consumes it one step at a time.
		/// </summary>
		private Vector3 m_CameraDragPositionDeltaAmount;
		protected float m_CameraDragStartTime;
		/// <summary>
		/// Slide stop time and the 0.1 s window used to measure release speed. The max start speed
		/// is replaced from static data in Init.
		/// </summary>
		protected float m_AutoCameraStopTime = 0.7f;
		protected float m_DragInterpolationTime = 0.1f;
		protected float m_AutoCameraMaxStartSpeed = 50;

		private VisCameraDriverSlide m_CameraDriverSlide;
		private float m_TopBorderPitchStartRatio;
		/// <summary>
		/// Pointer Y that maps to pitch ratio 0 while the camera is at the top border; null when it
		/// is not at the border.
		/// </summary>
		private float? m_TopBorderPitchStartY;

		public Vector3? DragStartWorldPosition { get; set; }

		public Vector3? CurrentWorldPosition { get; set; }

		public CameraDrag()
			: base(EModeType.CameraDrag)
		{
		}

		public override void Init(CombatView _view)
		{
			base.Init(_view);

			m_AutoCameraMaxStartSpeed = (float)MDMain.Instance.Base.AutoCameraMaxStartSpeed;
			m_CameraDragStartTime = Application.Instance.Timer.Time;
			m_CameraDragPositionDeltaAmount = CurrentWorldPosition.Value - DragStartWorldPosition.Value;
			m_CameraDragPositionDelta = m_CameraDragPositionDeltaAmount * 0.025f;
			m_TopBorderPitchStartRatio = View.Camera.TopBorderRatio;

			View.Camera.IsControlled = true;
			Application.Instance.NUIInputEventsEnabled = false;
		}

		public override void Dispose()
		{
			DragStartWorldPosition = null;
			m_DragPositions.Clear();

			View.Camera.IsControlled = false;
			Application.Instance.NUIInputEventsEnabled = true;
			m_TopBorderPitchStartRatio = 0f;
			m_TopBorderPitchStartY = null;

			base.Dispose();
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

		public override bool Up(SyraLin.Input.Event _e)
		{
			float timeDelta = Application.Instance.Timer.Time - m_CameraDragStartTime;
			if (timeDelta > 0)
			{
				float curTime = Application.Instance.Timer.Time;
				int i;
				// Finds the oldest sample taken less than 0.1 s ago. Speed is the camera's travel
				// since that sample divided by its age; for example, 3 units in 0.05 s gives 60,
				// which is capped to the max start speed before the slide driver is added.
				for (i = 0; i < m_DragPositions.Count; ++i)
				{
					if (curTime - m_DragPositions[i].Time < m_DragInterpolationTime)
						break;
				}
				if (i < m_DragPositions.Count)
				{
					if (curTime - m_DragPositions[i].Time > 0)
					{
						Vector3 startSpeed = (View.Camera.GetCameraPosition() - m_DragPositions[i].Position) * 1 /
						                     (curTime - m_DragPositions[i].Time);

						if(startSpeed != Vector3.Zero)
						{
							m_CameraDriverSlide = new VisCameraDriverSlide(
							Vector3.Normalize(startSpeed),
							System.Math.Min(m_AutoCameraMaxStartSpeed, Vector3.Length(startSpeed)),
							m_AutoCameraStopTime);
							View.Camera.AddDriver(m_CameraDriverSlide);
						}
					}
				}
			}

			View.PopViewMode(this, true);

			return true;
		}

		public override bool Down(SyraLin.Input.Event _e)
		{
			return true;
		}

		public override bool Move(SyraLin.Input.Event _e)
		{
			// Ground point at height 0 under the pointer.
			Vector3 worldPosition = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);
			Vector3 deltaAmount = Vector3.Subtract(CurrentWorldPosition.Value, worldPosition);
			Vector3 delta = Vector3.Zero;
			// The last step takes only what remains, so the remaining amount ends up at zero.
			if (m_CameraDragPositionDeltaAmount != Vector3.Zero)
			{
				if (Vector3.Length(m_CameraDragPositionDeltaAmount) <= Vector3.Length(m_CameraDragPositionDelta))
				{
					delta = m_CameraDragPositionDeltaAmount;
					m_CameraDragPositionDeltaAmount = Vector3.Zero;
				}
				else
				{
					delta = m_CameraDragPositionDelta;
					m_CameraDragPositionDeltaAmount -= m_CameraDragPositionDelta;
				}
			}

			// The camera moves by the gap between CurrentWorldPosition and that ground point, plus
			// this move's catch-up step.
			View.Camera.Position = View.Camera.Position + deltaAmount+delta;

			if (View.Camera.PositionGround.Z >= View.Camera.MovementBorder.Max.Z)
			{
				if (!m_TopBorderPitchStartY.HasValue)
				{
						// Chooses the start Y so the current ratio maps to itself. With viewport
						// height 1000, ratio 0.2 and Y 600, the start Y is 500, and a later Y of
						// 750 gives ratio 0.5.
						m_TopBorderPitchStartY = _e.Y - m_TopBorderPitchStartRatio * (Application.Instance.ViewportHeight / 2f);
				}
				else
				{
					float ratio = MathTools.Clamp((_e.Y - m_TopBorderPitchStartY.Value) / (Application.Instance.ViewportHeight / 2f), 0f, 1f);
					View.Camera.TopBorderRatio = ratio;
				}
			}
			else
			{
				// Away from the border the pitch is reset, so the next arrival at the border
				// starts a new baseline.
				View.Camera.TopBorderRatio = 0;
				m_TopBorderPitchStartY = null;
			}

			// Object which is used to calculate the startSpeed of the deceleration
			m_DragPositions.Add(new DragPosition(Application.Instance.Timer.Time, View.Camera.Position));
			// Caps the history: past 100 samples, the oldest 50 are dropped.
			if (m_DragPositions.Count > 100)
				m_DragPositions.RemoveRange(0, 50);
			if (m_DragPositions.Count > 2)
			{
				Vector3 curSpeed = m_DragPositions[m_DragPositions.Count - 1].Position - m_DragPositions[m_DragPositions.Count - 2].Position;
				Vector3 lastSpeed = m_DragPositions[m_DragPositions.Count - 2].Position - m_DragPositions[m_DragPositions.Count - 3].Position;
				// When the last step reverses direction compared with the one before it (negative
				// dot product), the newest sample is dropped.
				if (lastSpeed != Vector3.Zero && curSpeed != Vector3.Zero && Vector3.Dot(Vector3.Normalize(lastSpeed), Vector3.Normalize(curSpeed)) < 0)
				{
					m_DragPositions.RemoveAt(m_DragPositions.Count - 1);
				}

			}
			DragStartWorldPosition = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);
			return true;
		}

		public override void Cancel()
		{
			View.PopViewMode(this, true);
		}

		/// <summary>
		/// Stops a slide started by Up, if one is still running.
		/// </summary>
		public void CancelSlide()
		{
			if (m_CameraDriverSlide != null)
			{
				if (!m_CameraDriverSlide.IsDisposed)
					m_CameraDriverSlide.Cancel();
				m_CameraDriverSlide = null;
			}
		}
	}
}
