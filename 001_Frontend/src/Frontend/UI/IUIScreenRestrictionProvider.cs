/*
 * Exposes named screen rectangles as string–BoundingRect pairs, plus an event for when that list
 * of areas changes.
 */
using System;
using System.Collections.Generic;
using SyraLin.Math;

namespace Frontend.UI
{
    public interface IUIScreenRestrictionProvider
    {
        List<Tuple<string, BoundingRect>> GetRestrictedAreas();

        event Changed UIScreenRestrictionAreasChanged;
    }
}
