/*
 * Declares shared debug trace switches for the byte buffer pool, the thread pool, in-app
 * messaging, roondns and SOOD discovery, each off by default. Each key is the group name plus the
 * property name in snake case, as zalsabex.debug.messaging in the Messaging description shows.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// A single zalsabex.debug group, so the core and the clients can read the same key.
/// </summary>
[BitGroup("zalsabex.debug")]
public interface IDebugBits : ITypedBitGroup
{
    [Bit("Enable diagnostic trace for ByteBuffer (buffer pool)")]
    public bool Bytebuffer => false;

    [Bit("Thread Pool Debugging")]
    public bool Threadpool => false;

    [Bit("extra debug print for the in-app messages subsystem, on both the core and remote sides. (this is zalsabex.debug.messaging instead of zalsabex.broker.core.messaging.debug or zalsabex.client.messaging.debug because it should be one bit and clients done fetch broker bits and vice versa)")]
    public bool Messaging => false;

    [Bit("Debug trace bit for roondns")]
    public bool Roondns => false;

    [Bit("[INFERRED] Turn on the SOOD discovery debug channel: each discovery message sent and answered, each UDP and multicast send and receive, socket setup per network interface, and subnet and address changes. Configured extra scan targets and rejected entries are logged without this bit.")]
    public bool SoodDebug => false;
}
