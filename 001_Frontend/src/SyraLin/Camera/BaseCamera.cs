/*
 * Perspective camera state (position, direction, up vector, field of view and clip range) with
 * conversions between screen and world space. View and projection are built left-handed and
 * combined view then projection; the Raw variants differ only by reading the direction field
 * instead of the overridable GetCameraDirection. Position and Direction raise their change events
 * only when the stored value actually changes. Screen helpers turn pixels into normalized device
 * coordinates and unproject them through the inverse view-projection, or project world points back
 * to screen offsets.
 */
using System;
using SyraLin.Math;

namespace SyraLin.Camera
{
    public class BaseCamera : ICamera
    {
        protected Vector3 m_Position = new Vector3(0f, 0f, -1f);
        protected Vector3 m_Direction = new Vector3(0f, 0f, 1f);
        protected Vector3 m_Up = Vector3.UnitY;
        protected float m_FOV = 0.7853982f;
        protected float m_NearZ = 1f;
        protected float m_FarZ = 500f;

        public Matrix GetCameraMatrix(float width, float height)
        {
            Matrix viewMatrix = GetViewMatrix();
            Matrix projMatrix = GetProjMatrix(width, height);

            return viewMatrix * projMatrix;
        }

        /// <summary>
        /// The view here ignores GetCameraDirection overrides, though GetCameraPosition is still
        /// the virtual one.
        /// </summary>
        public Matrix GetCameraMatrixRaw(float width, float height)
        {
            Matrix viewMatrix = GetViewMatrixRaw();
            Matrix projMatrix = GetProjMatrix(width, height);

            return viewMatrix * projMatrix;
        }

        public virtual Matrix GetViewMatrix()
        {
            return Matrix.LookAtLH(this.GetCameraPosition(), this.GetCameraPosition() + this.GetCameraDirection(), m_Up);
        }

        public virtual Matrix GetViewMatrixRaw()
        {
            return Matrix.LookAtLH(this.GetCameraPosition(), this.GetCameraPosition() + m_Direction, m_Up);
        }

        public virtual Matrix GetProjMatrix(float width, float height)
        {
            return Matrix.PerspectiveFovLH(m_FOV, width / height, m_NearZ, m_FarZ);
        }

        public virtual Vector3 GetCameraPosition()
        {
            return m_Position;
        }

        public virtual Vector3 GetCameraDirection()
        {
            return m_Direction;
        }

        /// <summary>
        /// Scales the stored angle by the aspect ratio; e.g. 1.0 at 1600x900 gives about 1.78.
        /// </summary>
        public float GetFOVy(float width, float height)
        {
            return m_FOV * (width / height);
        }

        public Vector3 GetWorldPositionFromRay(Ray _ray, float _iDistance = 0f)
        {
            // A miss returns Vector3.Zero, which callers cannot tell apart from a hit at the
            // origin.
            Plane worldPlane = new Plane(new Vector3(0f, -1f, 0f), _iDistance);

            Vector3 worldPos = new Vector3();
            if (worldPlane.IntersectsRay(_ray, out worldPos) == PlaneIntersection.INTERSECT)
            {
                return worldPos;
            }
            else
            {
                return Vector3.Zero;
            }
        }

        public Ray GetScreenToWorldRay(Vector2 _position, float _viewportWidth, float _viewportHeight, bool _bRaw = false)
        {
            return GetScreenToWorldRay(_position.X, _position.Y, _viewportWidth, _viewportHeight, _bRaw);
        }
        public Ray GetScreenToWorldRay(float _x, float _y, float _viewportWidth, float _viewportHeight, bool _bRaw = false)
        {
            Matrix viewProjectionMatrix = _bRaw ? GetCameraMatrixRaw(_viewportWidth, _viewportHeight) : GetCameraMatrix(_viewportWidth, _viewportHeight);
            Matrix inverseViewProjection = Matrix.Inverse(viewProjectionMatrix);

            // Pixel to normalized device coordinates: x 0..width maps to -1..1 and y is flipped so
            // the top row is +1; e.g. (400,300) in 800x600 gives (0,0). Depth 0 and 1 select the
            // near and far planes.
            Vector4 nearPoint = new Vector4((2f * _x / _viewportWidth) - 1.0f, 1.0f - (2f * _y / _viewportHeight), 0f, 1f);
            Vector4 farPoint = new Vector4((2f * _x / _viewportWidth) - 1.0f, 1.0f - (2f * _y / _viewportHeight), 1.0f, 1f);

            nearPoint = Vector4.Transform(nearPoint, inverseViewProjection);
            farPoint = Vector4.Transform(farPoint, inverseViewProjection);

            // The perspective divide turns the unprojected homogeneous results back into world
            // points.
            nearPoint /= nearPoint.W;
            farPoint /= farPoint.W;

            // Equal points leave no direction to normalize, so an empty ray is returned.
            if (nearPoint == farPoint)
            {
                return Ray.Empty;
            }

            Ray ray = new Ray();
            ray.Direction = (farPoint - nearPoint).Normalized.XYZ;
            ray.Origin = nearPoint.XYZ;

            return ray;
        }

