/*
 * Named theme fonts, each read by Font.Deserialize during Theme.Deserialize.
 */
using System.Collections.Generic;
using Magma.NUI.Layout;
using SyraLin.Math;

namespace Magma.NUI.Theme
{
    public class FontDictionary : Dictionary<string, Font>
    {
    }
}
