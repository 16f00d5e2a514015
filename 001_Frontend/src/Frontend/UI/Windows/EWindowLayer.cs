/*
 * Window layers with implicit values in declaration order, from GameOverlay = 0 to
 * SystemInformation = 23. Inserting a member renumbers every later one, so any stored or compared
 * number would shift.
 */
namespace Frontend.UI.Windows
{
    public enum EWindowLayer
    {
        GameOverlay,
        GameOverlayToolTips,
        ContextMenu,
        Marker1,
        Marker2,
        MainUI,
        MainUIOverlays,
        EndOfCombatScreen,
        Shop,
        GuideWindow,
        Messenger,
        MessengerSlider,
        Reports,
        InformationWindow,
        Popup1,
        Popup2,
        ShopPremium,
        ShopPremiumInfoWindows,
        ToolTip,
        TopMost,
        TopMostOverlay,
        Cinematic,
        CinematicTransition,
        SystemInformation,
    }
}
