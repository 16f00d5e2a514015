namespace Frontend.UI.Windows.Shared
{
    /// <summary>
    /// A interface for HUD's that can be shown at intractable entities in the
    /// game world. Defines a common interface for managing child visibility, 
    /// position at the entity and the fade in duration.
    /// </summary>
    public interface IEntityInformationHUD
    {
        /// <summary>
        /// Open shows the HUD for a base. _bIsOwnBase tells it whether the base belongs to the
        /// player.
        /// </summary>
        void Dispose();
        void Open(bool _bIsOwnBase);
        void Close();
        void Show();
        void Hide();

        // HealthRatio of the Entity between zero and one.
        void SetHealthRatio(float _fRatio);

        /// <summary>
        /// True if this HUD is visible.
        /// </summary>
        bool IsOpen { get; }


        /// <summary>
        /// Set visibility of the healthbar TilingImage
        /// </summary>
        bool IsHealthbarVisible { set; }

        /// <summary>
        /// Set visibility of the <see cref="EntityInformationHUD"/>'s target marker.
        /// </summary>
        EPreferedTargetMarkerHUDStatus TargetMarkerVisibleStatus { set; }
    }
}
