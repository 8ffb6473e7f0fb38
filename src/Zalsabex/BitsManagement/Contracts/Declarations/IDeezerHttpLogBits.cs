/*
 * Declares the zalsabex.broker.deezer group with one boolean, DeezerDebug, for Deezer HTTP
 * logging, off by default.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.deezer")]
public interface IDeezerHttpLogBits : ITypedBitGroup
{
    [Bit("[INFERRED] Not read. The Deezer HTTP Logger has no bit gate and no live debug lines, so this value has no effect.")]
    public bool DeezerDebug => false;
}
