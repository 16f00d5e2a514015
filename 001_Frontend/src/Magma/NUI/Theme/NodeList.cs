/*
 * Ordered key and path pairs; Theme.Deserialize keys each UI template path by its index.
 */
using System.Collections.Generic;

namespace Magma.NUI.Theme
{
    public class NodeList : List<KeyValuePair<string, string>>
    {
    }
}
