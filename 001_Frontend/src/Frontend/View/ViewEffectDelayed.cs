
/*
 * Holds back another view effect until a delay on the view's scene timer has passed, then gives it
 * to the view with zero delay and disposes itself. Start sets the deadline, so it has to run
 * before OnNextFrame; until then m_EndTime stays 0f.
 */
namespace Frontend.View
{
    public class ViewEffectDelayed<T> : ViewEffect<T>, IViewEffect
        where T : View
    {
        #region variables

        private IViewEffect m_Effect;
        private float m_EndTime;
        private float m_Delay;

        #endregion variables

        #region constructor / destructor

        public ViewEffectDelayed(T _view, IViewEffect _effect, float _delay) : base(_view)
        {
            m_Effect = _effect;
            m_Delay = _delay;
        }

        public override void Dispose()
        {
            m_Effect = null;
            base.Dispose();
        }

        #endregion constructor / destructor

        #region public methods

        public override void Start()
        {
            m_EndTime = View.Scene.Timer.Time + m_Delay;
        }

        public override void OnNextFrame(float _deltaTime)
        {
            if (View.Scene.Timer.Time >= m_EndTime)
            {
                // This must come before Dispose, because Dispose clears m_Effect. For example, a
                // delay of 2 started at time 5 fires on the first frame at or after time 7.
                View.AddViewEffect(m_Effect, 0f);
                Dispose();
            }
        }

        #endregion public methods
    }
}
