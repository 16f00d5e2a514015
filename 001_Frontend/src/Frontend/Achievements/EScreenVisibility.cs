/*
 * Combinable flags for which side of the screen something is visible on; Undefined is zero,
 * meaning no flag is set.
 */
using System;

namespace Frontend.Achievements
{
	[Flags]
	public enum EScreenVisibility
	{
		Undefined = 0,
		VisibleBottom = 2,
		VisibleLeft = 4,
		VisibleRight = 8,
		VisibleTop = 16,
		VisibleCenter = 32,
		NotVisible = 64
	}
}
