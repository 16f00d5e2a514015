namespace Frontend.UI.Windows.Region
{
    /// <summary>
    /// The state of a BaseViewListItem. Note that the state of a list is not in this list.
    /// </summary>
    public enum EItemViewState
    {
        /// <summary>
        /// Compact list row versus the expanded details view.
        /// </summary>
        OverView,
        Details,
    }
}
