/*
 * Raises an event when a guide highlight's view, screen visibility or screen position changes.
 */
using SyraLin.Math;
using Frontend;
using Frontend.View;
using Frontend.Achievements;

namespace Frontend.Achievements
{
	public interface IMovableGuideUIHighlight
	{
		event Changed<EViewType, EScreenVisibility, Vector2> ScreenVisibilityChanged;
	}
}
