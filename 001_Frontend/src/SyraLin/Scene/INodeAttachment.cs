/*
 * Attachment that is told when its master node's position changes.
 */
namespace SyraLin.Scene
{
	public interface INodeAttachment
	{
		void OnMasterPositionChanged();
	}
}
