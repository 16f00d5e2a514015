/*
 * Holds one input event as read-only values: source, an integer type, three floats, an integer
 * data field and a timestamp. Their meaning depends on the source; touch events put pressure or
 * scale factor in z and a pointer id or flag in data.
 */
using Magma.NUI;

namespace SyraLin.Input
{
    public class Event
    {
        protected InputType m_Source;
        protected int m_EventType;
        protected float m_X;
        protected float m_Y;
        protected float m_Z;
        protected int m_Data;
        protected long m_TimeStamp;

        public Event(InputType source, int eventType, float x, float y, float z, int data, long timestamp)
        {
            m_Source = source;
            m_EventType = eventType;
            m_X = x;
            m_Y = y;
            m_Z = z;
            m_Data = data;
            m_TimeStamp = timestamp;
        }

        public InputType Source { get { return m_Source; } }
        public float X { get { return m_X; } }
        public float Y { get { return m_Y; } }
        public float Z { get { return m_Z; } }
        public int Data { get { return m_Data; } }
        /// <summary>
        /// An int rather than an enum, so each source can cast its own event enumeration.
        /// </summary>
        public int EventType { get { return m_EventType; } }
    }

    public class EventTouch : Event
    {
        public EventTouch(int eventType, float x, float y, float z, int data, long timestamp) : base(InputType.Touch, eventType, x, y, z, data, timestamp)
        {
        }
    }
}
