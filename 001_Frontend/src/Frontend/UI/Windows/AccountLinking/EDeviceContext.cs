/*
 * Account-linking context: which platform to connect to, or success. None is 0 and the default.
 */
namespace Frontend.UI.Windows.AccountLinking

{
    public enum EDeviceContext
    {
        None,
        ConnectToApple,
        ConnectToAndroid,
        ConnectToGooglePlayGames,
        ConnectToOther,
        ConnectionSuccess,
    }
}
