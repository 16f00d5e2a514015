/*
 * Orthographic camera for shadow rendering over a world rectangle set by SetRange; it sits at the
 * origin and ignores the viewport size. GetShadowParameter returns the scale and offset that map
 * that rectangle to 0..1.
 */
using SyraLin.Math;
using SyraLin.Camera;

namespace Frontend.View.Camera
{
    public class ShadowCamera : ICamera
    {
        private float m_Top;
        private float m_Left;
        private float m_Right;
        private float m_Bottom;

        public Matrix GetCameraMatrix(float width, float height)
        {
            Matrix viewMatrix = GetViewMatrix();
            Matrix projMatrix = GetProjMatrix(width, height);

            return viewMatrix * projMatrix;
        }

        public Matrix GetViewMatrix()
        {
            // Symmetric swap of Y and Z, so world height becomes depth and world Z becomes the
            // vertical axis.
            return new Matrix(
            1f, 0f, 0f, 0f,
            0f, 0f, 1f, 0f,
            0f, 1f, 0f, 0f,
            0f, 0f, 0f, 1f);
        }

        public Vector3 GetCameraPosition()
        {
            return Vector3.Zero;
        }

        public Matrix GetProjMatrix(float width, float height)
        {
            return Matrix.OrthoOffCenterLH(m_Left, m_Right, m_Bottom, m_Top, 0f, 100f);
        }

        public Vector4 GetShadowParameter()
        {
            // x*scaleX - left*scaleX gives 0 at left and 1 at right; e.g. left -10, right 10 gives
            // scaleX 0.05 and offset 0.5, so x 0 maps to 0.5. Y maps top to 0 and bottom to 1 the
            // same way.
            float scaleX = 1f / (m_Right - m_Left);
            float scaleY = 1f / (m_Bottom - m_Top);

            return new Vector4(scaleX, -m_Left * scaleX, scaleY, -m_Top * scaleY);
        }

        public void SetRange(float top, float left, float right, float bottom)
        {
            m_Top = top;
            m_Left = left;
            m_Right = right;
            m_Bottom = bottom;
        }
    }
}
