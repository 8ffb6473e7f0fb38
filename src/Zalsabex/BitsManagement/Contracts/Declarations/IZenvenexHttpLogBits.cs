/*
 * Declares the typed bit group bound to zalsabex.broker.zenvenex, with a single boolean switch,
 * ZenvenexDebug, whose default interface body returns false.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Debug switch for zenvenex.net HTTP logging.
/// </summary>
[BitGroup("zalsabex.broker.zenvenex")]
public interface IZenvenexHttpLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Meant to raise logging for outgoing zenvenex.net HTTP requests. It has no effect at present: this Logger writes no debug lines. Warnings from the same Logger are always written.")]
    public bool ZenvenexDebug => false;
}
