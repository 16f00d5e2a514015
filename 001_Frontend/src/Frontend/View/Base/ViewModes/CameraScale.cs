/*
 * Zooms the base camera with the mouse wheel or a pinch, then pans it so the ground point under
 * the pointer stays in the same place on screen. Init switches UI input events off and Dispose
 * turns them back on.
 */
using SyraLin.Input;
using SyraLin.Math;

namespace Frontend.View.Base.ViewModes
{
    /// <summary>
    /// ViewMode implementing scaling of the camera of a BaseView.
    /// Will be initialized by BaseView.InputManager.
    /// </summary>
    public class CameraScale : ViewMode<EModeType, BaseView>
    {	
		/// <summary>
		/// Weights how strongly a pinch changes the zoom; 1 applies the pinch ratio in full.
		/// </summary>
		private float m_CameraScaleFactor = 1.0f;

		public CameraScale()
            : base(EModeType.CameraScale)
        {
        }

        public override void Init(BaseView _view)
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

        public override bool Down(Event _e)
        {
            return true;
        }

        public override bool Up(Event _e)
        {
            return true;
        }

        public override bool Move(Event _e)
        {
            // The ground point under the pointer before zooming; comparing it with the point after
            // gives the pan that holds it in place.
            Vector3 posBeforeZoom = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0.0f);

            switch (_e.Source)
            {
                // Mouse-Wheel
                case InputType.Mouse:
                    // One wheel step moves the zoom factor by 0.01, and a positive Z lowers it.
                    View.Camera.ZoomFactor -= 0.01f * System.Math.Sign(_e.Z);
                    break;
                // Touch
                case InputType.Touch:
                    // The zoom factor plus one is scaled by the inverse of the pinch value and
                    // clamped to 1..2, so the result lies in 0..1; zoom 0.5 and Z 1.25 give 1.5 ×
                    // 0.8 = 1.2, so 0.2.
                    View.Camera.ZoomFactor = (MathTools.Clamp((View.Camera.ZoomFactor + 1) * (1 + ((1 / _e.Z) - 1) * m_CameraScaleFactor), 1.0f, 2.0f) - 1.0f);
                    break;
            }

            Vector3 posAfterZoom = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0.0f);
		
            Vector3 dif = posBeforeZoom - posAfterZoom;
            View.Camera.Position += dif;

            return true;
        }

        public override void Cancel()
        {
            View.PopViewMode(this, true);
        }
    }
}
