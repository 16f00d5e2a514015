/*
 * Evaluates the left subtree, then the right, and composes the right result onto the left with
 * MixingStack.Multiply, so each child's Update must leave one entry on the stack. Either child may
 * return a replacement for itself.
 */
namespace SyraLin.Skeletalanimation
{
	public class MultiplyBlendTreeNode : BlendTreeNode
	{
		protected BlendTreeNode m_Left;
		protected BlendTreeNode m_Right;

		public MultiplyBlendTreeNode(BlendTreeNode left, BlendTreeNode right)
		{
			m_Left = left;
			m_Right = right;
		}
		public override bool IsReady
		{
			get
			{
				return m_Left.IsReady && m_Right.IsReady;
			}
		}

		public override void Prepare()
		{
			m_Left.Prepare();
			m_Right.Prepare();
		}

		public override BlendTreeNode Update(MixingStack stack, Controller controller)
		{
			m_Left = m_Left.Update(stack, controller);
			m_Right = m_Right.Update(stack, controller);
			stack.Multiply();
			return this;
		}
	}
}
