/*
 * Continent view type that binds the generic view to the continent view modes and to itself; it
 * only redeclares the ViewLoaded event.
 */
namespace Frontend.View
{
    using Frontend.View.Continent;
    using GameStaticData;
    using SyraLin.Input;
    using SyraLin.Math;

    /// <summary>
    /// Defines the <see cref="ContinentView" />
    /// </summary>
    public class ContinentView : ViewEx<ViewMode<Continent.ViewModes.EModeType, ContinentView>, Continent.ViewModes.EModeType, ContinentView>
    {
        /// <summary>
        /// This field-like override gives the class its own backing delegate for ViewLoaded
        /// handlers.
        /// </summary>
        public override event Changed ViewLoaded;
    }
}
