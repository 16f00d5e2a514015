/*
 * Actions run on scene nodes. Execute's result says whether to keep the action, remove or dispose
 * it, or remove or dispose the node.
 */
namespace SyraLin.Scene
{
	public enum ActionResult
	{
		None,
		RemoveAction,
		RemoveAndDisposeAction,
		RemoveNode,
		RemoveAndDisposeNode
	}

	public interface INodeAction
	{
		void AddToNode(Node node);

		void RemoveFromNode(Node node);

		ActionResult Execute(Node node);

		void NodeExcluded(Node node);

		void NodeIncluded(Node node);
	}
}
