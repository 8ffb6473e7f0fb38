/*
 * A by-value type carrying the single URL string used for mobile pairing.
 */
using Base;
using MusicDb;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class MobilePairingInfo {
    public string Url { get; set; }
}
