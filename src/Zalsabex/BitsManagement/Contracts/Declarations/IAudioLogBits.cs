/*
 * Declares the zalsabex.broker.audio group with one boolean for HLS radio stream debugging, off by
 * default.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.audio")]
public interface IAudioLogBits : ITypedBitGroup
{
    [Bit("A bit for debugging HLS radio streams")]
    public bool Hslradiodebug => false;
}
