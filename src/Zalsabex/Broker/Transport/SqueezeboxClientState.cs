/*
 * Connection states of a Squeezebox client; Initializing is 0, the default value.
 */
namespace Zalsabex.Broker.Transport
{
    public enum SqueezeboxClientState
    {
        Initializing,
        Connected,
        Disconnected,
    }
}
