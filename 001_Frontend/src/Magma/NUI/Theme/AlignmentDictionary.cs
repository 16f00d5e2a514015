/*
 * Named Vector2 alignments, searched by ThemeManager.GetAlignmentByName.
 */
using SyraLin.Math;
using System.Collections.Generic;

namespace Magma.NUI.Theme
{
    public class AlignmentDictionary : Dictionary<string, Vector2>
    {
    }
}
