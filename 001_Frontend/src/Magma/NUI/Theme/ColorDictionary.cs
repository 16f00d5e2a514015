/*
 * Named theme colors, filled from the color table in Theme.Deserialize.
 */
using System.Collections.Generic;
using SyraLin.Math;
using System.Drawing;

namespace Magma.NUI.Theme
{
    public class ColorDictionary : Dictionary<string, Color>
    {
    }
}
