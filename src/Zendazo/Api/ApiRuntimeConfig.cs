/*
 * Holds the port, the master token and whether that token was supplied for one API server. All
 * three are fixed at construction, and a null token is rejected.
 */
namespace Zendazo.Api
{
    /// <summary>
    /// Immutable settings for one API server instance.
    /// </summary>
    public sealed class ApiRuntimeConfig
    {
        public int Port { get; }
        public string MasterToken { get; }
        public bool TokenWasSupplied { get; }

        public ApiRuntimeConfig(int port, string masterToken, bool tokenWasSupplied)
        {
            Port = port;
            MasterToken = masterToken ?? throw new System.ArgumentNullException(nameof(masterToken));
            TokenWasSupplied = tokenWasSupplied;
        }
    }
}
