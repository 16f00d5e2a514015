/*
 * Base for objects that a subclass moves along, tracking position, speed and an orientation
 * derived from the direction of travel. Update first adds acceleration to velocity, then lets
 * UpdateInternal move PositionWorld, and if the position changed it rebuilds a tangent, normal and
 * binormal frame and turns it into Rotation. The first movement seeds the frame from the world up
 * axis, and later updates carry the previous binormal forward so that the frame turns with the
 * direction of travel.
 */
using System;
using SyraLin.Math;


namespace Frontend.View.AutoPilots
{
    public abstract class AutoPilot
    {
        private Vector3    m_PositionWorld      = Vector3.Zero;

        private float m_Velocity;
        private float m_Acceleration;

        private Quaternion m_Rotation       = SyraLin.Math.Quaternion.Identity;

        private SyraLin.Math.Vector3 m_Tangent = SyraLin.Math.Vector3.Zero;
        private SyraLin.Math.Vector3 m_Normal = SyraLin.Math.Vector3.Zero;
        private SyraLin.Math.Vector3 m_Binormal = SyraLin.Math.Vector3.Zero;

        public AutoPilot(float _velocity, float _acceleration)
        {
            m_Velocity = _velocity;
            m_Acceleration = _acceleration;

            m_Rotation = SyraLin.Math.Quaternion.Identity;
        }

        public virtual void Dispose()
        {
            
        }

        public virtual bool Update(float _deltaTime)
        {
            // Velocity is raised before UpdateInternal so the subclass moves at this frame's
            // speed; e.g. 2 plus acceleration 1 over 0.5 s gives 2.5.
            Velocity += m_Acceleration * _deltaTime;

            Vector3 OldPos = PositionWorld;

            bool bReturn = UpdateInternal(_deltaTime);

            // When the subclass leaves the position unchanged, the tangent, frame and rotation
            // keep their previous values.
            if (OldPos != PositionWorld)
            {
                Vector3 Direction = PositionWorld - OldPos;

                // A zero tangent occurs only before the first movement; moving along +Z gives
                // normal (1,0,0) from up cross tangent and binormal (0,1,0).
                if (m_Tangent == Vector3.Zero)
                {
                    m_Tangent = Vector3.Normalize(Direction);
                    m_Normal  = Vector3.Normalize(Vector3.Cross(new Vector3(0.0f, 1.0f, 0.0f), m_Tangent));
                    m_Binormal = -Vector3.Normalize(Vector3.Cross(m_Normal, m_Tangent));
                }
                else
                {
                    m_Tangent = Vector3.Normalize(Direction);
                }

                m_Rotation = SyraLin.Math.Quaternion.FromMatrix(GenerateRotationMatrix(m_Normal, m_Binormal, m_Tangent, out m_Normal, out m_Binormal));         
            }

            return bReturn;
        }


        private Matrix GenerateRotationMatrix(Vector3 _normal0, Vector3 _binormal0, Vector3 _tangent1, 
            out Vector3 normal1, out Vector3 binormal1)
        {
            // Rebuilds an orthonormal frame from the old binormal and the new tangent; binormal
            // (0,1,0) with tangent (0,0,1) gives normal (1,0,0), binormal (0,1,0) and the identity
            // matrix.
            normal1 = Vector3.Normalize(Vector3.Cross(_binormal0, _tangent1));
            binormal1 = Vector3.Normalize(Vector3.Cross(_tangent1, normal1));
            
            // Rows one to three hold the normal, binormal and tangent; the fourth row stays as in
            // Matrix.Identity.
            SyraLin.Math.Matrix MatrixA = Matrix.Identity;
            MatrixA.M11 = normal1.X;
            MatrixA.M12 = normal1.Y;
            MatrixA.M13 = normal1.Z;
            MatrixA.M14 = 0.0f;
            MatrixA.M21 = binormal1.X;
            MatrixA.M22 = binormal1.Y;
            MatrixA.M23 = binormal1.Z;
            MatrixA.M24 = 0.0f;
            MatrixA.M31 = _tangent1.X;
            MatrixA.M32 = _tangent1.Y;
            MatrixA.M33 = _tangent1.Z;
            MatrixA.M34 = 0.0f;

            return MatrixA;
        }
        protected abstract bool UpdateInternal(float _deltaTime);

        public Vector3 PositionWorld
        {
            get { return m_PositionWorld; }
            protected set { m_PositionWorld = value; }
        }

        public Quaternion Rotation
        {
            get { return m_Rotation; }
        }

        public float Velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float Acceleration
        {
            get { return m_Acceleration; }
        }

        public Vector3 Tangent
        {
            get { return m_Tangent; }
        }
    }
}
