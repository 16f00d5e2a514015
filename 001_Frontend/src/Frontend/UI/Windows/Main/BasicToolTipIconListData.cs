/*
 * Payload for an icon-list tooltip: its list of items and a description text.
 */
using System.Collections.Generic;

namespace Frontend.UI.Windows.Main

{
    public struct BasicToolTipIconListData
    {
        public List<BasicToolTipIconListItem> Items;
        public string Description;
    }
}
