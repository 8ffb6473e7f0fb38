/*
 * Declares the typed bit group bound to zalsabex.broker.filesystem, with a single boolean switch,
 * CifsDebug, whose interface body returns false.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Filesystem logging switch.
/// </summary>
[BitGroup("zalsabex.broker.filesystem")]
public interface IFileSystemLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Gate the filesystem/cifs log. No code writes to that log, so the bit has no effect.")]
    public bool CifsDebug => false;
}
