/*
 * Flags enum with one bit per entity kind: bits 1 to 8, then Placeholder at bit 30. Kinds combine
 * into masks; for example, Base | NPCCamp = 2 | 4 = 6.
 */
using System;

namespace Frontend.View.Region.VisEntities
{
    [Flags]
    public enum EEntityType
    {
        Base                    = (1 << 1),
        NPCCamp                 = (1 << 2),
        Fort                    = (1 << 3),
        POI                     = (1 << 4),
        Outpost                 = (1 << 5),
        SuperWeaponNukeSide     = (1 << 6),
        Ruin                    = (1 << 7),
        Blocker                 = (1 << 8),

        /// <summary>
        /// 1 &lt;&lt; 30 = 1073741824, which still fits in a positive int.
        /// </summary>
        Placeholder             = (1 << 30),
    }
}
