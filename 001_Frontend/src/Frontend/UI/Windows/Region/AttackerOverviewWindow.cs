/*
 * Defines a game-overlay window in the region UI built from AttackerOverviewWindow.raw.nui;
 * PreloadElements registers that same layout, and the update tick only defers to the base class.
 */
using Frontend.Data;
using Frontend.UI.Windows.Main;
using Magma.NUI;
using SyraLin.Localization;
using SyraLin.Util;

namespace Frontend.UI.Windows.Region
{
    public class AttackerOverviewWindow : Window<RegionUI>
    {
        public AttackerOverviewWindow(RegionUI _ui) : base(_ui, "GUI/Region/AttackerOverviewWindow.raw.nui", EWindowLayer.GameOverlay)
        {
        }

        #region Preloading

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/AttackerOverviewWindow.raw.nui");
        }

        #endregion Preloading

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
        }
    }
}
