/*
 * Declares one HLS playback setting, RetryOrSkipTsOnFailure, which stays off unless a value is
 * set.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.audio.hls")]
public interface IAudioHlsBits : ITypedBitGroup
{
	[Bit("(ZALSABEX-9769) When playing HLS stream, people are complaining about playback stopping as a result failing to fetch a `.ts` file from a `.m3u8` playlist file")]
	bool RetryOrSkipTsOnFailure { get => false; }
}
