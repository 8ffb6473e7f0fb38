/*
 * Declares the zalsabex.broker.kkbox group with one boolean switch for KKBOX HTTP request logging,
 * off by default.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.kkbox")]
public interface IKkboxHttpLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Meant to raise logging for outgoing KKBOX HTTP requests. It has no effect at present: the only debug line on this Logger is commented out. Warnings from the same Logger are always written.")]
    public bool KkboxDebug => false;
}
