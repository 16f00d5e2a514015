/*
 * Drags the base camera so the ground point grabbed by the pointer stays under it, and flings the
 * camera onward when the pointer is released. Init needs CurrentWorldPosition and
 * DragStartWorldPosition set beforehand; it turns their gap into a smoothing step that Move
 * applies bit by bit. Each Move pans the camera, adjusts the top-border pitch ratio and records a
 * timed position sample. Up turns the recent samples into a velocity for a slide driver and pops
 * the mode; Dispose gives camera control and UI input back.
 */
using System;
using System.Collections.Generic;


using Frontend.View;

using Frontend.View.Camera;



using SyraLin.Input;
using SyraLin.Math;

namespace Frontend.View.Base.ViewModes
{
    /// <summary>
    /// ViewMode implementing the dragging of the camera of a BaseView.
    /// Will be initialized by BaseView.InputManager.
    /// </summary>
    public class CameraDrag : ViewMode<EModeType, BaseView>
    {
        /// <summary>
        /// A camera position taken at one timer time, one per Move, used by Up to work out the
        /// release velocity.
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

        protected float m_CameraDragStartTime;
        /// <summary>
        /// Sample history, kept at 100 entries or fewer by Move.
        /// </summary>
        protected List<DragPosition> m_DragPositions = new List<DragPosition>();

        protected float m_AutoCameraStopTime = 0.7f;
        /// <summary>
        /// Only samples younger than this many seconds at release are used for the fling velocity.
        /// </summary>
        protected float m_DragInterpolationTime = 0.1f;
        /// <summary>
        /// Cap on the fling speed; Init replaces this default with the value from static base data.
        /// </summary>
        protected float m_AutoCameraMaxStartSpeed = 50.0f;

        private Vector3 m_CameraDragPositionDelta;
        private Vector3 m_CameraDragPositionDeltaAmount;
        
        private VisCameraDriverSlide m_CameraDriverSlide;

        private float? m_TopBorderPitchStartY;
        /// <summary>
        /// Pitch ratio when the drag began, so that pitching at the top border carries on from it
        /// rather than jumping back to zero.
        /// </summary>
        private float m_TopBorderPitchStartRatio;

        public CameraDrag()
            : base(EModeType.CameraDrag)
        {
        }

        public override void Init(BaseView _view)
        {            
            base.Init(_view);
            m_AutoCameraMaxStartSpeed = (float)GameStaticData.MDMain.Instance.Base.AutoCameraMaxStartSpeed;
            m_CameraDragStartTime = Application.Instance.Timer.Time;

            // Both positions are read with .Value, so Init throws if either has not been set
            // before the mode starts.
            m_CameraDragPositionDeltaAmount = CurrentWorldPosition.Value - DragStartWorldPosition.Value;

            // The starting gap is spread over steps of 2.5% each; a gap of 10 units gives steps of
            // 0.25, used up after about 40 moves.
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
            m_TopBorderPitchStartRatio = 0.0f;
            m_TopBorderPitchStartY = null;
            
            base.Dispose();
        }

        public override void Pause(EModeType _type)
        {
            base.Pause(_type);
            // Any other mode taking over ends the drag, without the release fling.
            View.PopViewMode(this, false);
        }

        public override void Update(float _deltaTime)
        {
            
        }

        public override void UpdateTick()
        {
            
        }

        public override bool Up(Event _e)
        {
            float dragTime = Application.Instance.Timer.Time - m_CameraDragStartTime;
            if (dragTime > 0)
            {
                float curTime = Application.Instance.Timer.Time;
                
                var k = 0;
                // Finds the oldest sample still inside the interpolation window, so the velocity
                // covers the last 0.1 s or less of the drag.
                for (; k < m_DragPositions.Count; ++k)
                {
                    if ((curTime - m_DragPositions[k].Time) < m_DragInterpolationTime)
                    {
                        break;
                    }
                }
                if (k < m_DragPositions.Count)
                {
                    float deltaTime = curTime - m_DragPositions[k].Time;
                    if (deltaTime > 0)
                    {
                        // Velocity is distance over elapsed time: 3 units in 0.05 s gives 60,
                        // which the driver below caps at the maximum start speed.
                        Vector3 totalMove = (View.Camera.GetCameraPosition() - m_DragPositions[k].Position) * 1.0f * ( 1.0f / (curTime - m_DragPositions[k].Time));
                        if (totalMove != Vector3.Zero)
                        {
                            m_CameraDriverSlide =
                                new VisCameraDriverSlide(Vector3.Normalize(totalMove),
                                                         Math.Min(m_AutoCameraMaxStartSpeed, Vector3.Length(totalMove)),
                                                         m_AutoCameraStopTime);
                            View.Camera.AddDriver(m_CameraDriverSlide, float.MinValue);
                        }
                    }
                }
            }

            View.PopViewMode(this, true);

            return true;
        }

