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

		public void AddToNode(Node node)
		{
		}

		public void RemoveFromNode(Node node)
		{
		}

		/// <summary>
		/// When the flag is set, this node and all of its children are skipped for this pass. With
		/// the flag cleared, nothing happens.
		/// </summary>
		public ActionResult Execute(Node node)
		{
			if (m_Flag)
			{
				node.SkipNodeRender();
				node.SkipChildRender();
			}
			return ActionResult.None;
		}

		public void NodeExcluded(Node node)
		{
		}

		public void NodeIncluded(Node node)
		{
		}

		#endregion
	}
}
