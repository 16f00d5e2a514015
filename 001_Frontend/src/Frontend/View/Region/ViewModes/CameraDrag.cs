/*
 * Pans the region camera while a pointer drags and, on release, hands the camera a sliding driver
 * so it coasts on. DragStartWorldPosition and CurrentWorldPosition must be set before Init, which
 * takes control of the camera and turns off NUI input events; Dispose gives both back. Each Move
 * shifts the camera by the pointer's ground movement plus a share of the offset measured at Init,
 * and logs a timed camera position. Up turns the most recent of those samples into a release
 * velocity, starts the slide and pops the mode.
 */
using System;
using System.Collections.Generic;
using SyraLin.Input;
using Frontend.View.Camera;

namespace Frontend.View.Region.ViewModes
{
    public class CameraDrag : ViewMode<EModeType, RegionView>
    {
        /// <summary>
        /// One timed camera position sample: Move appends these in time order, and Up reads them
        /// back to estimate the release speed.
        /// </summary>
        public struct DragPosition
        {
            public float Time;
            public SyraLin.Math.Vector3 Position;

            public DragPosition(float _time, SyraLin.Math.Vector3 _position)
            {
                Time = _time;
                Position = _position;
            }
        }

        protected float m_CameraDragStartTime; // Time at which we started the drag
        protected float m_AutoCameraStopTime = 1.0f; // Seconds
        /// <summary>
        /// Up measures the release speed from the oldest sample that is younger than this many
        /// seconds.
        /// </summary>
        protected float m_DragInterpolationTime = 0.1f; // seconds

        /// <summary>
        /// Share of the Init offset fed in per Move, 2.5% of it, so a 4-unit offset arrives at 0.1
        /// per Move over 40 moves.
        /// </summary>
        private SyraLin.Math.Vector3 m_CameraDragPositionDelta;
        private SyraLin.Math.Vector3 m_CameraDragPositionDeltaAmount;

        // Last recorded positions while dragging
        protected List<DragPosition> m_DragPositions = new List<DragPosition>();
        /// <summary>
        /// Kept after Up so that CancelSlide can stop a slide that is still running on the camera.
        /// </summary>
        private VisCameraDriverSlide m_CameraDriverSlide;
        private float m_CameraStartHeight;

        protected float m_AutoCameraMaxStartSpeed = 50.0f;

        public CameraDrag()
            : base(EModeType.CameraDrag)
        {

        }

        public override void Init(RegionView _view)
        {
            base.Init(_view);

            m_AutoCameraMaxStartSpeed = (float)GameStaticData.MDMain.Instance.Region.AutoCameraMaxStartSpeed;

            m_CameraDragStartTime = Application.Instance.Timer.Time;
            // Both positions must be set before Init, because .Value throws on a null nullable.
            m_CameraDragPositionDeltaAmount = CurrentWorldPosition.Value - DragStartWorldPosition.Value;
            m_CameraDragPositionDelta = m_CameraDragPositionDeltaAmount * 0.025f;

            m_CameraStartHeight = View.Camera.Position.Y;

            View.Camera.IsControlled = true;

            // Deselect Selection
            if (_view.ViewMode.Type != EModeType.MoveBase)
            {
                // While the view's mode is MoveBase, the current selection is kept through the
                // drag.
                View.SelectedEntity = null;
            }

            Application.Instance.NUIInputEventsEnabled = false;
        }

        public SyraLin.Math.Vector3? DragStartWorldPosition { get; set; }
        public SyraLin.Math.Vector3? CurrentWorldPosition { get; set; }

        public override void Dispose()
        {
            DragStartWorldPosition = null;

            m_DragPositions.Clear();

            View.Camera.IsControlled = false;

            Application.Instance.NUIInputEventsEnabled = true;

            base.Dispose();
        }

