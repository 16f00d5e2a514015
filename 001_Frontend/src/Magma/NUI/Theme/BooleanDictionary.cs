/*
 * Named boolean theme flags, searched by ThemeManager.GetFlagByName.
 */
using System.Collections.Generic;
using SyraLin.Math;

namespace Magma.NUI.Theme
{
    public class BooleanDictionary : Dictionary<string, bool>
    {
    }
}
