/*
 * Holds one tooltip list row: a text plus up to three icon names, of which the second and third
 * are optional.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Network;
using SyraLin.Util;
using Frontend.View.Region.VisEntities;

namespace Frontend.UI.Windows.Main
{
    public struct BasicToolTipIconListItem
    {
        public string Icon1Name;
        public string Icon2Name;
        public string Icon3Name;
        public string Text;

        /// <summary>
        /// The first icon and the text are required. The second and third icon names default to
        /// null when omitted.
        /// </summary>
        public BasicToolTipIconListItem(string _sIconName, string _sText, string _sSecondIconName = null, string _sThirdIconName = null)
        {
            Icon1Name = _sIconName;
            Icon2Name = _sSecondIconName;
            Icon3Name = _sThirdIconName;
            Text = _sText;
        }
    }
}
