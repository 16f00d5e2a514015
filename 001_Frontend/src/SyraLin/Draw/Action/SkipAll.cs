/*
 * When the flag is set, each Execute marks the node and its children to skip rendering; when the
 * flag is cleared, Execute does nothing. Execute always returns ActionResult.None, and the attach
 * and include hooks are empty.
 */
using SyraLin.Scene;

namespace SyraLin.Draw.Action
{
	// <summary>
	// 自ノード、以下のすべての子ノードの描画をスキップします.
	// </summary>
	public class SkipAll : INodeAction
	{
		private bool m_Flag = false;

		/// <summary>
		/// スキップフラグを設定します.
		/// </summary>
		public void SetFlag(bool flag)
		{
			m_Flag = flag;
		}

		#region INodeAction メンバ

		public void AddToNode(SyraLin.Scene.Node node)
		{
		}

		public void RemoveFromNode(SyraLin.Scene.Node node)
		{
		}

		public ActionResult Execute(SyraLin.Scene.Node node)
		{
			if (m_Flag)
			{
				((Node)node).SkipNodeRender();
				((Node)node).SkipChildRender();
			}
			return ActionResult.None;
		}

		public void NodeExcluded(SyraLin.Scene.Node node)
		{
		}

		public void NodeIncluded(SyraLin.Scene.Node node)
		{
		}

		#endregion
	}
}
