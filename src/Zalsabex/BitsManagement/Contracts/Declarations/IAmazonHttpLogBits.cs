/*
 * Declares the zalsabex.broker.amazon bit group with one boolean switch for Amazon Music HTTP
 * request logging, off by default.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.amazon")]
public interface IAmazonHttpLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Meant to raise logging for outgoing Amazon Music HTTP requests. It has no effect at present: the only debug line on this Logger is commented out. Warnings from the same Logger are always written.")]
    public bool AmazonDebug => false;
}
