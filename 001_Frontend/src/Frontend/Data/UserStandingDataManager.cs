namespace Frontend.Data
{
    /// <summary>
    /// The user's standing in the game world. No server message names a faction, so the faction
    /// stays None until one is set.
    /// </summary>
    public static class UserStandingDataManager
    {
        public static FactionType FactionType;
    }

    public enum FactionType
    {
        None,
        Hunters,
        Enclave
    }
}
