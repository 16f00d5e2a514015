/*
 * Sends jet formations across the view at random intervals while enabled. m_CreationTime holds the
 * scene time of the next spawn. At that time the controller picks two points just outside the
 * viewport, casts screen rays through them into the world, hands both world points to
 * JetFormation.Create, and schedules the next spawn using m_Rnd.NextInRange(5f, 50f).
 */
using System;

using SyraLin.Math;

using Frontend.ExtensionMethods;
using Frontend.View.Region.Effects.Flocs;

namespace Frontend.View.Region
{
    public class FlocController
    {
        private bool m_bIsEnabled;

        private RegionView m_View;
        private Random m_Rnd;
        private float m_CreationTime;
        
        public FlocController(RegionView _view)
        {
            m_View = _view;
            m_Rnd = new Random();
            // Zero acts as a spawn time already in the past, so the IsEnabled setter reschedules
            // it when the controller is first enabled.
            m_CreationTime = 0.0f;   

            IsEnabled = false;
        }

        public void OnNextFrame(float _deltaTime)
        {
            if(!IsEnabled)
            {
                return;
            }

            // Spawns once scene time reaches m_CreationTime, then pushes the next spawn into the
            // future.
            if(m_View.Scene.Timer.Time - m_CreationTime >= 0.0f)
            {
                CreateFloc();
                ResetCreationTime();
            }
        }

        private void CreateFloc()
        {
            Vector2 screenStart, screenEnd;
            GetRandomStartEndScreenPositions(out screenStart, out screenEnd);

            Vector3 worldStart = m_View.GetWorldPositionFromRay(m_View.GetScreenToWorldRay(screenStart, false), 0f);
            Vector3 worldEnd = m_View.GetWorldPositionFromRay(m_View.GetScreenToWorldRay(screenEnd, false), 0f);
            
            JetFormation.Create(m_View, worldStart, worldEnd, m_Rnd);
        }

        private void ResetCreationTime()
        {
            m_CreationTime = m_View.Scene.Timer.Time + m_Rnd.NextInRange(5f, 50f);
        }

        private void GetRandomStartEndScreenPositions(out Vector2 _start, out Vector2 _end)
        {
            _start = GetRandomOffScreenPosition();
            _end = GetRandomOffScreenPosition();

            // Retries the end point at most five times until it lies at least 50 screen units (the
            // square root of 2500) from the start; if every retry fails, the last point is kept.
            int count = 5;
            while (Vector2.DistanceSquared(_start, _end) < 2500f && count-- > 0)
                _end = GetRandomOffScreenPosition();
        }

        private Vector2 GetRandomOffScreenPosition()
        {
            Vector2 pos = new Vector2();

            // d falls between -50 and 50. A negative d puts X up to 50 left of the viewport (d =
            // -20 gives -20), and otherwise X lies past the right edge (d = 30 gives width + 30),
            // so X is always off screen; Y follows the same rule.
            float d = (float)(m_Rnd.NextDouble() * 100.0 - 50.0);
            if (d < 0)
                pos.X = d;
            else
                pos.X = Application.Instance.ViewportWidth + d;

            d = (float)(m_Rnd.NextDouble() * 100.0 - 50.0);
            if (d < 0)
                pos.Y = d;
            else
                pos.Y = Application.Instance.ViewportHeight + d;

            return pos;
        }

        public bool IsEnabled
        {
            get
            {
                return m_bIsEnabled;
            }
            set
            {
                if (m_bIsEnabled == value)
                    return;

                m_bIsEnabled = value;
                // Enabling after the stored time has passed schedules a fresh delay rather than
                // spawning on the next frame.
                if (m_bIsEnabled && m_CreationTime < m_View.Scene.Timer.Time)
                    ResetCreationTime();
            }
        }
    }
}