        public Ray GetScreenToWorldRayPerpendicular(float _x, float _y, float _viewportWidth, float _viewportHeight, bool _bRaw = false)
        {
            Matrix viewProjectionMatrix = _bRaw ? GetCameraMatrixRaw(_viewportWidth, _viewportHeight) : GetCameraMatrix(_viewportWidth, _viewportHeight);
            Matrix inverseViewProjection = Matrix.Inverse(viewProjectionMatrix);

            Vector4 nearPoint = new Vector4((2f * _x / _viewportWidth) - 1.0f, 1.0f - (2f * _y / _viewportHeight), 0f, 1f);

            nearPoint = Vector4.Transform(nearPoint, inverseViewProjection);
            nearPoint /= nearPoint.W;

            // Unprojects the screen centre at near and far depth, so every pixel gets the central
            // view direction while its origin stays the pixel's own near-plane point, giving
            // parallel rays.
            Vector4 aboveNear = new Vector4(0, 0, 0f, 1.0f);
            Vector4 belowNear = new Vector4(0f, 0f, 1f, 1f);

            aboveNear = Vector4.Transform(aboveNear, inverseViewProjection);
            belowNear = Vector4.Transform(belowNear, inverseViewProjection);
            aboveNear /= aboveNear.W;
            belowNear /= belowNear.W;

            Ray ray = new Ray();
            ray.Direction = (belowNear - aboveNear).Normalized.XYZ;
            ray.Origin = nearPoint.XYZ;

            return ray;
        }

        public Vector2 GetScreenPositionFromWorldPosition(Vector3 _vector, float _viewportWidth, float _viewportHeight, bool _bRaw = false)
        {
            Matrix viewProjectionMatrix = _bRaw ? GetCameraMatrixRaw(_viewportWidth, _viewportHeight) : GetCameraMatrix(_viewportWidth, _viewportHeight);

            Vector4 test = Vector4.Transform(new Vector4(_vector, 1f), viewProjectionMatrix);

            // Dividing by |W| keeps the signs of X and Y for points behind the camera.
            test /= System.Math.Abs(test.W);

            // The result is centred on the viewport with y growing downward: NDC (1,1) in 800x600
            // gives (400,-300).
            Vector2 xyTest = test.XY / 2f;
            xyTest *= new Vector2(_viewportWidth, -_viewportHeight);

            return xyTest;
        }

        public virtual Vector3 Position
        {
            get
            {
                return m_Position;
            }

            set
            {
                // Assigning the current value raises no PositionChanged.
                if (m_Position == value)
                {
                    return;
                }
                m_Position = value;

                if (this.PositionChanged != null)
                {
                    this.PositionChanged();
                }
            }
        }

        public Vector3 Direction
        {
            get
            {
                return m_Direction;
            }

            set
            {
                // With Frontend.Version.UseOldVersion set, OldDirection handles the assignment,
                // which can also replace Up.
                if (Frontend.Version.UseOldVersion)
                {
                    OldDirection = value;
                    return;
                }
                // Normalizing before comparing means a scaled copy of the current direction raises
                // no DirectionChanged.
                Vector3 normalizedDirection = value.Normalized;

                if (m_Direction == normalizedDirection)
                {
                    return;
                }
                m_Direction = normalizedDirection;

                if (this.DirectionChanged != null)
                {
                    this.DirectionChanged();
                }
            }
        }

        public Vector3 Up
        {
            get
            {
                return m_Up;
            }

            set
            {
                m_Up = value;
            }
        }

        public float FOV
        {
            get
            {
                return m_FOV;
            }

            set
            {
                m_FOV = value;
            }
        }

        public float NearZ
        {
            get
            {
                return m_NearZ;
            }
            set
            {
                m_NearZ = value;
            }
        }

        public float FarZ
        {
            set
            {
                m_FarZ = value;
            }
        }

        /// <summary>
        /// Both are raised after the field has been updated and only when its value changed.
        /// </summary>
        public event Changed PositionChanged;
        public event Changed DirectionChanged;

        private Vector3 OldDirection
        {
            set
            {
                Vector3 normalizedDirection = value.Normalized;

                if (m_Direction == normalizedDirection)
                {
                    return;
                }
                m_Direction = normalizedDirection;

                // HACK: if camera really looks straight up or down, we have problem. Instead we rotate up vector, so it still keeps being perpendicular to the view dir!
                if (m_Direction == m_Up || -m_Direction == m_Up)
                {
                    // The comparison is exact, so only exactly parallel directions reach this; Up
                    // becomes UnitY rotated the way UnitZ turns into the new direction, and that
                    // Up stays for later assignments.
                    Quaternion rotation = SyraLin.Math.Quaternion.FromTwoNormalizedVectors(SyraLin.Math.Vector3.UnitZ, normalizedDirection);
                    m_Up = SyraLin.Math.Vector3.Transform(SyraLin.Math.Vector3.UnitY, rotation).Normalized;
                }

                if (this.DirectionChanged != null)
                {
                    this.DirectionChanged();
                }
            }
        }
    }
}
