
/*
 * Onboarding steps with implicit values. Request and Wait steps run from Start = 0 to Complete =
 * 16. The members after Complete lie outside that sequence, from NoNetworkConnection = 17 to
 * ClientServerAssetVersionMismatch = 24.
 */
namespace Frontend.Data
{
    public enum OnboardStep : int
    {
        Start,
        CheckConnection,
        RequestIdentity,
        WaitForIdentity,
        RequestToken,
        WaitForToken,
        RequestServerList,
        WaitForServerList,
        CheckAccountLinking,
        SelectServer,
        WaitForServerSelection,
        RequestSocket,
        WaitForSocket,
        WaitForServerVersion,
        WaitForPlayerData,
        WaitForBaseData,
        Complete,
        NoNetworkConnection,
        ClientServerVersionMismatch,
        ServerMaintenance,
        CreateNewPlayer,
        LoggedOutByOtherClient,
        PlayerBanned,
        MaxAutoRestartReached,
        ClientServerAssetVersionMismatch,
    }
}
