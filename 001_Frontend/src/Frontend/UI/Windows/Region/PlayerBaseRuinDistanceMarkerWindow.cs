/*
 * Distance marker window for the region UI that reuses the DistanceMarkerWindow layout on the
 * Marker2 layer and passes its postfix through, adding no behaviour to its base class.
 */
using SyraLin.Util;
using Frontend.View;

namespace Frontend.UI.Windows.Region 
{
    public class PlayerBaseRuinDistanceMarkerWindow : DistanceMarkerWindow<RegionUI, RegionView>
    {
        public PlayerBaseRuinDistanceMarkerWindow(RegionUI _regionUI, string _postFix) : base(_regionUI, "GUI/Region/DistanceMarkerWindow.raw.nui", EWindowLayer.Marker2, _postFix)
        {
        }

        public new static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/DistanceMarkerWindow.raw.nui", true);
        }
    }
}
