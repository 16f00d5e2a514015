/*
 * Value struct that bundles a server URI, an account token and an account id.
 */
namespace Frontend.Data
{
    public struct ConnectionData
    {
        public string m_ServerUri;
        public string m_AcountToken;
        public long m_AccountId;
    }
}
