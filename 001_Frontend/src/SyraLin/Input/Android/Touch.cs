/*
 * Turns Android touch input on a GLView into EventTouch objects queued on InputManager. Attach
 * subscribes OnTouch to the view's touch event and Detach removes it. Each motion event first goes
 * through a scale gesture detector and a gesture detector, whose nested handlers queue pinch, tap,
 * long-press and scroll events. The raw action itself is queued afterwards. Positions are
 * multiplied by m_ScaleX and m_ScaleY, which the handlers read from the parent, so SetScale
 * changes raw and gesture events alike.
 */
using Android.Content;
using Android.Views;
using SyraLin.Display.OpenGLES2.Android;

namespace SyraLin.Input.Android
{
    public class Touch : ISource
    {
        private GLView m_View;
        private Context m_Context;
        private GestureDetector m_GestureDetector;
        private GestureHandler m_Handler;
        private ScaleGestureDetector m_ScaleGestureDetector;
        private ScaleHandler m_ScaleHandler;

        protected float m_ScaleX;
        protected float m_ScaleY;

        public Touch(object root, Context context, float scaleX, float scaleY)
        {
            m_ScaleX = scaleX;
            m_ScaleY = scaleY;
            m_View = (GLView)root;
            m_Context = context;
            m_Handler = new GestureHandler(this);
            m_GestureDetector = new GestureDetector(context, m_Handler);
            // Enabled so the detector calls OnLongPress in the gesture handler.
            m_GestureDetector.IsLongpressEnabled = true;
            m_ScaleHandler = new ScaleHandler(this);
            m_ScaleGestureDetector = new ScaleGestureDetector(context, m_ScaleHandler);
        }

        public void SetScale(float scaleX, float scaleY)
        {
            m_ScaleX = scaleX;
            m_ScaleY = scaleY;
        }

        public void Attach()
        {
            m_View.OnTouch += OnTouch;
        }

        public void Detach()
        {
            m_View.OnTouch -= OnTouch;
        }

        /// <summary>
        /// Empty because events are pushed from the view callback rather than polled.
        /// </summary>
        public void Update()
		{
		}
		        
		protected void OnTouch(MotionEvent e)
		{
			// The detectors see the event first, so gesture events they raise during these calls
			// are queued ahead of the raw event.
			m_ScaleGestureDetector.OnTouchEvent(e);
			m_GestureDetector.OnTouchEvent(e);
			
			TouchEvent eventType = TouchEvent.Down;
					
			switch ( e.ActionMasked )
			{
				case MotionEventActions.Down:
					eventType = TouchEvent.Down;
					break;
				case MotionEventActions.Up:
					eventType = TouchEvent.Up;
					break;
				case MotionEventActions.Cancel :
					eventType = TouchEvent.Cancel;
					break;
				case MotionEventActions.Move:
					eventType = TouchEvent.Move;
					break;
				case MotionEventActions.PointerUp:
					eventType = TouchEvent.PointerUp;
					break;
				case MotionEventActions.PointerDown:
					eventType = TouchEvent.PointerDown;
					break;
				// Other actions, such as hover, queue nothing.
				default :
					return;
			}

            // ActionIndex picks the pointer that caused the action. Pressure goes into z, the
            // pointer id into data, and with a scale of 0.5 an x of 800 is reported as 400.
            int id = e.GetPointerId(e.ActionIndex);
			InputManager.AddEvent( new EventTouch( (int)eventType, e.GetX(e.ActionIndex) * m_ScaleX,  e.GetY(e.ActionIndex) * m_ScaleY, e.GetPressure(e.ActionIndex), id , e.EventTime) );
		}

        /// <summary>
        /// Taps and long presses report pointer id 0. For scrolls the data field instead flags
        /// whether a long press happened since the last down.
        /// </summary>
        protected class GestureHandler : GestureDetector.SimpleOnGestureListener
        {
            protected bool m_LongPressed;
            protected Touch m_Parent;

            internal GestureHandler(Touch parent)
            {
                m_Parent = parent;
            }

            public override bool OnSingleTapConfirmed(MotionEvent e)
            {
                InputManager.AddEvent(new EventTouch((int)TouchEvent.SingleTap, e.GetX() * m_Parent.m_ScaleX, e.GetY() * m_Parent.m_ScaleY, e.Pressure, 0, e.EventTime));
                return true;
            }
            public override bool OnDoubleTap(MotionEvent e)
            {
                InputManager.AddEvent(new EventTouch((int)TouchEvent.DoubleTap, e.GetX() * m_Parent.m_ScaleX, e.GetY() * m_Parent.m_ScaleY, e.Pressure, 0, e.EventTime));

                return true;
            }
            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                // The position fields carry the scaled distance since the previous scroll
                // callback, not a coordinate. The timestamp is that of the initial down event e1.
                InputManager.AddEvent(new EventTouch((int)TouchEvent.Scroll, distanceX * m_Parent.m_ScaleX, distanceY * m_Parent.m_ScaleY, 0.0f, (m_LongPressed ? 1 : 0), e1.EventTime));

                return true;
            }

            public override void OnLongPress(MotionEvent e)
            {
                m_LongPressed = true;
                InputManager.AddEvent(new EventTouch((int)TouchEvent.LongPressed, e.GetX() * m_Parent.m_ScaleX, e.GetY() * m_Parent.m_ScaleY, e.Pressure, 0, e.EventTime));
            }

            public override bool OnDown(MotionEvent e)
            {
                // Each new down clears the flag, limiting it to the current gesture. Returning
                // true lets the detector keep reporting the rest of that gesture.
                m_LongPressed = false;
                return true;
            }
        }

        /// <summary>
        /// Uses the focus point as position and puts the detector's scale factor in z.
        /// </summary>
        protected class ScaleHandler : ScaleGestureDetector.SimpleOnScaleGestureListener
        {
            protected Touch m_Parent;
            
            internal ScaleHandler(Touch parent)
            {
                m_Parent = parent;
            }

            public override bool OnScaleBegin(ScaleGestureDetector detector)
            {
                // Returning true accepts the gesture so OnScale and OnScaleEnd follow.
                InputManager.AddEvent(new EventTouch((int)TouchEvent.StartScale, detector.FocusX * m_Parent.m_ScaleX, detector.FocusY * m_Parent.m_ScaleY, detector.ScaleFactor, 0, detector.EventTime));
                return true;
            }
            public override bool OnScale(ScaleGestureDetector detector)
            {
                InputManager.AddEvent(new EventTouch((int)TouchEvent.Scale, detector.FocusX * m_Parent.m_ScaleX, detector.FocusY * m_Parent.m_ScaleY, detector.ScaleFactor, 0, detector.EventTime));
                return true;
            }
            public override void OnScaleEnd(ScaleGestureDetector detector)
            {
                InputManager.AddEvent(new EventTouch((int)TouchEvent.EndScale, detector.FocusX * m_Parent.m_ScaleX, detector.FocusY * m_Parent.m_ScaleY, detector.ScaleFactor, 0, detector.EventTime));
            }
        }
	}
}
