/*
 * Zooms the region camera from mouse-wheel or pinch input while keeping the ground point under the
 * pointer in place. Init turns off NUI input events and Dispose turns them back on; pausing pops
 * the mode.
 */
using System;
using SyraLin.Input;

namespace Frontend.View.Region.ViewModes
{
    public class CameraScale : ViewMode<EModeType, RegionView>
    {
        /// <summary>
        /// Scales how strongly a pinch changes the zoom; at 1 the pinch ratio is applied in full.
        /// </summary>
        private float m_CameraScaleFactor = 1.0f;

        public CameraScale()
            : base(EModeType.CameraScale)
        {

        }

        public override void Init(RegionView _view)
        {
            base.Init(_view);
            Application.Instance.NUIInputEventsEnabled = false;
        }

        public override void Dispose()
        {
            Application.Instance.NUIInputEventsEnabled = true;
            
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
            // Ground point at height 0 under the pointer, taken before the zoom so the camera can
            // be shifted back onto it afterwards.
            SyraLin.Math.Vector3 pointBeforeZoom = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);

            switch (_e.Source)
            {
                case InputType.Mouse:
                    // One fixed 0.01 step per wheel event, whatever the wheel amount; a positive Z
                    // lowers ZoomFactor.
                    View.Camera.ZoomFactor = View.Camera.ZoomFactor - .01f * Math.Sign(_e.Z);
                    break;
                case InputType.Touch:
                    // Works on ZoomFactor+1 clamped to [1,2], so the result stays in [0,1].
                    // Example with zoom 0.5: Z = 2 gives 1.5 × 0.5 = 0.75, which clamps to 1 and
                    // gives 0; Z = 0.5 gives 3, which clamps to 2 and gives 1.
                    View.Camera.ZoomFactor = SyraLin.Math.MathTools.Clamp((View.Camera.ZoomFactor + 1) * (1 + (1 / _e.Z - 1) * m_CameraScaleFactor), 1.0f, 2.0f) - 1;
                    break;
                default:
                    break;
            }


            SyraLin.Math.Vector3 pointAfterZoom = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(_e.X, _e.Y, false), 0);
            // Moving the camera by before minus after puts the pointer back over the same ground
            // point, so the zoom centres on the pointer.
            SyraLin.Math.Vector3 posChange = pointBeforeZoom - pointAfterZoom;

            View.Camera.Position += posChange;

            return true;
        }

        public override void Cancel()
        {
            View.PopViewMode(this, true);
        }
    }
}
