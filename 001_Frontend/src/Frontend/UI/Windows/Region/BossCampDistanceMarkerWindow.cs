/*
 * Defines a region distance marker window on layer Marker1 that passes an optional postfix to its
 * base; PreloadElements registers the same layout, with true as the extra flag.
 */
using Frontend.UI.Windows.Main;
using SyraLin.Util;

namespace Frontend.UI.Windows.Region
{
    public class BossCampDistanceMarkerWindow : DistanceMarkerWindow<RegionUI, Frontend.View.RegionView>
    {
        public BossCampDistanceMarkerWindow(RegionUI _regionUI, string _postFix = "") : base(_regionUI, "GUI/Region/BossCampDistanceMarkerWindow.raw.nui", EWindowLayer.Marker1, _postFix)
        {
        }

        #region Preloading

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/BossCampDistanceMarkerWindow.raw.nui", true);
        }

        #endregion 
    }
}