        public override void Pause(EModeType _type)
        {
            base.Pause(_type);

            // Pausing ends the drag outright: the mode pops itself instead of waiting to resume.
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
            // A drag time of zero skips the slide and only pops the mode.
            float dragTime = Application.Instance.Timer.Time - m_CameraDragStartTime;

            if (dragTime > 0)
            {
                float curTime = Application.Instance.Timer.Time;

                int index = 0;

                // Samples are in time order, so the loop stops at the oldest one younger than
                // m_DragInterpolationTime; if every sample is older, index ends at Count and no
                // slide starts.
                for (; index < m_DragPositions.Count; index++)
                {
                    if (curTime - m_DragPositions[index].Time < m_DragInterpolationTime)
                    {
                        break;
                    }
                }

                if (index < m_DragPositions.Count)
                {
                    float time = curTime - m_DragPositions[index].Time;

                    if (time > 0)
                    {
                        // Example: if the camera moved 3 units since a sample taken 0.05 s ago,
                        // the speed is 60, and the Min below clamps it to the cap, which defaults
                        // to 50.
                        SyraLin.Math.Vector3 v = (View.Camera.GetCameraPosition() - m_DragPositions[index].Position) * 1.0f / time;

                        if (v != SyraLin.Math.Vector3.Zero)
                        {
                            m_CameraDriverSlide = new VisCameraDriverSlide(SyraLin.Math.Vector3.Normalize(v), Math.Min(m_AutoCameraMaxStartSpeed, SyraLin.Math.Vector3.Length(v)), m_AutoCameraStopTime);

                            View.Camera.AddDriver(m_CameraDriverSlide, float.MinValue);
                        }
                    }
                }
            }

            // The mode is popped whether or not a slide started; the slide driver was added to the
            // camera, not to this mode.
            View.PopViewMode(this, true);

            return true;
        }

        public override bool Down(SyraLin.Input.Event _e)
        {
            return true;
        }

        public override bool Move(SyraLin.Input.Event _e)
        {
            // This is the ground point at height 0 under the pointer. delta is
            // CurrentWorldPosition minus this point, so the camera moves opposite to the pointer's
            // ground movement.
            SyraLin.Math.Vector3 _currentWorldPosition = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);

            SyraLin.Math.Vector3 delta = SyraLin.Math.Vector3.Subtract(CurrentWorldPosition.Value, _currentWorldPosition);

            SyraLin.Math.Vector3 deltaExtra = SyraLin.Math.Vector3.Zero;

            if (m_CameraDragPositionDeltaAmount != SyraLin.Math.Vector3.Zero)
            {
                deltaExtra = SyraLin.Math.Vector3.Length(m_CameraDragPositionDeltaAmount) > SyraLin.Math.Vector3.Length(m_CameraDragPositionDelta) ? m_CameraDragPositionDelta : m_CameraDragPositionDeltaAmount;
                // The last step takes whatever is left, so the leftover amount ends at exactly
                // zero and this check stops adding the step.
                m_CameraDragPositionDeltaAmount -= deltaExtra;
            }

            View.Camera.Position += delta + deltaExtra;

            m_DragPositions.Add(new DragPosition(Application.Instance.Timer.Time, View.Camera.Position));

            // Caps the history: at 101 samples the oldest 50 are dropped, which leaves 51.
            if (m_DragPositions.Count > 100)
            {
                m_DragPositions.RemoveRange(0, 50);
            }

            if (m_DragPositions.Count > 2)
            {
                var dPrev = (m_DragPositions[m_DragPositions.Count - 1].Position - m_DragPositions[m_DragPositions.Count - 2].Position);
                var dPrevprev = (m_DragPositions[m_DragPositions.Count - 2].Position - m_DragPositions[m_DragPositions.Count - 3].Position);

                // A negative dot product means the last step turned more than 90 degrees from the
                // one before, so the newest sample is dropped. Zero-length steps are left alone
                // because they can't be normalized.
                if (dPrevprev != SyraLin.Math.Vector3.Zero && dPrev != SyraLin.Math.Vector3.Zero && SyraLin.Math.Vector3.Dot(dPrevprev.Normalized, dPrev.Normalized) < 0)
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
        /// Once the reference is cleared, further calls do nothing. A driver that is already
        /// disposed is only forgotten, not cancelled.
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
    }
}
