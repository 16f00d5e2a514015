/*
 * Cross-fade node whose progress comes from calling the RequestSingle delegate each time the base
 * class asks for it.
 */
using SyraLin.Control;

namespace SyraLin.Skeletalanimation
{
	public class ControlledCrossFadeBlendTreeNode : CrossFadeBlendTreeNode
	{
		protected RequestSingle m_Progress;

		public ControlledCrossFadeBlendTreeNode(BlendTreeNode source, BlendTreeNode target, RequestSingle progress) : base(source, target)
		{
			m_Progress = progress;
		}

		internal override float GetProgress()
		{
			return m_Progress();
		}
	}
}
