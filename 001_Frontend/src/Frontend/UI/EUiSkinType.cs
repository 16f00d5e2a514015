namespace Frontend.UI
{
    /// <summary>
    /// The UI skins; each faction has its own (Hunters: Junkers, Enclave: Enclave), Vegas is the
    /// default.
    /// </summary>
    public enum EUiSkinType
    {
        Vegas,
        Junkers,
        Enclave
    }
}
