/*
 * Turns pointer drags into a scroll offset on an IScrollDragBody, with fling after release and
 * spring-back from overscroll. Down, Move and Up record pointer samples and move DragOffset. Up
 * may start a decelerating auto-scroll. Update, called each frame, advances that motion and, once
 * it stops past a bound, starts a short spring-back. Every offset change goes through
 * UpdateDragOffset, which applies the rubber-band or clamp to the body. The home/end flags pin the
 * offset to a bound across range changes.
 */
namespace Magma.NUI.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using SyraLin.Math;
    using Magma.NUI;

    public class ScrollDragHelper
    {
        /// <summary>
        /// The drag offset starts from the body's current offset, and the helper starts pinned to
        /// the home bound.
        /// </summary>
        public ScrollDragHelper(IScrollDragBody _scrollBody)
        {
            m_ScrollBody = _scrollBody;
            m_DragOffset = m_ScrollBody.Offset;
           
            m_bHome = true;
            m_bEnd = false;
        }

        public void Home()
        {
            DragOffset = m_ScrollBody.OffsetMin;
            m_bHome = true;
            m_bEnd = false;
        }
        public void End()
        {
            DragOffset = m_ScrollBody.OffsetMax;
            m_bEnd = true;
            m_bHome = false;
        }
        public void ReleaseHomeEnd()
        {
            m_bHome = false;
            m_bEnd = false;
        }

        /// <summary>
        /// to update list position based on m_bHome or m_bEnd
        /// call it after changed scroll range
        /// </summary>
        public void OnRangeChanged()
        {
            // Re-applies any home/end pin. The last call goes to UpdateDragOffset directly because
            // the DragOffset setter returns early on an unchanged value, which would leave the
            // body's Offset unclamped to the new range.
            if (m_bHome)
            {
                Home(); // drag offset = offset min , (min in range , max = 0)
            }
            else if (m_bEnd)
            {
                End(); //drag offset = offset max, (max in range, min = 0) 
            }

            // update m_DragOffeset, m_bScrollBody.Offset based new scroll range
            UpdateDragOffset(DragOffset);
        }

        public void Up()
        {
            m_Dragging = false;
            // If the offset is past a bound, spring-back takes over and no fling is computed.
            CameraAutoMove = CheckAutoCameraOverscroll();

            if (CameraAutoMove)
            {
                return;
            }

            // Finds the oldest sample recorded within m_DragInterpolationTime (0.25 s) of now;
            // older samples are skipped.
            int lastIndex = 0;
            for (; lastIndex < m_MousePositions.Count; lastIndex++)
            {
                if ( (NuiManager.Instance.Timer - m_MousePositions[lastIndex].Time) < m_DragInterpolationTime)
                {
                    break;
                }
            }

            // Requires a positive elapsed time, so the speed division below never divides by zero.
            if (lastIndex < m_MousePositions.Count && NuiManager.Instance.Timer - m_MousePositions[lastIndex].Time > 0 && m_LastMousePosition != null)
            {
                // The sign matches Move's delta: if the pointer went from 100 to 40 in 0.2 s,
                // speed is (100-40)/0.2 = 300, and the offset keeps growing.
                float speed = ((float)m_MousePositions[lastIndex].Position - (float)m_LastMousePosition) / (NuiManager.Instance.Timer - m_MousePositions[lastIndex].Time);
             
                if (speed != 0)
                {
                    m_AutoScrollTime = NuiManager.Instance.Timer;

                    // If the cap is zero or negative it is re-read from the device width.
                    if(m_AutoMaxStartSpeed <= 0)
                    {
                        m_AutoMaxStartSpeed = NuiManager.Instance.DeviceWidth * 10;
                    }

                    m_AutoScrollSpeed = System.Math.Min(m_AutoMaxStartSpeed, System.Math.Abs(speed));
                    
                    // A constant deceleration that brings the capped speed to zero in
                    // m_AutoStopTime; for example a speed of 300 with 0.5 s gives -600.
                    m_AutoScrollAcceleration = -(m_AutoScrollSpeed / m_AutoStopTime);
                    m_AutoScrollDirection = System.Math.Sign(speed);
                    CameraAutoMove = true;
                }
            }
        }

        /// <summary>
        /// Starts a fresh sample history, cancels any auto motion and releases the home/end pin.
        /// </summary>
        public void Down(float mousePosition)
        {
            m_LastMousePosition = mousePosition;
            CameraAutoMove = false;
            m_Dragging = true;

            m_MousePositions.Clear();
            m_MousePositions.Add(new MousePosition(NuiManager.Instance.Timer, mousePosition));

            m_bHome = false;
            m_bEnd = false;
        }

        public void Move(float mousePosition)
        {
            if (m_Dragging == false)
            {
                return;
            }

            // With no previous position, the first move only seeds it and does not shift the
            // offset.
            if (m_LastMousePosition == null)
            {
                m_LastMousePosition = mousePosition;
                return;
            }

            // Last minus current: moving the pointer toward smaller coordinates increases the
            // offset.
            float moveDelta = (float)(m_LastMousePosition - mousePosition);
            DragOffset += moveDelta;

            // A still pointer refreshes the last sample's time instead of adding one, so a pause
            // before release leaves recent samples at the release position and the fling speed
            // comes out zero.
            if (moveDelta == 0)
            {
                m_MousePositions[m_MousePositions.Count - 1] = new MousePosition(NuiManager.Instance.Timer, mousePosition);
            }
            else
            {
                m_MousePositions.Add(new MousePosition(NuiManager.Instance.Timer, mousePosition));
            }

            m_LastMousePosition = mousePosition;
        }

        public void Update()
        {   
            if (m_Dragging)
                return;

            if (!CameraAutoMove)
            {
                CameraAutoMove = CheckAutoCameraOverscroll();
                if (!CameraAutoMove)
                    return;
            }
            float currentTime = NuiManager.Instance.Timer;
            float timeDelta = currentTime - m_AutoScrollTime;
            // The time left until the speed reaches zero; capping timeDelta to it keeps the speed
            // from going negative.
            float stopTime = -m_AutoScrollSpeed / m_AutoScrollAcceleration;
            timeDelta = System.Math.Min(timeDelta, stopTime);

            m_AutoScrollTime = currentTime;
            float newSpeed = m_AutoScrollSpeed + m_AutoScrollAcceleration * timeDelta;
            // Average of the old and new speed times the step. With speed 300, acceleration -600
            // and a 0.1 s step, the new speed is 240 and the distance is (300+240)*0.1*0.5 = 27.
            float distanceTravelled = (m_AutoScrollSpeed + newSpeed) * timeDelta * 0.5f;

            m_AutoScrollSpeed = newSpeed;

            DragOffset += m_AutoScrollDirection * distanceTravelled;

            // stop when reaches min and max
            if (m_bHome)
            {
                // Once a spring-back pinned to home carries the offset past OffsetMin, the offset
                // snaps to the bound and motion ends; the end check below mirrors this for
                // OffsetMax.
                if (DragOffset > m_ScrollBody.OffsetMin)
                {
                    DragOffset = m_ScrollBody.OffsetMin;
                    CameraAutoMove = false;
                    return;
                }
            }

            if (m_bEnd)
            {
                if (DragOffset < m_ScrollBody.OffsetMax)
                {
                    DragOffset = m_ScrollBody.OffsetMax;
                    CameraAutoMove = false;
                    return;
                }
            }

                

            if (DragOffset < m_ScrollBody.OffsetMin || DragOffset > m_ScrollBody.OffsetMax) // overscroll
            {
                // A fling that runs past a bound with more than 1.1 times m_AutoStopTimeOverscroll
                // left gets a steeper deceleration so it dies out within about that time. The
                // home/end flag is set for the side it crossed.
                if (stopTime - timeDelta > m_AutoStopTimeOverscroll * 1.1f)
                {
                    m_AutoScrollSpeed += m_AutoScrollAcceleration * timeDelta;
                    m_AutoScrollAcceleration = -(m_AutoScrollSpeed / m_AutoStopTimeOverscroll);

                    if (DragOffset < m_ScrollBody.OffsetMin)
                    {
                        m_bHome = true;
                        m_bEnd = false;
                    }
                    else
                    {
                        m_bEnd = true;
                        m_bHome = false;
                    }
                    return;
                }
            }

            // Exact equality holds only when the step used all the remaining stop time, because
            // Min returns stopTime itself. Then the fling has stopped, and it is checked again for
            // spring-back.
            if (timeDelta == stopTime)
            {
                CameraAutoMove = CheckAutoCameraOverscroll();
            }
        }


        /// <summary>
        /// Measures how far the offset lies past the nearer bound, points the motion back inside
        /// and pins that side. For a distance d of at least 1, it picks a constant deceleration
        /// from speed v0 to zero over T = 0.1 s that covers d-0.5. For example, d = 10.5 gives
        /// acceleration -2000 and v0 = 200.
        /// </summary>
        private bool CheckAutoCameraOverscroll()
        {
            float distance = 0f;
           if (DragOffset < m_ScrollBody.OffsetMin)
            {
                distance = m_ScrollBody.OffsetMin - DragOffset;
                m_AutoScrollDirection = 1f;

                m_bHome = true;
                m_bEnd = false;
            }
            else if (DragOffset > m_ScrollBody.OffsetMax)
            {
                distance = DragOffset - m_ScrollBody.OffsetMax;
                m_AutoScrollDirection = -1f;

                m_bEnd = true;
                m_bHome = false;
            }
            if(distance >= 1f)
            {

                    m_AutoScrollTime = NuiManager.Instance.Timer;

                    m_AutoScrollAcceleration = -2f * (distance - 0.5f) / (m_AutoStopTimeOverscroll * m_AutoStopTimeOverscroll);
                    m_AutoScrollSpeed = -m_AutoStopTimeOverscroll * m_AutoScrollAcceleration;
                    return true;
          }

            // Under one unit past the bound it snaps straight to the bound; inside the range the
            // distance is 0 and nothing moves.
            DragOffset += distance * m_AutoScrollDirection;
            return false;
        }


        private struct MousePosition
        {
            public float Time;
            public float Position;
            public MousePosition(float time, float position)
            {
                Time = time;
                Position = position;
            }
        }
        public bool CameraAutoMove { get; private set; }
        public bool AllowOverscroll { get; set; }

        /// <summary>
        /// Timestamped pointer samples since the last Down; Up reads them to estimate the release
        /// speed.
        /// </summary>
        private List<MousePosition> m_MousePositions = new List<MousePosition>();
        private float m_AutoStopTime = 0.5f;//Stop time that is implied from beggining speed with default acceleration
        private float m_AutoStopTimeOverscroll = 0.1f;//Stop time for overscrolled canvas. It will push canvas into normal position in that time
        private float m_OverscrollStrength = 0.4f;//Strength of overscroll (visible overcover in device points). Should be greater than 0.
        private float m_DragInterpolationTime = 0.25f;
        private float m_AutoScrollTime;
        private float m_AutoScrollSpeed;
        private float m_AutoScrollAcceleration;
        private float m_AutoScrollDirection;
		/// <summary>
		/// Upper limit on the fling start speed, ten device widths per time unit.
		/// </summary>
		private float m_AutoMaxStartSpeed = NuiManager.Instance.DeviceWidth * 10 ;
        private float m_DragOffset;
        private IScrollDragBody m_ScrollBody;
        private bool m_Dragging;

        public float DragOffset
        {
            get { return m_DragOffset; }
            set
            {
                // Skipping equal values means the body is not touched when nothing changed;
                // OnRangeChanged works around this when the range moves.
                if (m_DragOffset == value)
                {
                    return;
                }
                UpdateDragOffset(value);
            }
        }

        public bool IsInOverscroll
        {
            get
            {
                // Tested against the drag offset, not the body's displayed offset.
                return m_DragOffset < m_ScrollBody.OffsetMin || m_DragOffset > m_ScrollBody.OffsetMax;
            }
        }

        /// <summary>
        /// Inside the range the body follows the drag offset. Past a bound with overscroll allowed,
        /// the body moves only m_OverscrollStrength of the excess: with OffsetMin 0 and drag -50,
        /// the body sits at -20. Otherwise both values clamp to the bound.
        /// </summary>
        private void UpdateDragOffset(float _fValue)
        {
            m_DragOffset = _fValue;

            if (m_DragOffset < m_ScrollBody.OffsetMin)
            {
                if (AllowOverscroll)
                {
                    float distance = m_ScrollBody.OffsetMin - m_DragOffset;
                    m_ScrollBody.Offset = m_ScrollBody.OffsetMin - distance * m_OverscrollStrength;
                }
                else
                {
                    m_DragOffset = m_ScrollBody.OffsetMin;
                    m_ScrollBody.Offset = m_ScrollBody.OffsetMin;
                }
            }
            else if (m_DragOffset > m_ScrollBody.OffsetMax)
            {
                if (AllowOverscroll)
                {
                    float distance = m_DragOffset - m_ScrollBody.OffsetMax;
                    m_ScrollBody.Offset = m_ScrollBody.OffsetMax + distance * m_OverscrollStrength;
                }
                else
                {
                    m_DragOffset = m_ScrollBody.OffsetMax;
                    m_ScrollBody.Offset = m_ScrollBody.OffsetMax;
                }
            }
            else
            {
                m_ScrollBody.Offset = m_DragOffset;
            }
        }

        /// <summary>
        /// Null until the first Down; it is not cleared on Up.
        /// </summary>
        private float? m_LastMousePosition;
        private bool m_bHome;
        private bool m_bEnd;
    }
}
