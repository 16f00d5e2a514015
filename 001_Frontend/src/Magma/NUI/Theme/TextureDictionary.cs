/*
 * Name-to-string map used for the Theme.TexturePaths table.
 */
using System.Collections.Generic;
using SyraLin.Math;

namespace Magma.NUI.Theme
{
    public class TextureDictionary : Dictionary<string, string>
    {
    }
}
