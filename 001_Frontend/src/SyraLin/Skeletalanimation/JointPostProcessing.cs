/*
 * Post-processing steps run on the blended stack entry before MixDown builds matrices. The base
 * step resolves its tag to a joint index on first use only, and the scale override then writes a
 * fixed scale into that joint's floats 8-10.
 */
using System;
using SyraLin.Math;

namespace SyraLin.Skeletalanimation
{
	public class JointPostProcessing
	{
		private uint m_JointTag;
		protected int m_JointIndex = int.MinValue;
		public JointPostProcessing(uint jointTag)
		{
			m_JointTag = jointTag;
		}

		internal virtual void Execute(MixingStack.Entry stackEntry, Skeleton skelton)
		{
			if (m_JointIndex == int.MinValue)
				m_JointIndex = skelton.FindJoint(m_JointTag);
		}
	}

	public class JointScaleOverridePostProcessing : JointPostProcessing
	{
		private Vector3 m_Value;
		public JointScaleOverridePostProcessing(uint jointTag, Vector3 newValue) : base(jointTag)
		{
			m_Value = newValue;
		}

		internal override void Execute(MixingStack.Entry stackEntry, Skeleton skelton)
		{
			base.Execute(stackEntry, skelton);

			// A negative index from FindJoint leaves the pose unchanged.
			if (m_JointIndex < 0)
				return;
			int o = m_JointIndex * 3*4;
			var data = stackEntry.Array;
			data[o + 8 + 0] = m_Value.X;
			data[o + 8 + 1] = m_Value.Y;
			data[o + 8 + 2] = m_Value.Z;
		}
	}
}
