/*
 * Moves the auto pilot along an IPath by distance travelled, which is mapped to the fraction of
 * the path length that GetPosition takes. When the end is first reached, a NeedNewPath handler, if
 * set, may supply a new path through SetPath, which resets the travelled distance. The fraction is
 * then recomputed before the position is written.
 */
using SyraLin.Math;
using SyraLin.Math.Paths;
using System;

namespace Frontend.View.AutoPilots
{
    public class AutoPilotPath : AutoPilot
    {
        private Changed<AutoPilotPath> NeedNewPath;

        private Vector3 m_PositionWorldDeltaDirection = Vector3.Zero;
        private float m_PositionWorldDeltaDistance = 0;

        private bool m_bNeedNewPathSend = false;

        private SyraLin.Math.Paths.IPath m_Path;
        protected float m_MovedDistance;

        public AutoPilotPath(float _velocity, float _acceleration, IPath _path)
            : base(_velocity, _acceleration)
        {
            SetPath(_path);
            // SetPath must run first because the start position is read from the new path at
            // fraction 0.
            PositionWorld = m_Path.GetPosition(0);
        }

        public override void Dispose()
        {
            m_Path.Dispose();
            // After Dispose the path is null, so Update must not be called again.
            m_Path = null;

            base.Dispose();
        }

        public override bool Update(float _deltaTime)
        {
            return (base.Update(_deltaTime));
        }

        public void SetPath(IPath _path)
        {
			m_PositionWorldDeltaDistance = 0.0f;
            m_PositionWorldDeltaDirection = Vector3.Zero;
            m_MovedDistance = 0;
            m_Path = _path;
        }

        protected override bool UpdateInternal(float _deltaTime)
        {
            m_MovedDistance += Velocity * _deltaTime;
            // Velocity 2, a step of 0.5 s and length 10 move 1 unit and give 0.1; distances past
            // the end clamp to 1.
            float percentDone = MathTools.Clamp(m_MovedDistance / m_Path.Length, 0, 1);

            if (!m_bNeedNewPathSend && percentDone >= 1)
            {
                if (NeedNewPath != null)
                {
                    NeedNewPath(this);
                    percentDone = MathTools.Clamp(m_MovedDistance / m_Path.Length, 0, 1);
                }
                // Set once and not cleared by SetPath, so the request fires at most once per
                // instance.
                m_bNeedNewPathSend = true;
            }

            PositionWorld = m_Path.GetPosition(percentDone) + m_PositionWorldDeltaDirection * m_PositionWorldDeltaDistance;
            // The offset shrinks by 5% per update, e.g. 1.0, 0.95, 0.9025, and never goes below
            // zero.
            m_PositionWorldDeltaDistance = System.Math.Max(0, m_PositionWorldDeltaDistance - m_PositionWorldDeltaDistance * 0.05f);

            // Returns false once the travelled distance passes the path length, e.g. 10.5 on a
            // path of length 10.
            return (m_MovedDistance <= m_Path.Length);
        }

        public IPath Path
        {
            get
            {
                return m_Path;
            }
        }
    }
}
