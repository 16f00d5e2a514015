namespace Frontend.UI.Windows.Shared

{
    /// <summary>
    /// The status of the <see cref="EntityInformationHUD"/> target marker based on the combat state of
    /// the <c>SensorState</c> component.
    /// Is used since the <c>AttackSchedule</c> combat state is reached a bit earlier then the 
    /// <c>SensorState</c> state.
    /// </summary>
    public enum EPreferedTargetMarkerHUDStatus
    {
        /// <summary>
        /// None is the unset value and is different from Hidden.
        /// </summary>
        None,
        Hidden,
        Visible,
        FadeInCombat,
        FadeOutCombat
    }
}
