/*
 * Cross-fade whose progress is (timer time - start) / duration, so start 2, duration 0.5 at time
 * 2.25 gives 0.5. Once the base Update has recorded progress of at least 1, it returns the target
 * and the caller replaces this node with it.
 */
using SyraLin.Base;

namespace SyraLin.Skeletalanimation
{
	public class TimedCrossFadeBlendTreeNode : CrossFadeBlendTreeNode
	{
		protected ITimer m_Timer;
		protected float m_Start;
		protected float m_Duration;

		public TimedCrossFadeBlendTreeNode(BlendTreeNode source, BlendTreeNode target, ITimer timer, float start, float duration) : base(source, target)
		{
			m_Timer = timer;
			m_Start = start;
			m_Duration = duration;
		}

		public override BlendTreeNode Update(MixingStack stack, Controller controller)
		{
			base.Update(stack, controller);
			if (m_LastProgress >= 1f)
				return m_Target;
			return this;
		}

		internal override float GetProgress()
		{
			float val = m_Timer.GetTime() - m_Start;
			val /= m_Duration;
			return val;
		}
	}
}
