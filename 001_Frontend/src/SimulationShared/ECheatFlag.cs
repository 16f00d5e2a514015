/*
 * Flag bits that waive costs and combine by bitwise or; for example, 3 sets both.
 */
using System;

namespace SimulationShared
{
	[Flags]
	public enum ECheatFlag
	{
		None = 0,
		TacticalWeaponsNoCosts = 1,
    UnitPlayoutNoCosts = 1 << 1
	}
}
