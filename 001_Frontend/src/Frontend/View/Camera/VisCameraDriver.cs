/*
 * Time-based camera animations driven frame by frame: Init binds a driver to a view and camera and
 * runs its InitInternal, then Update is called each frame until it returns false, and Dispose
 * follows. The move driver slides the camera position toward a target with optional eased ends,
 * the zoom driver interpolates the zoom factor and can run backward, and the queue driver chains
 * drivers and pauses, running each to its end in order. Timing reads View.Scene.Timer.Time, so
 * Init must come before the first Update.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace Frontend.View.Camera
{
    public abstract class VisCameraDriver
    {
        protected View View
        {
            get;
            private set;
        }

        protected VisCamera VisCamera
        {
            get;
            set;
        }

        public bool IsDisposed
        {
            get;
            private set;
        }

        public event Changed Disposed;

        /// <summary>
        /// Run by Init after View and VisCamera are set; false tells the caller the driver cannot
        /// start.
        /// </summary>
        protected abstract bool InitInternal();
        /// <summary>
        /// Called once per frame; true means still running, false means finished.
        /// </summary>
        public abstract bool Update();

        public bool Init(View _view, VisCamera _camera)
        {
            this.View = _view;
            this.VisCamera = _camera;

            return InitInternal();
        }

        /// <summary>
        /// View and VisCamera are cleared before Disposed fires, so overrides must finish using the
        /// camera before calling this base.
        /// </summary>
        public virtual void Dispose()
        {
            this.View = null;
            this.VisCamera = null;

            this.IsDisposed = true;
            if (this.Disposed != null)
            {
                this.Disposed();
            }
        }
    }


    public class VisCameraDriverMove : VisCameraDriver
    {
        private Vector3 m_TargetPosition;
        private bool m_FreeMode;

        private float m_StartTime;
        private Vector3 m_Direction;
        private float m_Distance;
        private float m_DistancePassed;
        private float m_Duration;
        private float m_DurationEaseIn;
        private float m_DurationEaseOut;
        /// <summary>
        /// Null means the move starts from wherever the camera is at Init.
        /// </summary>
        private Vector3? m_SourcePosition = null;

        public VisCameraDriverMove(Vector3 _targetPosition, float _duration, float _durationEaseIn, float _durationEaseOut, bool _bFreeMode = false)
        {
            this.m_TargetPosition = _targetPosition;
            this.m_Duration = _duration;
            this.m_DurationEaseIn = _durationEaseIn;
            this.m_DurationEaseOut = _durationEaseOut;
            this.m_FreeMode = _bFreeMode;
        }

        public VisCameraDriverMove(Vector3 _sourcePosition, Vector3 _targetPosition, float _duration, float _durationEaseIn, float _durationEaseOut, bool _bFreeMode = false) :
            this(_targetPosition, _duration, _durationEaseIn, _durationEaseOut, _bFreeMode)
        {
            this.m_SourcePosition = _sourcePosition;
        }

        protected override bool InitInternal()
        {
            // Update divides by the duration, so a zero or negative one makes the driver refuse to
            // start and a queue skip it.
            if (this.m_Duration <= 0f)
            {
                return false;
            }

            if (m_FreeMode)
            {
                this.VisCamera.FreeMode = true;
            }

            if (this.m_SourcePosition != null)
            {
                this.VisCamera.Position = this.m_SourcePosition.Value;
            }

            // Direction and length are fixed at start; Update only moves along this straight line.
            this.m_Direction = (this.m_TargetPosition - this.VisCamera.Position).Normalized;
            this.m_Distance = Vector3.Distance(this.VisCamera.Position, this.m_TargetPosition);

            this.m_DistancePassed = 0f;

            this.m_StartTime = View.Scene.Timer.Time;

            return true;
        }

        public override void Dispose()
        {
            if (m_FreeMode && this.VisCamera != null)
            {
                this.VisCamera.FreeMode = false;
            }
            base.Dispose();
        }

        public override bool Update()
        {
            float passed =
                this.View.Scene.Timer.Time - this.m_StartTime;

            float percentage = 0f;
            // Progress is a fraction of the total distance in three pieces: an eased start over
            // the first easeIn seconds scaled to easeIn/duration of the path, an eased end whose
            // base is (duration-easeOut)/duration, and linear passed/duration clamped to 0..1
            // between them and after the end.
            if (this.m_DurationEaseIn > 0f &&
                passed <= this.m_DurationEaseIn)
            {
                percentage = Magma.Math.Easing.InQuad(passed / this.m_DurationEaseIn) * this.m_DurationEaseIn / this.m_Duration;
            }
            else if (this.m_DurationEaseOut > 0f &&
                passed >= this.m_Duration - this.m_DurationEaseOut &&
                passed <= this.m_Duration)
            {
                // E.g. duration 2 and easeOut 0.5: at passed 1.5 the base is 0.75, and the eased
                // term covers the last 0.25 until passed 2.
                percentage = (this.m_Duration - this.m_DurationEaseOut) / this.m_Duration + Magma.Math.Easing.OutQuad((passed - (this.m_Duration - this.m_DurationEaseOut)) / this.m_DurationEaseOut) * this.m_DurationEaseOut / this.m_Duration;
            }
            else
            {
                percentage = SyraLin.Math.MathTools.Clamp(passed / this.m_Duration, 0f, 1f);
            }

            // Only the difference between target progress and distance already covered is applied,
            // so offsets other code adds to the camera during the move are kept. E.g. distance 10,
            // progress 0.4 and 3 covered moves 1.
            float dist = (this.m_Distance * percentage) - this.m_DistancePassed;

            this.VisCamera.Position += (this.m_Direction * dist);

            this.m_DistancePassed += dist;

            // The move ends only when the covered distance equals the total distance exactly.
            if (this.m_Distance == this.m_DistancePassed)
            {
                return false;
            }

            return true;
        }
    }

    public class VisCameraDriverQueue : VisCameraDriver
    {
        /// <summary>
        /// The running driver; null before Init, between drivers and after the queue runs dry.
        /// </summary>
        private VisCameraDriver m_CurrentDriver;
        private Queue<VisCameraDriver> m_DriverQueue = new Queue<VisCameraDriver>();

        public VisCameraDriverQueue()
        {
        }

        public override void Dispose()
        {
            if (m_CurrentDriver != null)
            {
                m_CurrentDriver.Dispose();
                m_CurrentDriver = null;
            }

            foreach (VisCameraDriver driver in m_DriverQueue)
            {
                driver.Dispose();
            }
            m_DriverQueue.Clear();

            base.Dispose();
        }

        protected override bool InitInternal()
        {
            // Also used by Update to advance; each driver started here gets this queue's view and
            // camera.
            while (this.m_DriverQueue.Count > 0)
            {
                m_CurrentDriver = m_DriverQueue.Dequeue();
                // A driver that refuses to start is disposed and the next one is tried.
                if (m_CurrentDriver.Init(View, this.VisCamera))
                {
                    return true;
                }
                m_CurrentDriver.Dispose();
                m_CurrentDriver = null;
            }
            return false;
        }

        public void AddCameraDriver(VisCameraDriver _driver)
        {
            this.m_DriverQueue.Enqueue(_driver);
        }

        public void AddPause(float _duration)
        {
            this.m_DriverQueue.Enqueue(new VisCameraDriverPause(_duration));
        }

        public override bool Update()
        {
            // With no current driver, or one disposed from outside, the queue reports finished
            // without advancing, so Init must run first to start the first entry.
            if (this.m_CurrentDriver != null&&
                !this.m_CurrentDriver.IsDisposed)
            {
                if (this.m_CurrentDriver.Update())
                {
                    return true;
                }
                else 
                {
                    // A finished driver is disposed before the next starts, so the queue keeps
                    // returning true until its last driver finishes.
                    this.m_CurrentDriver.Dispose();
                    this.m_CurrentDriver = null;
                    if (this.InitInternal())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Holds the camera still for a fixed time while taking a slot in the queue.
        /// </summary>
        private class VisCameraDriverPause : VisCameraDriver
        {
            private float m_Duration;
            private float m_StartTime;

            public VisCameraDriverPause(float _duration)
            {
                this.m_Duration = _duration;
            }

            protected override bool InitInternal()
            {
                m_StartTime = this.View.Scene.Timer.Time;

                return true;
            }

            public override bool Update()
            {
                float passed = this.View.Scene.Timer.Time - m_StartTime;
                float percentage = SyraLin.Math.MathTools.Clamp(passed / m_Duration, 0f, 1f);

                // Ends once elapsed time reaches the duration; the clamp keeps percentage at 1
                // afterwards.
                if (percentage == 1f)
                {
                    return false;
                }
                return true;
            }
        }
    }

    public class VisCameraDriverZoom : VisCameraDriver
    {
        private bool m_bIsReverse;

        private float m_Duration;
        private float m_StartTime;

        /// <summary>
        /// Both start at 0, so before any Reverse the offset in Update equals now minus the start
        /// time.
        /// </summary>
        private float m_RefStart;
        private float m_RefTime;

        private float m_TargetZoomFactor;
        private float? m_SourceZoomFactor;


        public VisCameraDriverZoom(float _sourceZoomFactor, float _targetZoomFactor, float _duration)
        {
            m_SourceZoomFactor = _sourceZoomFactor;
            m_TargetZoomFactor = _targetZoomFactor;
            m_Duration = _duration;
        }

        public VisCameraDriverZoom(float _targetZoomFactor, float _duration)
        {
            m_SourceZoomFactor = null;
            m_TargetZoomFactor = _targetZoomFactor;
            m_Duration = _duration;
        }

        protected override bool InitInternal()
        {
            if (this.m_Duration <= 0f)
            {
                return false;
            }
            // Without a given source, the zoom at start is captured so the lerp begins at the
            // current zoom.
            if (!this.m_SourceZoomFactor.HasValue)
            {
                this.m_SourceZoomFactor = this.VisCamera.ZoomFactor;
            }
            this.m_StartTime = View.Scene.Timer.Time;
            return true;
        }

        public override bool Update()
        {
            if (m_bIsReverse)
            {
                return UpdateReverse();
            }

            float passed =
              this.View.Scene.Timer.Time - this.m_RefTime;
            // offset is elapsed animation time; e.g. start 10 and now 13 with no Reverse gives 3,
            // which over duration 4 sets the zoom 75% of the way to the target.
            float offset = this.m_RefStart + passed - this.m_StartTime;

            float percentage = SyraLin.Math.MathTools.Clamp(offset / this.m_Duration, 0f, 1f);

            this.VisCamera.ZoomFactor = SyraLin.Math.MathTools.Lerp(this.m_SourceZoomFactor.Value, this.m_TargetZoomFactor, percentage);

            if (percentage == 1f)
            {
                return false;
            }

            return true;
        }

        public bool UpdateReverse()
        {
            float passed =
              this.View.Scene.Timer.Time - this.m_RefTime;
            // Runs the clock backward from the point reached at Reverse and finishes when progress
            // is back at 0, the source zoom.
            float offset = this.m_RefStart - passed - this.m_StartTime;

            float percentage = SyraLin.Math.MathTools.Clamp(offset / this.m_Duration, 0f, 1f);

            this.VisCamera.ZoomFactor = SyraLin.Math.MathTools.Lerp(this.m_SourceZoomFactor.Value, this.m_TargetZoomFactor, percentage);

            if (percentage == 0f)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Folds the time since the last switch into m_RefStart so offset continues from where it
        /// was. E.g. start 10, Reverse at 12: RefStart 12, RefTime 12, and at 13 the reverse offset
        /// is 12-1-10 = 1. Reverse again at 14 (offset 0): RefStart drops by 2 to 10, and at 15 the
        /// forward offset is 10+1-10 = 1.
        /// </summary>
        public void Reverse()
        {
            if (m_bIsReverse)
            {
                m_bIsReverse = false;

                float passed = this.View.Scene.Timer.Time - this.m_RefTime;
                this.m_RefStart -= passed;
                this.m_RefTime = this.View.Scene.Timer.Time;
            }
            else
            {
                m_bIsReverse = true;

                float passed = this.View.Scene.Timer.Time - this.m_RefTime;
                this.m_RefStart += passed;
                this.m_RefTime = this.View.Scene.Timer.Time;
            }
        }
    }
}