        public override bool Down(Event _e)
        {
            return true;
        }

        public override bool Move(Event _e)
        {
            Vector3 dragStartWorldPos = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, true), 0.0f);
            
            // CurrentWorldPosition is not changed here, so panning by this difference puts that
            // grabbed ground point back under the pointer.
            Vector3 delta = Vector3.Subtract(CurrentWorldPosition.Value, dragStartWorldPos);

            Vector3 smoothingDelta = Vector3.Zero;

            // Each move applies the step until the remaining amount is used up.
            if (m_CameraDragPositionDeltaAmount != Vector3.Zero)
            {
                smoothingDelta = m_CameraDragPositionDelta;
                m_CameraDragPositionDeltaAmount -= m_CameraDragPositionDelta;
                // The leftover is dropped once it falls under half a step, so no tiny final step
                // is taken.
                if (Vector3.Length(m_CameraDragPositionDeltaAmount) < 0.5f * Vector3.Length(m_CameraDragPositionDelta))
                {
                    m_CameraDragPositionDeltaAmount = Vector3.Zero;
                }
            }

            View.Camera.Position += (delta + smoothingDelta);

            if (View.Camera.PositionGround.Z >= View.Camera.MovementBorder.Max.Z)
            {
                // Start at current Y position ...
                if (m_TopBorderPitchStartY == null)
                {
                    // ... except where the ratio would be already something other than zero
                    m_TopBorderPitchStartY = _e.Y - m_TopBorderPitchStartRatio * ((float)Application.Instance.ViewportHeight / 2);
                    // Can also be done with some ViewMode_Pitch.Init - parameter
                    // but would be more difficult to implement as the start ratio
                    // isn't determined yet when this line would be called
                }
                else
                {
                    // Update the ratio
                    float ratio = MathTools.Clamp((_e.Y - m_TopBorderPitchStartY.Value) / ((float)Application.Instance.ViewportHeight / 2), 0.0f, 1.0f);
                    View.Camera.TopBorderRatio = ratio;
                }
            }
            else
            {
                // Off the top border, pitching is reset and the start is taken again when the
                // border is next reached.
                View.Camera.TopBorderRatio = 0.0f;
                m_TopBorderPitchStartY = null;
            }

            m_DragPositions.Add(new DragPosition(Application.Instance.Timer.Time, View.Camera.Position));
            if (m_DragPositions.Count > 100)
            {
                // Drops the oldest half in one go instead of trimming one entry on every move.
                m_DragPositions.RemoveRange(0, 50);
            }

            if (m_DragPositions.Count > 2)
            {
                Vector3 d1 = m_DragPositions[m_DragPositions.Count - 1].Position - m_DragPositions[m_DragPositions.Count - 2].Position;
                Vector3 d2 = m_DragPositions[m_DragPositions.Count - 2].Position - m_DragPositions[m_DragPositions.Count - 3].Position;
                // If the last two steps point in opposite directions, the newest sample is
                // dropped, so the fling does not use a sample taken just after a turn.
                if (d2 != Vector3.Zero && d1 != Vector3.Zero && Vector3.Dot(d2.Normalized, d1.Normalized) < 0.0f)
                {
                    m_DragPositions.RemoveAt(m_DragPositions.Count - 1);
                }
            }

            // Holds the latest ground point under the pointer; Dispose clears it.
            DragStartWorldPosition = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, true), 0.0f);

            return true;
        }

        public override void Cancel()
        {
            View.PopViewMode(this, true);
        }

        /// <summary>
        /// Stops the slide started on release, if it is still running.
        /// </summary>
        public void CancelSlide()
        {
            if (m_CameraDriverSlide != null)
            {
                if (!m_CameraDriverSlide.IsDisposed)
                {
                    m_CameraDriverSlide.Cancel();
                }
                m_CameraDriverSlide = null;
            }
        }

        public Vector3? DragStartWorldPosition { get; set; }
        public Vector3? CurrentWorldPosition { get; set; }
    }
}
