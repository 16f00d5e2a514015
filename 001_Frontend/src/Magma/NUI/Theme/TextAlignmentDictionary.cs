/*
 * Named text alignments, which Theme.Deserialize reads as single enum bytes.
 */
using SyraLin.Math;
using System.Collections.Generic;

namespace Magma.NUI.Theme
{
    public class TextAlignmentDictionary : Dictionary<string, ETextAlignment>
    {
    }
}
